/*
 * Camera command codes. The first seven members take their values from CamActionCode, so both stay
 * equal, while Arm through UserAction have values of their own.
 */
namespace Brirarel
{
	public enum CameraCommands
	{
		ShowLiveVideo = CamActionCode.SelectCam,
		StartRecord = CamActionCode.StartRecord,
		StopRecord = CamActionCode.StopRecord,
		RecordFragment = CamActionCode.RecordFragment,
		ExecutePreset = CamActionCode.CallPtz,
		ShowArchive = CamActionCode.ShowArchive,
		ShowPtz = CamActionCode.ShowPtz,
		Arm = 0x59,
		Disarm = 0x5a,
		RestartVideo = 0x5b,
		StopVideo = 0x5d,
		UserAction = 0x5e,
	}
}
