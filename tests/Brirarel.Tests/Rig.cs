using System.Diagnostics;
using Brirarel.Example;

namespace Brirarel.Tests;

/// <summary>The server stand-in on a free 127.0.0.1 port and the start (ExampleHost) joined to it.</summary>
sealed class Rig : IAsyncDisposable
{
    public const string Login = "root", Password = "secret";
    public const int Recorder = 2, Cam1 = 3, Cam2 = 4, Cam3 = 5;
    public const string LinkLoss = "00000000-0000-0000-0000-000000000033", FalseAlarm = "eb0bb455-b85f-4ac4-851f-f30a11797579",
        ChannelConnected = "8ee14b08-fc12-4b0f-a11b-3c859d4f4848", VideoLoss = "ec94ad4b-6df0-4cd7-b2f7-9b4eff7e6413",
        NvtsOn = "d99a411f-d0a6-42c4-b320-3c2dd0aa0821", Plate = "c9d6d086-c965-4cf8-aef6-85b3894e3a4a";

    public VelraRiaServer.VelraRiaServer Server { get; private set; }
    public ExampleHost Host { get; private set; } = null!;

    /// <summary>Whether the recorder can connect; a stop waits for that, since a stop during connecting races the connection loop.</summary>
    private bool _connects;

    private Rig(VelraRiaServer.VelraRiaServer server) => Server = server;

    public static async Task<Rig> StartAsync(string password = Password, bool archiveOnly = false, bool serverUp = true)
    {
        var server = NewServer(VelraRiaServer.VelraRiaServer.FreePort());
        if (serverUp) server.Start();
        var rig = new Rig(server) { _connects = serverUp && password == Password };
        rig.Host = await ExampleHost.StartAsync("127.0.0.1", server.Port, 554, Login, password, archiveOnly);
        return rig;
    }

    private static VelraRiaServer.VelraRiaServer NewServer(int port) =>
        new(port, Login, Password, Path.Combine(AppContext.BaseDirectory, "configuration.xml"));

    /// <summary>A new server stand-in on the stopped one's port, as when the server is started again.</summary>
    public void RestartServer()
    {
        Server = NewServer(Server.Port);
        Server.Start();
    }

    public Task<bool> Run(string line) => Host.ExecuteAsync(line);

    public static async Task Until(Func<bool> condition, string what, int ms = 15000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > ms) throw new TimeoutException(what);
            await Task.Delay(50);
        }
    }

    public int Events(int sdn, int code) => Host.Observers.Events.Count(e => e.Sdn == sdn && e.MessageCode == code);

    public int Shown(string text) => Host.Video.Shown.Count(x => x.Contains(text));

    public bool Served(string text) => Server.Requests.Any(x => x.Contains(text));

    /// <summary>Waits for the recorder's n-th Connected event and the open event stream.</summary>
    public async Task Connected(int n = 1)
    {
        await Until(() => Events(Recorder, 3) >= n, "recorder connected");
        await Until(() => Server.EventStreamCount > 0, "event stream");
    }

    public void Send(string channel, string eventId, string? plate = null) => Server.SendEvent(channel, Guid.Parse(eventId), plate);

    public async ValueTask DisposeAsync()
    {
        if (_connects) await Connected();
        await Host.StopAsync();
        Server.Dispose();
    }
}
