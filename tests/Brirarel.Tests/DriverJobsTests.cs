using System.Net.Http;
using Brirarel.Client;
using Brirarel.NetRequests;
using Autofac;
using ESprom.Taurus;
using Xunit;

namespace Brirarel.Tests;

/// <summary>Jobs 1 to 7: the driver host side, through the start and the server stand-in.</summary>
public class DriverJobsTests
{
    [Fact]
    public async Task Job01_ImportGivesOneNodePerChannel()
    {
        await using var rig = await Rig.StartAsync();
        // Devices of driver 1; the DevType 1 nodes are the cameras, one per channel, in import
        // order.
        var devices = rig.Host.Info.GetDevices(1);
        Assert.Equal(new[] { "Въезд (PTZ)", "Склад", "Периметр" }, devices.Where(x => x.DevType == 1).Select(x => x.Name));
        // The recorder node keeps the server's id in its GUIDR parameter.
        Assert.Equal("a3f5c7e9-1b2d-4f60-8a9c-2e4d6f8a0b1c", rig.Host.Info.GetDevice(Rig.Recorder).SpecificParams.ReadValue("GUIDR", ""));
        // Camera 4 is imported but inactive, and still carries its channel id in GUIDC.
        var disabled = rig.Host.Info.GetDevice(Rig.Cam2);
        Assert.False(disabled.IsActive);
        Assert.Equal("11111111-2222-4333-8444-555555555502", disabled.SpecificParams.ReadValue("GUIDC", ""));
        // The PTZ flag is stored as the string "true", not as a boolean.
        Assert.Equal("true", rig.Host.Info.GetDevice(Rig.Cam1).SpecificParams.ReadValue("IsPtz", ""));
    }

    [Fact]
    public async Task Job02_ConnectReportsRecorderAndCameraStates()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        Assert.Equal(1, rig.Host.Observers.GetStateCode(Rig.Cam1));
        Assert.Equal(1, rig.Host.Observers.GetStateCode(Rig.Cam3));
        // The inactive camera reports no state at all, so the code is null rather than a state
        // value.
        Assert.Null(rig.Host.Observers.GetStateCode(Rig.Cam2));
    }

    [Fact]
    public async Task Job03_ServerEventsReachObservers()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        rig.Send("1", Rig.NvtsOn);
        rig.Send("1", Rig.Plate, "A123BC77");
        rig.Send("1", Rig.ChannelConnected);
        await Rig.Until(() => rig.Events(Rig.Cam1, (int)CameraState.VideoRestore) == 1, "events before the parameters");
        Assert.Equal(0, rig.Events(Rig.Cam1, (int)AnalyticEventType_brirarel.NvtsDetectionOn) + rig.Events(Rig.Cam1, (int)CarRecognizeEvent.UnknownDirect));
        await rig.Run("param 3 AnalyticEnabled true");
        // Each parameter change reloads the driver and the recorder connects again, so the waits
        // count the second and then the third Connected event.
        await rig.Connected(2);
        await rig.Run("param 3 NumberEventEnable true");
        await rig.Connected(3);
        // Baselines, since loss and stop counts may already include earlier events.
        var lossBefore = rig.Events(Rig.Cam1, (int)CameraState.VideoLoss);
        var stopsBefore = rig.Shown("stop [2_3_live]");
        rig.Send("1", Rig.VideoLoss);
        rig.Send("1", Rig.NvtsOn);
        rig.Send("1", Rig.Plate, "A123BC77");
        // The plate is the last event sent, so once it arrives the loss and analytic events before
        // it have been handled.
        await Rig.Until(() => rig.Host.Observers.Events.Any(e => e.DetectedString == "A123BC77"), "plate");
        Assert.Equal(lossBefore + 1, rig.Events(Rig.Cam1, (int)CameraState.VideoLoss));
        Assert.Equal(1, rig.Events(Rig.Cam1, (int)AnalyticEventType_brirarel.NvtsDetectionOn));
        Assert.Equal(1, rig.Events(Rig.Cam1, (int)CarRecognizeEvent.UnknownDirect));
        // The same loss event also stops the camera's live window once more.
        Assert.Equal(stopsBefore + 1, rig.Shown("stop [2_3_live]"));
    }

    [Fact]
    public async Task Job04_DeviceCommandsReachTheServer()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        foreach (var line in new[] { "control 5 45", "control 5 41", "control 5 49", "control 3 86 4", "control 3 94 7", "control 3 89" })
            await rig.Run(line);
        await Rig.Until(() => rig.Served("runmacro") && rig.Served("preset=4") && rig.Served("recordfragment"), "commands");
        Assert.True(rig.Served("type=stoprecord&channelid=11111111-2222-4333-8444-555555555503"));
        Assert.True(rig.Served("type=startrecord&channelid=11111111-2222-4333-8444-555555555503"));
        Assert.True(rig.Served("index=7"));
        Assert.Equal((int)CameraState.Armed, rig.Host.Observers.GetStateCode(Rig.Cam1));
        var states = await rig.Host.Info.GetDriverPersistentStateListAsync(1, CancellationToken.None);
        // The armed flag is also persisted in the driver's state list; the default of false makes
        // a missing key fail the check.
        Assert.True(states.Single(x => x.Sdn == Rig.Cam1).Data.ReadValue("IsArmed", false));
        await rig.Run("control 3 90");
        Assert.Equal((int)CameraState.Normal, rig.Host.Observers.GetStateCode(Rig.Cam1));
        states = await rig.Host.Info.GetDriverPersistentStateListAsync(1, CancellationToken.None);
        // The default of true makes a missing key fail this check, so the stored value must really
        // be false.
        Assert.False(states.Single(x => x.Sdn == Rig.Cam1).Data.ReadValue("IsArmed", true));
    }

    [Fact]
    public async Task Job05_SetTimeSetsTheRecorderClock()
    {
        await using var rig = await Rig.StartAsync();
        using var http = new HttpClient();
        await http.GetStringAsync($"http://127.0.0.1:{rig.Server.Port}/command?type=settime&time=01.01.2020+00:00:00" +
                                  $"&login={Rig.Login}&password={BrirarelCommon.GetEncodedPassword(Rig.Password)}");
        Assert.True(rig.Server.Now < new DateTime(2021, 1, 1));
        await rig.Run("settime");
        // The settime line pushes the workstation's time to the recorder, to within five seconds.
        Assert.True(Math.Abs((rig.Server.Now - DateTime.Now).TotalSeconds) < 5);
    }

    [Fact]
    public async Task Job06_CameraStateOnRequest()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        var proxy = rig.Host.OperatorContainer.Resolve<IBrirarelNetRequestsProxy>();
        Assert.Equal(CameraState.Normal, await proxy.GetCameraState(1, Rig.Cam1, CancellationToken.None));
        // The inactive camera answers Unknown, not Normal.
        Assert.Equal(CameraState.Unknown, await proxy.GetCameraState(1, Rig.Cam2, CancellationToken.None));
        rig.Send("1", Rig.VideoLoss);
        await Rig.Until(() => rig.Host.Observers.GetStateCode(Rig.Cam1) == (int)CameraState.VideoLoss, "lost");
        Assert.Equal(CameraState.VideoLoss, await proxy.GetCameraState(1, Rig.Cam1, CancellationToken.None));
    }

    [Fact]
    public async Task Job07_WaitAndDoneStopTheConnection()
    {
        // Not disposed with await using, since the test stops the host and disposes the server
        // itself.
        var rig = await Rig.StartAsync();
        await rig.Connected();
        await Task.Delay(1000);
        await rig.Host.StopAsync();
        // Stopping reports NotConnected for the recorder exactly once and marks the camera as
        // VideoLoss.
        Assert.Equal(1, rig.Events(Rig.Recorder, (int)RegistratorEvents.NotConnected));
        Assert.Equal((int)CameraState.VideoLoss, rig.Host.Observers.GetStateCode(Rig.Cam1));
        await Task.Delay(4000);
        // Four seconds after the stop there is still only one /event request, so the stopped host
        // did not open the stream again.
        Assert.Single(rig.Server.Requests, x => x.StartsWith("/event"));
        // SendEvent returns how many streams took the event; zero means none is left open.
        await Rig.Until(() => rig.Server.SendEvent("1", Guid.Parse(Rig.VideoLoss)) == 0, "event stream closed");
        rig.Server.Dispose();

        // two reloads in a row, the second making the recorder inactive: the connection that the second stops while it
        // connects reports no loss, and the stop closes the inactive recorder's event stream too
        var inactive = await Rig.StartAsync();
        await inactive.Connected();
        await inactive.Run("param 3 AnalyticEnabled true");
        await inactive.Run("param 2 IsActive false");
        // The second parameter run makes the recorder inactive, and the wait is for the second
        // Connected event.
        await inactive.Connected(2);
        await inactive.Host.StopAsync();
        // No ConnectionLose is reported for the connection that the stop cut off.
        Assert.Equal(0, inactive.Events(Rig.Recorder, (int)RegistratorEvents.ConnectionLose));
        await Rig.Until(() => inactive.Server.SendEvent("1", Guid.Parse(Rig.VideoLoss)) == 0, "inactive recorder's event stream closed");
        inactive.Server.Dispose();
    }


}
