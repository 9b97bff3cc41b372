/*
 * Codes for licence-plate recognition events: entrance, departure, or unknown direction.
 */
namespace Brirarel
{
	public enum CarRecognizeEvent
	{
		UnknownDirect = 0x6A,
		Entrance = 11,
		Departure = 12,
	}
}
