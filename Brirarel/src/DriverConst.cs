/*
 * Fixed identifiers, display names and event-name lists for the driver. The net-request proxy and
 * wrapper both use DriverId to tag and filter driver instance events, so it must be the same on
 * both sides.
 */
using System.Collections.Generic;

namespace Brirarel
{
	public static class DriverConst
	{
		public const int DriverId = 377;
		public const string LicenseKey = "BrirarelLicenseKey";
		public const string DebugName = "Brirarel.DriverHost";

		public static string DriverName => "Бастион-3 - Brirarel";

		public static string ActionListName => "Драйвер видео \"Brirarel\"";

		public static string ClientArgsHost => "-DriverHost";

		public static string ClientArgsNormal => "-Normal";

		/// <summary>
		/// This is a writable static field, unlike the neighbouring properties, so any code can
		/// reassign it at run time.
		/// </summary>
		public static string DriverShortName = "Brirarel";

		public static readonly List<string> CamEventsFilter = new List<string>()
		{
			"VCA_EVENT", //детекторы 
			"EVENT", //ошибки потока
			"ARMED",
			"DISARMED",
			"ATTACH", //подключение
			"DETACH", //отключение
			"MD_START", //начало детекции движения
			"REC",
			"REC_STOP"
		};

		public static readonly List<string> CamStatesFilter = new List<string>()
		{
			"attached", "armed", "alarmed"
		};

		public static readonly List<string> LprCamEventsFilter = new List<string>()
		{
			"CAR_LP_RECOGNIZED"
		};
	}
}
