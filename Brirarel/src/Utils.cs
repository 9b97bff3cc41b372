/*
 * Shared static helpers. They cover logging wrappers tagged with the assembly name, parsers that
 * turn camera state strings and detector type names into this driver's enums, an IPv4 format
 * check, and reading JSON from a stream. Only the Debug switch holds state.
 */
using System;
using System.IO;
using System.Linq;
using ESprom.Taurus.Logging;
using Newtonsoft.Json;

namespace Brirarel
{
	public static class Utils
	{
		private static readonly string Name = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

		/// <summary>
		/// Gates DebugEvent only; the other log helpers always write.
		/// </summary>
		public static bool Debug { get; set; } = false;

		public static void DebugEvent(string AMessage, params object[] Args)
		{
			if (Debug)
			{
				// Formatting happens only when Debug is on. In every helper, a message whose
				// placeholders exceed Args throws FormatException.
				Logger.LogDebug(Name, string.Format(AMessage, Args));
			}
		}

		public static void InfoEvent(string AMessage, params object[] Args)
		{
			Logger.LogInfo(Name, string.Format(AMessage, Args));
		}

		public static void WarningEvent(string AMessage, params object[] Args)
		{
			Logger.LogWarning(Name, string.Format(AMessage, Args));
		}

		public static void ErrorEvent(string AMessage, params object[] Args)
		{
			Logger.LogError(Name, string.Format(AMessage, Args));
		}

		public static Tuple<bool, CameraState> ParseCamState(string stateId)
		{
			// Matching is exact and case-sensitive, and both underscore and space spellings are
			// accepted. A null stateId falls to the default branch.
			switch (stateId)
			{
				case "connected":
				case "signal_restored":
				case "signal restored":
					return new Tuple<bool, CameraState>(true, CameraState.Normal);

				case "signal_lost":
				case "signal lost":
				case "disconnected":
					return new Tuple<bool, CameraState>(true, CameraState.VideoLoss);

				default:
					Logger.LogDebug("Неизвестное состояние", $"Неизвестное состояние камеры {stateId} - обратитесь в техническую поддержку");
					// Item1 false tells the caller the string was not recognised, and Item2 is
					// then Unknown.
					return new Tuple<bool, CameraState>(false, CameraState.Unknown);
			}
		}

		public static AnalyticEventType_intellectx ParseEventType(string type)
		{
			switch (type)
			{
				case "oneLine":
					return AnalyticEventType_intellectx.CrossLine;
				case "moveInZone":
					return AnalyticEventType_intellectx.Intrusion;
				case "сomeInZone":
					return AnalyticEventType_intellectx.Dwelling;
				case "lotsObjects":
					return AnalyticEventType_intellectx.Crowd;

				case "activeShooter":
					return AnalyticEventType_intellectx.Shooter;
				case "recumbent":
					return AnalyticEventType_intellectx.Recumbent;
				case "SmokeDetected":
					return AnalyticEventType_intellectx.Smoke;
				case "BlurredDegradation":
					return AnalyticEventType_intellectx.BlurredDegradation;
				case "FireDetected":
					return AnalyticEventType_intellectx.Fire;
				case "peopleDistance":
					return AnalyticEventType_intellectx.PeopleDistance;

				case "outOfZone":
					return AnalyticEventType_intellectx.OutOfZone;
			}

			Logger.LogDebug("source Utils.ParseEventTime", "Не удалось определить тип детектора аналитики");
			// Unrecognised types return the value 0, which none of the enum's named members use.
			return 0;
		}

		public static bool CheckIp(string address)
		{
			if (address == null) return false;

			var ipDigits = address.Split('.');
			if (ipDigits.Length == 4
				&& ipDigits.All(n => int.TryParse(n, System.Globalization.NumberStyles.None, null, out var _))
				&& ipDigits.Select(int.Parse).All(n => n < 256))
			{
				return true;
			}

			return false;
		}

		public static bool IsConnected(CameraState state)
		{
			switch (state)
			{
				case CameraState.Normal:
				case CameraState.VideoRestore:
				// Only Normal, VideoRestore and Motion count as connected. Every other state,
				// listed or not, gives false.
				case CameraState.Motion:
					return true;
				case CameraState.VideoLoss:
				case CameraState.Unknown:
					return false;
			}

			return false;
		}

		public static T DeserializeFromStream<T>(Stream stream, out string msg)
		{
			msg = StreamToText(stream);
			// The text read is also handed back through msg, for example for logging.
			return JsonConvert.DeserializeObject<T>(msg);
		}

		public static string StreamToText(Stream stream)
		{
			// Disposing the StreamReader also closes the stream passed in, so the stream cannot be
			// read again after this call.
			using (var sr = new StreamReader(stream))
			{
				return sr.ReadToEnd();
			}
		}
	}
}
