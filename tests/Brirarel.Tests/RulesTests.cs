using System.Xml.Linq;
using Autofac;
using Brirarel.Common;
using Brirarel.Devices;
using Brirarel.NetRequests;
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using VelraRia;
using VelraRia.SDK;
using Xunit;

namespace Brirarel.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RulesTests
{
    [Fact]
    public async Task ConfigImport_StatusesAndBadStreams()
    {
        await using (var down = await Rig.StartAsync(serverUp: false))
        {
            var error = await Assert.ThrowsAsync<TaurusException>(down.Host.ImportAsync);
            Assert.Equal("Ошибка подлючения к видеорегистратору", error.Message);
        }

        // a recorder without channels gives an error code, not an error text as the configuration
        var config = Path.Combine(Path.GetTempPath(), $"no-channels-{Guid.NewGuid()}.xml");
        // A configuration with one server and an empty Channels element, written to a unique temp
        // file.
        File.WriteAllText(config, "<Configuration><Servers><ServerInfo Id=\"a3f5c7e9-1b2d-4f60-8a9c-2e4d6f8a0b1c\" /></Servers><Channels /></Configuration>");
        using (var empty = new VelraRiaServer.VelraRiaServer(VelraRiaServer.VelraRiaServer.FreePort(), Rig.Login, Rig.Password, config))
        {
            empty.Start();
            var result = await new BrirarelProtocol(null!).GetRegistratorConfig("127.0.0.1", empty.Port, Rig.Login, Rig.Password);
            // The result is an empty text with the UnknownError code, rather than an error text
            // returned as if it were the configuration.
            Assert.Equal(("", (int)ConnectionErrors.UnknownError), (result.Item1, result.Item2));
        }
        // Deleted after the server that reads it has been disposed.
        File.Delete(config);

        await using var rig = await Rig.StartAsync(password: "wrong");
        var denied = await Assert.ThrowsAsync<TaurusException>(rig.Host.ImportAsync);
        Assert.Equal("Проверьте настройки подключения, неверный логин или пароль", denied.Message);
        // An authorization failure fills both the message and the comments.
        Assert.Equal("Ошибка подключения к видеорегистратору, ошибка авторизации", denied.Comments);

        var import = rig.Host.DriverContainer.ResolveKeyed<IConfigExternalSourceExtension>((377, 1));
        var progress = new DelegateProgressObserver(_ => { });
        foreach (var text in new[] { "", "<Config><Node>" })
        {
            // Empty input and unclosed XML both end in the same plain Exception with the format
            // message.
            var bad = Assert.Throws<Exception>(() =>
                import.PrepareConfigurationData(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)), progress, CancellationToken.None));
            Assert.Equal("Неверный формат файла конфигурации.", bad.Message);
        }
    }

    [Fact]
    public void MakeConfig_NodesAndParams()
    {
        var recorder = Guid.NewGuid();
        var cameras = new List<CamInfo_brirarel>
        {
            new("A", Guid.NewGuid(), 1, recorder) { IsPtz = true },
            new("B", Guid.NewGuid(), 2, recorder) { Enabled = false },
        };
        var config = XElement.Parse(new BrirarelProtocol(null!).MakeConfig(cameras));
        // The recorder's id is the first top-level parameter.
        Assert.Equal(recorder.ToString(), config.Element("Params")!.Element("Param")!.Value);
        var nodes = config.Elements("Node").ToList();
        // Each camera becomes a node addressed by its channel number, and every node has DevType
        // 1.
        Assert.Equal(new[] { "1", "2" }, nodes.Select(x => (string)x.Attribute("Address")!));
        Assert.All(nodes, x => Assert.Equal("1", (string)x.Attribute("DevType")!));
        string Param(XElement node, string id) => node.Element("Params")!.Elements().Single(x => (string)x.Attribute("ID")! == id).Value;
        Assert.Equal(("false", "true", "true"), (Param(nodes[0], "Disconnected"), Param(nodes[0], "IsActive"), Param(nodes[0], "IsPtz")));
        // A disabled camera is written as disconnected and inactive.
        Assert.Equal(("true", "false"), (Param(nodes[1], "Disconnected"), Param(nodes[1], "IsActive")));
        Assert.Equal(cameras[1].Id.ToString(), Param(nodes[1], "GUIDC"));
        // An empty camera list gives an error text in place of the XML.
        Assert.Equal("Ошибка получения информации о регистраторе!", new BrirarelProtocol(null!).MakeConfig(new List<CamInfo_brirarel>()));
    }

    [Fact]
    public async Task OnEventMsg_AlarmGatingAndLinkLossOnce()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        rig.Send("1", Rig.FalseAlarm);
        rig.Send("1", Rig.LinkLoss);
        rig.Send("1", Rig.VideoLoss);
        await Rig.Until(() => rig.Host.Observers.GetStateCode(Rig.Cam1) == (int)CameraState.VideoLoss, "ungated");
        // Before the control line at 537, FalseAlarm and LinkLoss raise no events, while VideoLoss
        // still changes the state.
        Assert.Equal(0, rig.Events(Rig.Cam1, (int)CameraState.FalseAlarm) + rig.Events(Rig.Cam1, (int)CameraState.Timeout));

        await rig.Run("control 3 89");
        rig.Send("1", Rig.FalseAlarm);
        rig.Send("1", Rig.LinkLoss);
        rig.Send("1", Rig.LinkLoss);
        // Two LinkLoss events in a row raise only one Timeout.
        await Rig.Until(() => rig.Events(Rig.Cam1, (int)CameraState.Timeout) == 1, "link loss");
        rig.Send("1", Rig.ChannelConnected);
        rig.Send("1", Rig.LinkLoss);
        // ChannelConnected resets that, so the next LinkLoss raises a second Timeout.
        await Rig.Until(() => rig.Events(Rig.Cam1, (int)CameraState.Timeout) == 2, "link loss after reset");
        Assert.Equal(1, rig.Events(Rig.Cam1, (int)CameraState.FalseAlarm));
    }

    [Fact]
    public async Task LinkLoss_ReconnectSubscribesToEventsOnce()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        rig.Server.Dispose();
        // The link is checked 5 s after connecting, probed four times 3 s apart and given up at 17 s; the next connect comes at 22 s.
        await Task.Delay(18000);
        rig.RestartServer();
        await rig.Connected(2);
        rig.Send("1", Rig.VideoLoss);
        rig.Send("1", Rig.ChannelConnected);
        await Rig.Until(() => rig.Events(Rig.Cam1, (int)CameraState.VideoRestore) > 0, "events after reconnect");
        // VideoLoss counts once, so the reconnect left a single event subscription; two would have
        // doubled it.
        Assert.Equal(1, rig.Events(Rig.Cam1, (int)CameraState.VideoLoss));

        // a brief outage that the link check does not notice: the reader opens the event stream again
        rig.Server.Dispose();
        await Task.Delay(1000);
        rig.RestartServer();
        // The outage is too short for the link check, so only the reader reopening the stream
        // brings events back.
        await Rig.Until(() => rig.Server.EventStreamCount > 0, "event stream reopened");
        rig.Send("1", Rig.VideoLoss);
        await Rig.Until(() => rig.Events(Rig.Cam1, (int)CameraState.VideoLoss) == 2, "event after the outage");
    }

    [Fact]
    public async Task CameraConnectedEvent_OncePerTransitionAndAcrossReload()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        rig.Send("1", Rig.VideoLoss);
        rig.Send("1", Rig.VideoLoss);
        rig.Send("1", Rig.ChannelConnected);
        rig.Send("1", Rig.ChannelConnected);
        await Rig.Until(() => rig.Events(Rig.Cam1, (int)CameraState.VideoRestore) == 2, "events");
        // Duplicate events still raise two restores, but the live window is stopped and restarted
        // only once each, on the state changes.
        Assert.Equal((1, 1), (rig.Shown("stop [2_3_live]"), rig.Shown("restart [2_3_live]")));

        await rig.Run("param 3 IsActive true");
        await rig.Connected(2);
        // After the reload the camera restarts once more, and the loss that came with it stops the
        // window a second time.
        await Rig.Until(() => rig.Shown("restart [2_3_live]") == 2, "reconnected after reload");
        Assert.Equal(2, rig.Shown("stop [2_3_live]"));
    }

    [Fact]
    public async Task OnEventMsg_TimestampTakesTheRecorderTimeZone()
    {
        // The .345 fraction is dropped, giving 10:11:12 on the same day.
        Assert.Equal(new DateTime(2026, 12, 13, 10, 11, 12), new Intervals { begin = "20261213T101112.345" }.Start);
        Assert.Equal(new DateTime(2026, 12, 13, 10, 21, 0), new Intervals { end = "20261213T102100.000" }.Stop);

        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        await rig.Run("param 2 TimeZoneCode 3");
        await rig.Connected(2);
        rig.Send("1", Rig.VideoLoss);
        // The event must be stamped later than UTC plus two hours, which passes for the recorder's
        // zone code 3 and fails for a time left in UTC.
        await Rig.Until(() => rig.Host.Observers.Events.Any(e => e.Sdn == Rig.Cam1 && e.MessageCode == 2 && e.Time > DateTime.UtcNow.AddHours(2)),
            "event at UTC+3");
    }

    [Fact]
    public void DeviceInfo_BadValuesGiveDefaults()
    {
        var device = new Device();
        device.SpecificParams.StringValues["ArchiveRecordTime"] = "10s";
        device.SpecificParams.StringValues["IsPtz"] = "yes";
        device.SpecificParams.StringValues["AnalyticEnabled"] = "True";
        var camera = new CameraInfo(device);
        // "10s" gives 10, "yes" gives false, and "True" is read as true whatever its case.
        Assert.Equal((10, false, true), (camera.ArchiveRecordTime, camera.IsPtz, camera.AnalyticEnabled));
        // A missing GUIDC reads as the empty GUID.
        Assert.Equal("00000000-0000-0000-0000-000000000000", camera.GUIDC);

        var recorder = new Device();
        // Without a stored password the property gives a fixed default.
        Assert.Equal("Brirarel", new RegistratorInfo(recorder).Password);
        recorder.SpecificParams.StringValues["Password"] = TEncryptorDecryptor.Encrypt("admin");
        Assert.Equal("admin", new RegistratorInfo(recorder).Password);
        recorder.SpecificParams.StringValues["Password"] = "admin";
        // A password stored as plain text, not encrypted, makes the property throw.
        Assert.ThrowsAny<Exception>(() => new RegistratorInfo(recorder).Password);
    }

    [Fact]
    public async Task LiveVideo_RefusedWhenInactiveOrLost()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        // Device 4 is inactive, so this line shows no live video.
        await rig.Run("control 4 0x17");
        rig.Send("3", Rig.VideoLoss);
        // The loss on channel 3 puts camera 5 into state 2, and the live request at 632 is
        // refused.
        await Rig.Until(() => rig.Host.Observers.GetStateCode(Rig.Cam3) == 2, "lost");
        await rig.Run("control 5 0x17");
        Assert.Equal(0, rig.Shown("video  live"));
        await rig.Run("control 5 0x57");
        // The archive is still allowed for the lost camera.
        await Rig.Until(() => rig.Shown("archive [2_5]") == 1, "archive allowed");
    }

    [Fact]
    public async Task NetRequestsProxy_SubscribesWithFirstHandlerAndLeavesWithLast()
    {
        await using var rig = await Rig.StartAsync(archiveOnly: true);
        await rig.Connected();
        var builder = new ContainerBuilder();
        // A separate container over the rig's proxy yields a net-requests proxy of its own to test
        // subscription counting.
        builder.RegisterModule<BrirarelCommonModule>();
        builder.RegisterInstance(rig.Host.Proxy).As<IProxy>();
        using var container = builder.Build();
        var proxy = container.Resolve<IBrirarelNetRequestsProxy>();
        var first = new List<Tuple<int, int>>();
        var second = new List<Tuple<int, int>>();
        EventHandler<Tuple<int, int>> firstHandler = (_, x) => first.Add(x), secondHandler = (_, x) => second.Add(x);

        proxy.CameraConnectedEvent += firstHandler;
        proxy.CameraConnectedEvent += secondHandler;
        // Two handlers share one subscription on the underlying proxy.
        Assert.Equal(1, rig.Host.Proxy.SubscriberCount);
        proxy.CameraConnectedEvent -= firstHandler;
        rig.Send("1", Rig.VideoLoss);
        await Rig.Until(() => second.Count == 1, "second handler");
        // Removing the first handler keeps the subscription; only the second gets the (Cam1, 93)
        // pair.
        Assert.Equal(Tuple.Create(Rig.Cam1, 93), second[0]);
        Assert.Empty(first);
        proxy.CameraConnectedEvent -= secondHandler;
        // Removing the last handler drops the underlying subscription.
        Assert.Equal(0, rig.Host.Proxy.SubscriberCount);
    }
}
