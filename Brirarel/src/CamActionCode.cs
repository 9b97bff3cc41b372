/*
 * Integer action codes for camera commands. CameraCommands reuses them, and ShowArchive shares
 * 0x57 with DriverActionCode.PlayArchive.
 */
namespace Brirarel
{
	public static class CamActionCode
	{
		public const int ShowArchive = 0x57;

		public const int SelectCam = 0x17;

		public const int ShowPtz = 0x58;

		public const int StartRecord = 0x29;

		public const int StopRecord = 0x2D;

		public const int RecordFragment = 0x31;

		public const int CallPtz = 0x56;
	}
}
