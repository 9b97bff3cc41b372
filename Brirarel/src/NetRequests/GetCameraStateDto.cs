/*
 * Carries the camera sdn for a camera state request between proxy and wrapper.
 */
namespace Brirarel.NetRequests
{
	internal sealed class GetCameraStateDto
	{
		public GetCameraStateDto(int sdn)
		{
			Sdn = sdn;
		}

		public int Sdn { get; }
	}
}
