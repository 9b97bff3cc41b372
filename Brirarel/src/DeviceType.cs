/*
 * Device type codes. Each value is explicit, so declaration order does not matter.
 */
namespace Brirarel
{
	public enum DeviceType
	{
		Driver = 0x0,
		Registrator = 0x1A,
		Camera = 0x1,
		RecognizeServer = 0x31,
	}
}
