using Brirarel.BastionPart;
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using Autofac;
using Xunit;

namespace Brirarel.Tests;

/// <summary>Jobs 10, 11 and 14 and the archive rules; one class, since they share the workstation's settings.</summary>
public class ArchiveTests
{
    /// <summary>
    /// Formats with the invariant culture, as day.month.year and 24-hour hours:minutes:seconds, so
    /// the command line reads the same on any workstation culture.
    /// </summary>
    private static string Clock(DateTime time) => time.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

    private static DateTime Seconds(DateTime time) => DateTime.ParseExact(Clock(time), "dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Passes when the two times differ by less than two seconds either way; the failure message
    /// prints both in round-trip "O" form.
    /// </summary>
    private static void Near(DateTime expected, DateTime actual) =>
        Assert.True(Math.Abs((expected - actual).TotalSeconds) < 2, $"{expected:O} != {actual:O}");

    [Fact]
    public async Task Job10_ArchiveFromMenuOpensAtTheEndOfTheLastSegment()
    {
        // Disposing the rig waits for the recorder to connect, then stops the host and disposes
        // the server.
        await using var rig = await Rig.StartAsync();
        await rig.Connected();
        await rig.Run("control 3 0x57");
        await Rig.Until(() => rig.Host.Video.LastArchive != null, "archive");
        // The archive request's window starts ten minutes back; the check matches it to the minute
        // in yyyyMMddTHHmm form.
        Assert.True(rig.Served("fromtime=" + DateTime.Now.AddMinutes(-10).ToString("yyyyMMddTHHmm")));
        Near(DateTime.Now, rig.Host.Video.LastArchive.Time);
        Assert.Contains("&mode=archive&starttime=", rig.Host.Video.LastArchive.Url);
        // An empty message means no error text accompanied the archive view.
        Assert.True(string.IsNullOrEmpty(rig.Host.Video.LastArchive.Message));
    }

    [Fact]
    public async Task Job11_ArchiveAtEventTimeWithSeekRateAndMessages()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Run("seconds 30");
        var time = Seconds(DateTime.Now.AddMinutes(-20));
        await rig.Run($"archive 3 {Clock(time)}");
        await Rig.Until(() => rig.Host.Video.LastArchive != null, "archive");
        Near(time.AddSeconds(-30), rig.Host.Video.LastArchive.Time);
        // With no rate set, the URL ends with sound off and speed 1.
        Assert.EndsWith("&sound=off&speed=1", rig.Host.Video.LastArchive.Url);

        await rig.Run($"seek {Clock(time.AddMinutes(5))}");
        await Rig.Until(() => rig.Host.Video.LastArchive.Time == time.AddMinutes(5), "seek");
        await rig.Run("rate 2");
        await Rig.Until(() => rig.Host.Video.LastArchive.Url.EndsWith("&speed=2"), "rate");
        // The ru-RU culture writes decimals with a comma; it is active only while "rate 0.5" is
        // issued and is put back right after, yet the URL must still carry "0.5" with a dot.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
        await rig.Run("rate 0.5");
        System.Globalization.CultureInfo.CurrentCulture = culture;
        await Rig.Until(() => rig.Host.Video.LastArchive.Url.EndsWith("&speed=0.5"), "fractional rate on a comma-decimal workstation");

        // The "3,5" list form opens one archive per device; the wait counts only the entry for
        // device 5, which must show once with the no-record message.
        await rig.Run($"archive 3,5 {Clock(DateTime.Now.AddHours(-2))}");
        await Rig.Until(() => rig.Shown("archive [2_5] Периметр") == 1, "list form");
        Assert.Equal("Нет записи", rig.Host.Video.LastArchive.Message);

        rig.Host.Proxy.RemoveDriverInstance(1);
        await rig.Run($"archive 3 {Clock(time)}");
        await Rig.Until(() => rig.Host.Video.LastArchive.Message == "Драйвер недоступен", "driver unavailable");
        rig.Host.Proxy.AddDriverInstance(1, rig.Host.Driver, rig.Host.DriverContainer.Resolve<IDriverInstanceWrapper>());
    }

    [Fact]
    public async Task Job14_ArchiveOnlyPartShowsArchiveWithoutDeviceControl()
    {
        // An archive-only start must give a part that does not implement IControlDeviceHandler;
        // exactMatch false also rejects derived types.
        await using var rig = await Rig.StartAsync(archiveOnly: true);
        Assert.IsNotType<IControlDeviceHandler>(rig.Host.Part, exactMatch: false);
        await rig.Run("control 3 0x17");
        await rig.Run($"archive 3 {Clock(DateTime.Now.AddMinutes(-20))}");
        await Rig.Until(() => rig.Host.Video.LastArchive != null, "archive");
        Assert.Contains("channelid=11111111-2222-4333-8444-555555555501", rig.Host.Video.LastArchive.Url);
        Assert.Equal(0, rig.Shown("video  live"));
    }

    [Fact]
    public async Task ArchiveBranches_TimeShiftFutureNoRecordAndNoSegments()
    {
        await using var rig = await Rig.StartAsync();
        await rig.Run("seconds 0");

        // a time after the recorder's clock: no request, no URL
        await rig.Run($"archive 3 {Clock(DateTime.Now.AddHours(1))}");
        await Rig.Until(() => rig.Host.Video.LastArchive != null, "future");
        Assert.Equal(("&speed=1", "Нет записи"), (rig.Host.Video.LastArchive.Url, rig.Host.Video.LastArchive.Message));
        Assert.False(rig.Served("archivefragments"));

        // a channel without records: the URL is built and the message says so
        await rig.Run($"archive 4 {Clock(DateTime.Now.AddMinutes(-5))}");
        // Device 4 is the camera imported as inactive; its archive is still built with its own
        // channel id, along with the no-record message.
        await Rig.Until(() => rig.Shown("archive [2_4]") == 1, "no segments");
        Assert.Equal("Нет записи", rig.Host.Video.LastArchive.Message);
        Assert.Contains("channelid=11111111-2222-4333-8444-555555555502", rig.Host.Video.LastArchive.Url);

        // the recorder's time zone shifts the event time
        rig.Host.Info.GetDevice(Rig.Recorder).TimeZoneCode = 2;
        // Reloads the devices so the part reads the changed TimeZoneCode before the next archive
        // request.
        await ((BrirarelBastionPartBase)rig.Host.Part).LoadDevicesAsync(new DelegateProgressObserver(_ => { }), CancellationToken.None);
        var time = Seconds(DateTime.Now.AddMinutes(-30));
        await rig.Run($"archive 5 {Clock(time)}");
        await Rig.Until(() => rig.Shown("archive [2_5]") == 1, "shifted");
        // The expected time is the event time plus the gap between now in zone code 2 and local
        // now; for example, with a one-hour gap, an event 30 minutes back opens 30 minutes ahead
        // of now.
        Near(time.Add(TimeZoneCodes.NowInTimeZone(2) - DateTime.Now), rig.Host.Video.LastArchive.Time);
    }
}
