/*
 * Numeric codes for analytics detector event types. Utils.ParseEventType maps detector type names
 * onto these members.
 */
namespace Brirarel
{
	public enum AnalyticEventType_intellectx
	{
		Alarm = 0x06,
		CrossLine = 0x1A,
		Intrusion = 0x1D,
		OutOfZone = 0x1F,
		Crowd = 0x20,
		Dwelling = 0x2F,
		Shooter = 0x30,
		Recumbent = 0x31,
		Smoke = 0x32,
		Fire = 0x33,
		PeopleDistance = 0x34,
		BlurredDegradation = 0x35,
	}
}
