// Stand-in for the VelraRia video server: serves the REST API and the event stream that the driver
// uses (shared/VELRARIA_API.md) on 127.0.0.1, and keeps channels, recording intervals, clock and stream states.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace VelraRiaServer
{
    public class VelraRiaServer : IDisposable
    {
        private const string TimeFormat = "dd.MM.yyyy HH:mm:ss";
        private const string ArchiveTimeFormat = "yyyyMMddTHHmmss";

        private class Interval
        {
            public DateTime Begin;
            public DateTime? End;
        }

        private class Channel
        {
            public Guid Id;
            public string Name = "";
            public string StreamState = "Active";
            public readonly List<Interval> Intervals = new();
        }

        private readonly HttpListener _listener = new();
        private readonly string _login;
        private readonly string _passwordHash;
        private readonly string _configText;
        private readonly List<Channel> _channels;
        private readonly List<Stream> _eventStreams = new();
        private readonly CancellationTokenSource _stop = new();
        private TimeSpan _clockOffset;

        public VelraRiaServer(int port, string login, string password, string configPath, DateTime? archiveStart = null)
        {
            Port = port;
            _login = login;
            _passwordHash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(password)));
            _configText = File.ReadAllText(configPath);
            var start = archiveStart ?? Now.AddHours(-1);
            _channels = XDocument.Parse(_configText).Descendants("ChannelInfo").Select(x =>
            {
                var channel = new Channel { Id = Guid.Parse((string)x.Attribute("Id")!), Name = (string?)x.Attribute("Name") ?? "" };
                if ((bool?)x.Attribute("IsDisabled") == true) channel.StreamState = "Lost";
                if ((bool?)x.Attribute("IsArchivingEnabled") == true) channel.Intervals.Add(new Interval { Begin = start });
                return channel;
            }).ToList();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int Port { get; }

        /// <summary>The requests served, as printed.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> Requests { get; } = new();

        /// <summary>The server's clock (its local time).</summary>
        public DateTime Now => DateTime.Now + _clockOffset;

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (!_stop.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception) when (_stop.IsCancellationRequested)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        private Channel? FindChannel(string? text)
        {
            lock (_channels)
            {
                if (int.TryParse(text, out var number)) return number >= 1 && number <= _channels.Count ? _channels[number - 1] : null;
                return Guid.TryParse(text, out var id) ? _channels.FirstOrDefault(x => x.Id == id) : null;
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url?.PathAndQuery}");
            Requests.Enqueue(request.Url?.PathAndQuery ?? "");
            try
            {
                var query = request.QueryString;
                if (query["login"] != _login || !string.Equals(query["password"], _passwordHash, StringComparison.OrdinalIgnoreCase))
                {
                    Reply(response, 401, "Unauthorized");
                    return;
                }

                switch (request.Url!.AbsolutePath.TrimEnd('/'))
                {
                    case "/configex":
                        Reply(response, 200, _configText, "application/xml");
                        break;
                    case "/channelsstates":
                        Reply(response, 200, ChannelsStates(), "application/xml");
                        break;
                    case "/command":
                        Command(response, query["type"], FindChannel(query["channelid"]), query);
                        break;
                    case "/ptz":
                        var ptzChannel = FindChannel(query["channelid"]);
                        if (ptzChannel == null) { Reply(response, 404, "No channel"); break; }
                        Console.WriteLine(query["preset"] != null
                            ? $"  ptz {ptzChannel.Name}: preset {query["preset"]}"
                            : $"  ptz {ptzChannel.Name}: pan {query["pan"]} tilt {query["tilt"]} zoom {query["zoom"]}");
                        Reply(response, 200, "OK");
                        break;
                    case "/archivefragments":
                        var archiveChannel = FindChannel(query["channelid"]);
                        if (archiveChannel == null) { Reply(response, 404, "No channel"); break; }
                        Reply(response, 200, Fragments(archiveChannel, ParseArchiveTime(query["fromtime"]), ParseArchiveTime(query["totime"])),
                            "application/json");
                        break;
                    case "/event":
                        await EventStream(response);
                        break;
                    default:
                        Reply(response, 404, "Not found");
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"  error: {ex.Message}");
                try { Reply(response, 400, ex.Message); } catch (Exception) { }
            }
        }

        private static void Reply(HttpListenerResponse response, int status, string body, string contentType = "text/plain")
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes);
            response.Close();
        }

        private static DateTime ParseArchiveTime(string? text) =>
            DateTime.ParseExact(text ?? "", ArchiveTimeFormat, CultureInfo.InvariantCulture);

        private string ChannelsStates()
        {
            lock (_channels)
            {
                return new XElement("ArrayOfChannelState", _channels.Select(x => new XElement("ChannelState",
                    new XElement("Id", x.Id),
                    new XElement("IsRecordingOn", x.Intervals.Any(i => i.End == null) ? "true" : "false"),
                    new XElement("StreamsStates", new XElement("Stream",
                        new XElement("Type", "MainVideo"),
                        new XElement("State", x.StreamState)))))).ToString();
            }
        }

        private void Command(HttpListenerResponse response, string? type, Channel? channel, System.Collections.Specialized.NameValueCollection query)
        {
            var now = Now;
            if (type == "gettime")
            {
                Reply(response, 200, now.ToString(TimeFormat, CultureInfo.InvariantCulture));
                return;
            }
            if (type == "settime")
            {
                var time = DateTime.ParseExact((query["time"] ?? "").Replace('+', ' '), TimeFormat, CultureInfo.InvariantCulture);
                _clockOffset = time - DateTime.Now;
                Console.WriteLine($"  clock set to {time.ToString(TimeFormat, CultureInfo.InvariantCulture)}");
                Reply(response, 200, "OK");
                return;
            }
            if (channel == null)
            {
                Reply(response, 404, "No channel");
                return;
            }
            lock (_channels)
            {
                var open = channel.Intervals.FirstOrDefault(x => x.End == null);
                switch (type)
                {
                    case "startrecord":
                        if (open == null) channel.Intervals.Add(new Interval { Begin = now });
                        break;
                    case "stoprecord":
                        if (open != null) open.End = now;
                        break;
                    case "recordfragment":
                        channel.Intervals.Add(new Interval { Begin = now, End = now.AddSeconds(10) });
                        break;
                    case "runmacro":
                        Console.WriteLine($"  macro {query["index"]} on {channel.Name}");
                        break;
                    default:
                        Reply(response, 400, "Unknown command");
                        return;
                }
                Console.WriteLine($"  {type} {channel.Name}");
            }
            Reply(response, 200, "OK");
        }

        private string Fragments(Channel channel, DateTime from, DateTime to)
        {
            var now = Now;
            lock (_channels)
            {
                var found = channel.Intervals
                    .Select(x => (begin: x.Begin, end: x.End ?? now))
                    .Where(x => x.begin <= to && x.end >= from)
                    .OrderBy(x => x.begin)
                    .Select(x => $"{{\"begin\":\"{x.begin:yyyyMMddTHHmmss.fff}\",\"end\":\"{x.end:yyyyMMddTHHmmss.fff}\"}}");
                return "{\"intervals\":[" + string.Join(",", found) + "]}";
            }
        }

        private async Task EventStream(HttpListenerResponse response)
        {
            response.StatusCode = 200;
            response.ContentType = "application/json; charset=utf-8";
            response.SendChunked = true;
            var stream = response.OutputStream;
            // The headers go out at once with an empty line, so that the client's request returns.
            await stream.WriteAsync(Encoding.UTF8.GetBytes("\r\n"));
            await stream.FlushAsync();
            lock (_eventStreams) _eventStreams.Add(stream);
            try
            {
                await Task.Delay(Timeout.Infinite, _stop.Token);
            }
            catch (OperationCanceledException)
            {
            }
            lock (_eventStreams) _eventStreams.Remove(stream);
            try { response.Abort(); } catch (Exception) { }
        }

        /// <summary>Writes an event to every open /event stream; returns how many streams took it.</summary>
        public int SendEvent(string channelText, Guid eventId, string? plate = null)
        {
            var channel = FindChannel(channelText) ?? throw new ArgumentException($"No channel {channelText}");
            var text = "{\r\n" +
                       $"\"Timestamp\": \"{(DateTime.UtcNow + _clockOffset).ToString(TimeFormat, CultureInfo.InvariantCulture)}\",\r\n" +
                       $"\"EventId\": \"{eventId}\",\r\n" +
                       $"\"ChannelId\": \"{channel.Id}\"" + (plate != null ? $",\r\n\"Numberplate\": \"{plate}\"" : "") + "\r\n" +
                       "}\r\n";
            var bytes = Encoding.UTF8.GetBytes(text);
            var sent = 0;
            lock (_eventStreams)
            {
                foreach (var stream in _eventStreams.ToList())
                {
                    try
                    {
                        stream.Write(bytes);
                        stream.Flush();
                        sent++;
                    }
                    catch (Exception)
                    {
                        _eventStreams.Remove(stream);
                    }
                }
            }
            Console.WriteLine($"  event {eventId} on {channel.Name} sent to {sent} stream(s)");
            return sent;
        }

        public int EventStreamCount
        {
            get { lock (_eventStreams) return _eventStreams.Count; }
        }

        public void SetStreamState(string channelText, string state)
        {
            var channel = FindChannel(channelText) ?? throw new ArgumentException($"No channel {channelText}");
            lock (_channels) channel.StreamState = state;
            Console.WriteLine($"  stream of {channel.Name}: {state}");
        }

        public void Dispose()
        {
            _stop.Cancel();
            try { _listener.Stop(); } catch (Exception) { }
            _listener.Close();
        }
    }
}
