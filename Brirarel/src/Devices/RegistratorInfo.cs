using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.Devices
{
	/// <summary>
	/// Регистратор
	/// </summary>
	public class RegistratorInfo : BaseDeviceInfo
	{
		public RegistratorInfo(Device device) : base(device)
		{
		}

		/// <summary>
		/// Адрес сервера
		/// </summary>
		public string HostName => ReadSpecificParams("HostName", "127.0.0.1");

		/// <summary>
		/// Логин для уровня доступа administrator
		/// </summary>
		public string Login => ReadSpecificParams("Login", "root");

		/// <summary>
		/// Пароль для уровня доступа administrator
		/// </summary>
		public string Password
		{
			get
			{
				// A stored value that cannot be decrypted throws from this getter.
				if (Device.SpecificParams != null && Device.SpecificParams.TryGetValue("Password", out var value))
				{
					return TEncryptorDecryptor.Decrypt(value);
				}

				// Used only when the Password key is missing.
				return "Brirarel";
			}
		}

		/// <summary>
		/// Порт для http доступа REST
		/// </summary>
		public int RestPort => ReadSpecificParamsAsInt("RestPort", 8090);

		/// <summary>
		/// Порт для RTSP потока видео
		/// </summary>
		public int RtspPort => ReadSpecificParamsAsInt("RtspPort", 554);

		/// <summary>
		/// ID регистратора в 5.17.*, пишется в XML тегом ServerId
		/// </summary>
		public string GUIDR => ReadSpecificParams("GUIDR", "00000000-0000-0000-0000-000000000000");
	}
}
