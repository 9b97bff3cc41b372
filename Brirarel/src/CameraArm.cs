/*
 * Codes for a camera's armed and disarmed state, 0x47 and 0x48.
 */
namespace Brirarel
{
	public enum CameraArm
	{
		Armed = 0x47,
		DisArmed = 0x48,
	}
}
