/*
 * Checks library parts that need no server: password encryption, the Utils helpers, and
 * DeviceArmedControl's store and load of the armed flag. DeviceArmedControl works over a
 * HostDriverInfo: SetArmed writes through either observers or an update context, and fresh
 * instances over the same info read the flag back with the sync or async load.
 */
using System.Text;
using BrirarelDrv.DriverHost;
using ESprom.Taurus.Host;
using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using Xunit;

namespace Brirarel.Tests;

/// <summary>Jobs 15 to 17: the library.</summary>
public class LibraryJobsTests
{
    [Fact]
    public void Job15_PasswordEncryptsAndDecrypts()
    {
        var first = TEncryptorDecryptor.Encrypt("пароль-1");
        // Encrypting the same text twice gives different results, yet both decrypt back to the
        // same text.
        Assert.NotEqual(first, TEncryptorDecryptor.Encrypt("пароль-1"));
        Assert.Equal("пароль-1", TEncryptorDecryptor.Decrypt(first));
        // An empty input decrypts to an empty string.
        Assert.Equal("", TEncryptorDecryptor.Decrypt(""));
    }

    [Fact]
    public void Job16_UtilsHelpers()
    {
        Assert.Equal(Tuple.Create(true, CameraState.VideoLoss), Utils.ParseCamState("signal lost"));
        Assert.Equal(Tuple.Create(true, CameraState.Normal), Utils.ParseCamState("signal_restored"));
        // Matching is case-sensitive: the upper-case form fails and gives (false, Unknown).
        Assert.Equal(Tuple.Create(false, CameraState.Unknown), Utils.ParseCamState("SIGNAL LOST"));
        Assert.Equal(AnalyticEventType_intellectx.CrossLine, Utils.ParseEventType("oneLine"));
        // An event name that is not recognized gives zero, not an exception.
        Assert.Equal((AnalyticEventType_intellectx)0, Utils.ParseEventType("comeInZone"));
        Assert.True(Utils.CheckIp("127.0.0.1"));
        Assert.False(Utils.CheckIp("127.0.0.256"));
        Assert.False(Utils.CheckIp("127.0.1"));
        Assert.False(Utils.CheckIp(null));
        Assert.True(Utils.IsConnected(CameraState.Motion));
        // Motion counts as connected, Armed does not.
        Assert.False(Utils.IsConnected(CameraState.Armed));
        var stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"Item1\":\"a\",\"Item2\":4}"));
        Assert.Equal(Tuple.Create("a", 4), Utils.DeserializeFromStream<Tuple<string, int>>(stream, out var text));
        Assert.Equal("{\"Item1\":\"a\",\"Item2\":4}", text);
        // The helper returns the raw JSON text through the out parameter and leaves the stream
        // closed, so CanRead is false.
        Assert.False(stream.CanRead);
    }

    [Fact]
    public async Task Job17_ArmedStateIsStoredAndLoaded()
    {
        var info = new HostDriverInfo();
        var device = info.AddDevice(new Device { Din = 1, DevType = 1 });
        var control = new DeviceArmedControl(info);
        Assert.False(control.IsDeviceArmed(device.Sdn));
        control.SetArmed(new HostObservers(info), device.Sdn, true);
        Assert.True(control.IsDeviceArmed(device.Sdn));

        var loaded = new DeviceArmedControl(info);
        // A new control over the same info sees the flag only after loading the stored states.
        loaded.LoadStatesSync(1, CancellationToken.None);
        Assert.True(loaded.IsDeviceArmed(device.Sdn));
        var loadedAsync = new DeviceArmedControl(info);
        await loadedAsync.LoadStatesAsync(1, CancellationToken.None);
        Assert.True(loadedAsync.CheckStatesMap());
        Assert.True(loadedAsync.IsDeviceArmed(device.Sdn));
        // A device with no stored state reads as not armed.
        Assert.False(loadedAsync.IsDeviceArmed(device.Sdn + 1));

        var context = new UpdateContext();
        loadedAsync.SetArmed(context, device.Sdn, true);
        // Setting the value the device already has adds no operation.
        Assert.Empty(context.Operations);
        loadedAsync.SetArmed(context, device.Sdn, false);
        // Changing it adds exactly one operation, whose state data carries IsArmed false.
        Assert.False(Assert.Single(context.Operations).State.Data.ReadValue("IsArmed", true));
    }

    /// <summary>
    /// Records operations instead of applying them, so the test can count them.
    /// </summary>
    private sealed class UpdateContext : IClientUpdateContext
    {
        public List<UpdateOperation> Operations { get; } = new();

        public void AddOperation(UpdateOperation operation) => Operations.Add(operation);
    }
}
