/*
 * Numeric codes for analytics detector events. Members without an explicit value continue from
 * CounterObject's 0x74, so NvtsDetectionOn is 0x75 and SvtsUDetectionOff is 0x7A. 0x68 is not
 * used.
 */
namespace Brirarel
{
	/// <summary>
	/// Умные детекторы EVENT_CODE интеллектов
	/// </summary>
	public enum AnalyticEventType_brirarel
	{
		FaceDetectet = 0x64,
		RemovedObject = 0x65,
		TrackingObject = 0x66,
		NoMask = 0x67,
		Sabotage = 0x69,
		StaffInactive = 0x6A,
		CrossLine = 0x6B,
		WrongDirection = 0x6C,
		Dwelling = 0x6D,
		Crowd = 0x6E,
		Running = 0x6F,
		LeftObject = 0x70,
		Intrusion = 0x71,
		Smoke = 0x72,
		Loitering = 0x73,
		CounterObject = 0x74,
		NvtsDetectionOn,
		NvtsDetectionOff,
		SvtsDetectionOn,
		SvtsDetectionOff,
		SvtsUDetectionOn,
		SvtsUDetectionOff
	}
}
