/*
 * Device state codes. Values run from 1 to 5, with Active set apart at 0x22.
 */
namespace Brirarel
{
	public enum DeviceState
	{
		Normal = 0x1,
		Not = 0x2,
		NotActive = 0x3,
		Alarm = 0x4,
		Trouble = 0x5,
		Active = 0x22,
	}
}
