using Xunit;

namespace Brirarel.Tests;

/// <summary>Jobs 8, 9, 12 and 13: the operator part with device control.</summary>
public class OperatorJobsTests
{
    [Fact]
    public async Task Job08_LoadAndReloadOnStructureChanged()
    {
        // With a wrong password the import finds no cameras.
        await using var rig = await Rig.StartAsync(password: "wrong");
        Assert.DoesNotContain(rig.Host.Info.GetDevices(1), x => x.DevType == 1);
        // Stores the right password, encrypted as the parameter expects, before importing again.
        rig.Host.Info.GetDevice(Rig.Recorder).SpecificParams.StringValues["Password"] = TEncryptorDecryptor.Encrypt(Rig.Password);
        await rig.Run("import");
        await Rig.Until(() =>
        {
            // Sends the control line again on every poll, since the camera appears only after the
            // reload that follows the structure change; Wait blocks because the condition is
            // synchronous.
            rig.Run("control 3 0x17").Wait();
            return rig.Shown("live [2_3_live]") > 0;
        }, "camera loaded after the structure changed");
        await rig.Connected();
    }

    [Fact]
    public async Task Job09_LiveVideoUrl()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Run("control 3 0x17");
        // The URL uses the RTSP port 554 passed to the host, the camera's channel id and the
        // login, with the password in encoded form checked verbatim.
        Assert.Equal(1, rig.Shown("live [2_3_live] Въезд (PTZ): rtsp://127.0.0.1:554/rtsp?channelid=11111111-2222-4333-8444-555555555501" +
                                  "&login=root&password=5EF50BDFAEBA5BE9DABDC9804099A663"));
    }

    [Fact]
    public async Task Job12_PtzPanelCommandsReachTheServer()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        await rig.Run("control 3 0x58");
        Assert.Equal(1, rig.Shown("ptz panel sdn=3"));
        foreach (var line in new[] { "ptz Right 30", "ptz ZoomFar 10", "ptz Stop 0", "ptz Preset 3" })
            await rig.Run(line);
        await Rig.Until(() => rig.Served("preset=3"), "preset");
        Assert.True(rig.Served("pan=30&tilt=0&zoom=0"));
        Assert.True(rig.Served("pan=0&tilt=0&zoom=-10"));
        Assert.True(rig.Served("pan=0&tilt=0&zoom=0"));
        await rig.Run("control 5 0x58");
        // Device 5 has no telemetry, so the panel opens no control and the navigation part shows
        // this message instead.
        Assert.Equal("Телеметрия Периметр: У камеры отсутствует или выключено  управление телеметрией!", rig.Host.Navigation.LastMessage);
    }

    [Fact]
    public async Task Job13_LiveWindowFollowsTheCamera()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        rig.Send("1", Rig.VideoLoss);
        // A loss stops the live window and a later ChannelConnected restarts it, once each.
        await Rig.Until(() => rig.Shown("stop [2_3_live]") == 1, "stop");
        rig.Send("1", Rig.ChannelConnected);
        await Rig.Until(() => rig.Shown("restart [2_3_live]") == 1, "restart");
    }
}
