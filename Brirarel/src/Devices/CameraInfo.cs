using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.Devices
{
	/// <summary>
	/// Камера
	/// </summary>
	public class CameraInfo : BaseDeviceInfo
	{
		public CameraInfo(Device device) : base(device)
		{
		}

		public bool Disconnected => ReadSpecificParamsAsBool("Disconnected", false);

		public bool IsPtz => ReadSpecificParamsAsBool("IsPtz", false);

		/// <summary>
		/// Сохранять кадр на сервере при событии
		/// </summary>
		public bool SaveEventImage => ReadSpecificParamsAsBool("SaveEventImage", false);

		/// <summary>
		/// На сколько секунд положить камеру при обращении к архиву
		/// </summary>
		public int ArchiveRecordTime => ReadSpecificParamsAsInt("ArchiveRecordTime", 10);

		/// <summary>
		/// ID камеры в 5.17.*, пишется в XML тегом Id
		/// </summary>
		public string GUIDC => ReadSpecificParams("GUIDC", "00000000-0000-0000-0000-000000000000");

		/// <summary>
		/// Включить аналитику
		/// </summary>
		public bool AnalyticEnabled => ReadSpecificParamsAsBool("AnalyticEnabled", false);

		public bool NumberEventEnable => ReadSpecificParamsAsBool("NumberEventEnable", false);

		/// <summary>
		/// Таймаут на обработку детекции движения
		/// </summary>
		public int IgnoreReDetectionMovementTime => ReadSpecificParamsAsInt("IgnoreReDetectionMovementTime", 10);
	}
}
