/*
 * Base for device wrappers that expose a configuration Device's identity fields and typed settings
 * read from its SpecificParams. Derived classes call the protected readers. These fall back to a
 * caller-supplied default whenever the params are absent or a value is missing or unparseable.
 * Nothing is cached, so each property access reads the Device again.
 */
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.Devices
{
	/// <summary>
	/// Базовый класс устройств - устройства структуры
	/// </summary>
	public abstract class BaseDeviceInfo
	{
		protected readonly Device Device;

		protected BaseDeviceInfo(Device device)
		{
			Device = device;
		}

		/// <summary>
		/// Прочитать специфичный параметр
		/// </summary>
		/// <param name="key"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		protected string ReadSpecificParams(string key, string defaultValue)
		{
			// A null SpecificParams short-circuits to null, and a null result from ReadValue also
			// yields defaultValue.
			return Device.SpecificParams?.ReadValue(key, defaultValue) ?? defaultValue;
		}

		protected bool ReadSpecificParamsAsBool(string key, bool defaultValue)
		{
			if (Device.SpecificParams != null && Device.SpecificParams.TryGetValue(key, out var dValue))
			{
				// bool.TryParse accepts only true or false, in any letter case, so a stored "1" or
				// "yes" gives defaultValue.
				return bool.TryParse(dValue, out var value) ? value : defaultValue;
			}

			return defaultValue;
		}

		protected int ReadSpecificParamsAsInt(string key, int defaultValue)
		{
			if (Device.SpecificParams != null && Device.SpecificParams.TryGetValue(key, out var dValue))
			{
				// A value such as "10s", an empty string or a number beyond int range fails
				// parsing and returns defaultValue.
				return int.TryParse(dValue, out var value) ? value : defaultValue;
			}

			return defaultValue;
		}

		#region DeviceInfo

		// <inheritdoc cref="DeviceInfo.Name" />
		public string Name => Device.Name;

		// <inheritdoc cref="DeviceInfo.Sdn" />
		public int Sdn => Device.Sdn;

		// <inheritdoc cref="DeviceInfo.Din" />
		public int Din => Device.Din;

		// <inheritdoc cref="DeviceInfo.ParentSdn" />
		public int? ParentSdn => Device.ParentSdn;

		// <inheritdoc cref="DeviceInfo.Address" />
		public int Address => Device.Address;

		// <inheritdoc cref="DeviceInfo.IsActive" />
		public bool IsActive => Device.IsActive;

		// <inheritdoc cref="DeviceInfo.DevType" />
		public int DevType => Device.DevType;

		// <inheritdoc cref="DeviceInfo.TimeZoneCode" />
		public int TimeZoneCode => Device.TimeZoneCode;

		#endregion
	}
}
