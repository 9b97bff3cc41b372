/*
 * Wraps the SpecificParams sent with a registrator info request.
 */
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.NetRequests
{
	internal sealed class GetRegistratorInfoDto
	{
		public GetRegistratorInfoDto(SpecificParams info)
		{
			Info = info;
		}

		public SpecificParams Info { get; }
	}
}
