/*
 * HTTP GET client for the VelraRia server. Every URL built by MakeUrl carries the login,
 * URL-escaped, and the password encoded by BrirarelCommon.GetEncodedPassword as query parameters.
 * Static methods take credentials per call and block on the shared client through Send, which
 * turns 401 into UnauthorizedAccessException and any other failure status into
 * HttpRequestException. Instance methods use the stored credentials and their own client. Their
 * commands report the status as a bool, while the reads throw on failure. Replies are read as XML
 * through XmlSerializer, except archive intervals, which are read as JSON.
 */
using System.Globalization;
using System.Net;
using System.Xml.Serialization;
using Brirarel;
using Brirarel.Client;
using Newtonsoft.Json;

namespace VelraRia.SDK
{
    /// <summary>
    /// REST-клиент сервера VelraRia. Каждый запрос - GET с login и MD5 пароля; 401 - неверный логин или пароль.
    /// </summary>
    public class RestApiProxy : IDisposable
    {
        /// <summary>
        /// Exact format that the gettime reply must match: day.month.year, then 24-hour time with
        /// seconds.
        /// </summary>
        private const string TimeFormat = "dd.MM.yyyy HH:mm:ss";
        /// <summary>
        /// Compact form with a literal T separator, used for the fromtime and totime query values.
        /// </summary>
        private const string ArchiveTimeFormat = "yyyyMMddTHHmmss";

        /// <summary>
        /// Used only by the static methods and never disposed, so it lives as long as the process.
        /// </summary>
        private static readonly HttpClient SharedClient = new HttpClient();

        /// <summary>
        /// Per-instance client used by the instance methods; Dispose releases it.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();
        private readonly string _login;
        private readonly string _password;

        public RestApiProxy(string login, string password)
        {
            _login = login;
            _password = password;
        }

        /// <summary>
        /// The separator depends on the path: "command?type=gettime" already has a query, so login
        /// is appended with '&amp;', while "configex" gets '?'. The encoded password is inserted as
        /// returned, without further escaping.
        /// </summary>
        private static string MakeUrl(string host, int port, string path, string login, string password) =>
            $"http://{host}:{port}/{path}{(path.Contains('?') ? "&" : "?")}login={Uri.EscapeDataString(login)}" +
            $"&password={BrirarelCommon.GetEncodedPassword(password)}";

        private string MakeUrl(string host, int port, string path) => MakeUrl(host, port, path, _login, _password);

        /// <summary>
        /// The 401 check runs before EnsureSuccessStatusCode so that bad credentials surface as
        /// UnauthorizedAccessException rather than HttpRequestException. On success the same
        /// response is returned, and the caller disposes it.
        /// </summary>
        private static HttpResponseMessage Send(string url)
        {
            var response = SharedClient.Send(new HttpRequestMessage(HttpMethod.Get, url));
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException("Неверный логин или пароль");
            }
            return response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Reads the body synchronously. If the XML root does not match T's mapping, XmlSerializer
        /// throws InvalidOperationException.
        /// </summary>
        private static T ReadXml<T>(HttpResponseMessage response)
        {
            using var stream = response.Content.ReadAsStream();
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream)!;
        }

        /// <summary>
        /// A non-success status, 401 included, gives false rather than an exception. Network errors
        /// and cancellation still throw.
        /// </summary>
        private async Task<bool> SendCommand(string host, int port, string path, CancellationToken token)
        {
            using var response = await _client.GetAsync(MakeUrl(host, port, path), token);
            return response.IsSuccessStatusCode;
        }

        public static async Task<XmlConfig> GetXmlConfig(string host, int port, string login, string password)
        {
            // Task.Run moves the blocking Send off the caller's thread. The XML is then read after
            // the await.
            using var response = await Task.Run(() => Send(MakeUrl(host, port, "configex", login, password)));
            return ReadXml<XmlConfig>(response);
        }

        /// <summary>
        /// Fully synchronous, so the calling thread blocks for the whole request.
        /// </summary>
        public static ArrayOfChannelState GetXmlChannelsConfig(string host, int port, string login, string password)
        {
            using var response = Send(MakeUrl(host, port, "channelsstates", login, password));
            return ReadXml<ArrayOfChannelState>(response);
        }

        public async Task<DateTime?> GetDateTime(string host, int port, CancellationToken token)
        {
            // GetStringAsync throws on a non-success status. After trimming, text that does not
            // match TimeFormat exactly gives null.
            var text = await _client.GetStringAsync(MakeUrl(host, port, "command?type=gettime"), token);
            return DateTime.TryParseExact(text.Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                ? time
                : null;
        }

        /// <summary>
        /// Устанавливает на сервере текущее время этого ПК.
        /// </summary>
        public static bool SetDateTime(string host, int port, string login, string password)
        {
            // Uses local time of this PC, not UTC. The value goes into the query unescaped, with
            // '+' between the date and the time.
            var time = DateTime.Now.ToString("dd.MM.yyyy+HH:mm:ss", CultureInfo.InvariantCulture);
            using var response = Send(MakeUrl(host, port, $"command?type=settime&time={time}", login, password));
            // Always true once Send returns; every failure leaves as an exception from Send.
            return true;
        }

        /// <summary>
        /// Maps a direction to signed speeds: pan is positive to the right, tilt is positive up,
        /// zoom is positive for ZoomNear. For example, LeftDown with speed 3 gives (-3, -3, 0), and
        /// any command not listed gives (0, 0, 0).
        /// </summary>
        public static PtzVector ParsePtzCmd(PtzCommand command, int speed)
        {
            switch (command)
            {
                case PtzCommand.Right: return new PtzVector(speed, 0, 0);
                case PtzCommand.Left: return new PtzVector(-speed, 0, 0);
                case PtzCommand.Up: return new PtzVector(0, speed, 0);
                case PtzCommand.Down: return new PtzVector(0, -speed, 0);
                case PtzCommand.LeftUp: return new PtzVector(-speed, speed, 0);
                case PtzCommand.LeftDown: return new PtzVector(-speed, -speed, 0);
                case PtzCommand.RightUp: return new PtzVector(speed, speed, 0);
                case PtzCommand.RightDown: return new PtzVector(speed, -speed, 0);
                case PtzCommand.ZoomNear: return new PtzVector(0, 0, speed);
                case PtzCommand.ZoomFar: return new PtzVector(0, 0, -speed);
                default: return new PtzVector(0, 0, 0);
            }
        }

        /// <summary>
        /// The speeds are formatted by interpolation, and the Guid appears in its default
        /// hyphenated form.
        /// </summary>
        public Task<bool> SendPtzCommand(string host, int port, Guid channel, PtzVector vector, CancellationToken token) =>
            SendCommand(host, port, $"ptz?channelid={channel}&pan={vector.PanSpeed}&tilt={vector.TiltSpeed}&zoom={vector.ZoomSpeed}", token);

        public Task<bool> SendPtzPreset(string host, int port, Guid channel, int preset, CancellationToken token) =>
            SendCommand(host, port, $"ptz?channelid={channel}&preset={preset}", token);

        public Task<bool> SendStartStopRecord(string host, int port, Guid channel, bool start, CancellationToken token) =>
            SendCommand(host, port, $"command?type={(start ? "startrecord" : "stoprecord")}&channelid={channel}", token);

        public Task<bool> SendStartRecordFragment(string host, int port, Guid channel, bool start, CancellationToken token) =>
            SendCommand(host, port, $"command?type=recordfragment&channelid={channel}", token);

        public Task<bool> SendRunMacros(string host, int port, int index, Guid channel, CancellationToken token) =>
            SendCommand(host, port, $"command?type=runmacro&channelid={channel}&index={index}", token);

        /// <summary>
        /// Both bounds use the invariant culture and are sent as given, with no time-zone
        /// conversion. responsetype=json is what makes the reply JSON.
        /// </summary>
        public async Task<ArchiveRecordInfo?> GetArchiveIntervals(string host, int port, Guid channel, DateTime start, DateTime end,
            CancellationToken token)
        {
            var path = $"archivefragments?channelid={channel}" +
                       $"&fromtime={start.ToString(ArchiveTimeFormat, CultureInfo.InvariantCulture)}" +
                       $"&totime={end.ToString(ArchiveTimeFormat, CultureInfo.InvariantCulture)}&responsetype=json";
            var text = await _client.GetStringAsync(MakeUrl(host, port, path), token);
            // A reply of JSON null gives null. A failure status has already thrown from
            // GetStringAsync.
            return JsonConvert.DeserializeObject<ArchiveRecordInfo>(text);
        }

        /// <summary>
        /// Releases only the instance client; SharedClient is untouched.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
