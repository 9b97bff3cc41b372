/*
 * Console host that runs one driver instance and its operator part over shared objects. StartAsync
 * first builds the driver container, adds a root device and one recorder whose connection values
 * live in SpecificParams, and tries an import. It then runs Init, ReloadConfig and Restore on the
 * driver. After that it builds the operator container around the same Proxy and Observers and
 * loads the part. ExecuteAsync turns console lines into calls on the part, the driver, the console
 * video control or the device records. Edits go through ReloadAsync, and StopAsync tears
 * everything down in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Brirarel.BastionPart;
using Brirarel.NetRequests;
using BrirarelDrv.DriverHost;
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Drivers.Video;
using ESprom.Taurus.Host;
using ESprom.Taurus.Roles.Avalonia;
using ESprom.Taurus.Roles.Avalonia.Bastion.Services;
using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using ESprom.Taurus.Settings;

namespace Brirarel.Example
{
    /// <summary>
    /// Plays the host platform's part: the driver host with driver instance 1 (a root device and one recorder),
    /// the configuration import, and the operator workstation with the operator part.
    /// </summary>
    public sealed class ExampleHost
    {
        /// <summary>
        /// The single driver instance number used for every registration, device record and lookup
        /// here.
        /// </summary>
        public const int Din = 1;
        /// <summary>
        /// Printed at start by Program and after every unmatched or failed command. Wherever a time
        /// is expected, ParseTime accepts either a full date-time or a time only.
        /// </summary>
        public const string Usage = "usage: control <sdn> <code> [param] | archive <sdn>[,<sdn>...] <time> | seek <time> | rate <r> | " +
                                    "ptz <command> <speed> | state <sdn> | settime | seconds <n> | import | param <sdn> <name> <value> | quit";

        /// <summary>
        /// Its token goes to every driver and operator call; StopAsync cancels it last.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly IProgressObserver _progress = new DelegateProgressObserver(x => Console.WriteLine("progress " + x));

        public HostDriverInfo Info { get; } = new HostDriverInfo();
        public HostProxy Proxy { get; } = new HostProxy();
        public HostObservers Observers { get; }
        public ConsoleVideoControl Video { get; } = new ConsoleVideoControl();
        public ConsoleNavigationService Navigation { get; } = new ConsoleNavigationService();
        /// <summary>
        /// The containers, Driver, Part and RecorderSdn are set during StartAsync and stay null
        /// until it finishes; ExecuteAsync and StopAsync rely on them.
        /// </summary>
        public IContainer DriverContainer { get; private set; }
        public IContainer OperatorContainer { get; private set; }
        public IDriverInstance Driver { get; private set; }
        public IApplicationExtension Part { get; private set; }
        /// <summary>
        /// Sdn that Info.AddDevice assigned to the recorder; ImportAsync uses it to reach the
        /// recorder's SpecificParams.
        /// </summary>
        public int RecorderSdn { get; private set; }

        private ExampleHost()
        {
            Observers = new HostObservers(Info);
            Proxy.AddPart<IDriverInfoProxyPart>(Info);
        }

        /// <summary>
        /// The driver starts first, so Proxy already holds instance Din when the operator part's
        /// LoadAsync runs.
        /// </summary>
        public static async Task<ExampleHost> StartAsync(string host, int restPort, int rtspPort, string login, string password,
            bool archiveOnly)
        {
            var example = new ExampleHost();
            await example.StartDriverAsync(host, restPort, rtspPort, login, password);
            await example.StartOperatorAsync(archiveOnly);
            example.PrintDevices();
            return example;
        }

        private async Task StartDriverAsync(string host, int restPort, int rtspPort, string login, string password)
        {
            var builder = new ContainerBuilder();
            builder.RegisterAssemblyModules(typeof(BrirarelDrvPart).Assembly);
            builder.RegisterInstance(Proxy).As<IProxy>();
            builder.RegisterInstance(Info).As<IDriverInfoProxyPart>();
            // One Observers object takes the driver's states and events and is later exposed to
            // the operator side as IDriversService.
            builder.RegisterInstance(Observers).As<IDeviceStateObserver>().As<IDeviceEventObserver>();
            DriverContainer = builder.Build();

            Info.AddDriverInstance(new DriverInstance { Din = Din, DriverType = DriverConst.DriverId, Name = DriverConst.DriverName });
            // Root and recorder use the same driver and registrator DevType levels that
            // DeviceFactory nests, linked through ParentSdn.
            var root = Info.AddDevice(new Device { Din = Din, DevType = (int)DeviceType.Driver, Name = DriverConst.DriverShortName });
            var recorder = new Device { Din = Din, ParentSdn = root.Sdn, DevType = (int)DeviceType.Registrator, Address = 1, Name = "Видеорегистратор" };
            recorder.SpecificParams.StringValues["HostName"] = host;
            recorder.SpecificParams.StringValues["RestPort"] = restPort.ToString();
            recorder.SpecificParams.StringValues["RtspPort"] = rtspPort.ToString();
            recorder.SpecificParams.StringValues["Login"] = login;
            // The password is stored encrypted; the param Password command follows the same rule.
            recorder.SpecificParams.StringValues["Password"] = TEncryptorDecryptor.Encrypt(password);
            RecorderSdn = Info.AddDevice(recorder).Sdn;

            // The driver is keyed by DriverId and receives din as a named parameter. Proxy then
            // gets it together with the wrapper from the same container.
            Driver = DriverContainer.ResolveKeyed<IDriverInstance>(DriverConst.DriverId, new NamedParameter("din", Din));
            Proxy.AddDriverInstance(Din, Driver, DriverContainer.Resolve<IDriverInstanceWrapper>());

            // An import failure is only printed, and startup goes on with the devices added above.
            try
            {
                await ImportAsync();
            }
            catch (Exception ex)
            {
                PrintImportError(ex);
            }

            await Driver.InitAsync(_progress, _cts.Token);
            // The reload gets Din's devices as they stand after any import.
            await Driver.ReloadConfigAsync(Info.GetDevices(Din), _cts.Token);
            await Driver.RestoreAsync(_cts.Token);
        }

        private async Task StartOperatorAsync(bool archiveOnly)
        {
            var builder = new ContainerBuilder();
            // Both modules are given the same Proxy and Observers. Every requested video control,
            // whatever its int argument, is the single console Video, so its last handlers reflect
            // the last window any camera opened.
            if (archiveOnly)
                builder.RegisterModule<BrirarelRepGennModule>();
            else
                builder.RegisterModule<BrirarelBastionModule>();
            builder.RegisterInstance(Proxy).As<IProxy>();
            builder.RegisterInstance(Observers).As<IDriversService>();
            builder.RegisterInstance<Func<int, IVideoControl>>(_ => Video);
            builder.RegisterInstance(Navigation).As<INavigationService>();
            OperatorContainer = builder.Build();

            Part = OperatorContainer.Resolve<IApplicationExtension>();
            // Throws InvalidCastException if the resolved part does not implement IAsyncLoadable.
            await ((IAsyncLoadable)Part).LoadAsync(_progress, _cts.Token);
        }

        /// <summary>
        /// Reads the recorder's configuration through the import extension and applies it as the platform does.
        /// Returns whether the devices changed.
        /// </summary>
        public async Task<bool> ImportAsync()
        {
            // The import extension is keyed by the tuple (DriverId, 1). The stream stays open
            // until the method ends, after PrepareConfigurationData has read it.
            var import = DriverContainer.ResolveKeyed<IConfigExternalSourceExtension>((DriverConst.DriverId, 1));
            using var stream = await import.LoadConfigurationDataAsync(Din, Info.GetDevice(RecorderSdn).SpecificParams, _progress, _cts.Token);
            var config = import.PrepareConfigurationData(stream, _progress, _cts.Token);
            Console.WriteLine(config);
            // The return value decides whether the import command reloads the driver.
            return Info.ApplyConfig(RecorderSdn, config, DriverConst.DriverId);
        }

        private static void PrintImportError(Exception ex)
        {
            // Prints the message, then a TaurusException's Comments in parentheses, then one level
            // of inner message after "<-".
            Console.WriteLine($"import error: {ex.Message}" + (ex is TaurusException te ? $" ({te.Comments})" : "") +
                              (ex.InnerException != null ? $" <- {ex.InnerException.Message}" : ""));
        }

        public void PrintDevices()
        {
            foreach (var device in Info.GetDevices(Din))
            {
                Console.WriteLine($"device sdn={device.Sdn} type={device.DevType} address={device.Address} active={device.IsActive} " +
                                  $"name={device.Name} state={Observers.GetStateCode(device.Sdn)}");
            }
        }

        /// <summary>
        /// A time-only value gets today's date, since ParseExact fills in the current date; any
        /// other form throws FormatException.
        /// </summary>
        private static DateTime ParseTime(string text) =>
            DateTime.ParseExact(text, new[] { "dd.MM.yyyy HH:mm:ss", "HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);

        /// <summary>Runs one typed command; false after quit.</summary>
        public async Task<bool> ExecuteAsync(string line)
        {
            // Empty entries are removed, so extra spaces are harmless. An empty line yields a null
            // first word, which matches no case and prints Usage.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Everything after the first word, rejoined with single spaces; only seek uses it.
            var rest = words.Length > 1 ? string.Join(" ", words.Skip(1)) : "";
            try
            {
                // Each case guards its word count. Any other count falls through to Usage.
                switch (words.FirstOrDefault())
                {
                    case "control" when words.Length >= 3:
                        var sdn = int.Parse(words[1]);
                        // A 0x prefix selects hexadecimal, so "0x1A" gives 26. Otherwise the code
                        // is read as decimal.
                        var code = words[2].StartsWith("0x") ? Convert.ToInt32(words[2], 16) : int.Parse(words[2]);
                        var param = words.Length > 3 ? words[3] : null;
                        // The command goes first to the part, if it handles control, and then to
                        // the driver, both inside Proxy.LockProcessRockCommand.
                        using (Proxy.LockProcessRockCommand())
                        {
                            (Part as IControlDeviceHandler)?.ControlDevice(sdn, code, DeviceControlSourceEnum.User, param);
                            ((IControlDeviceHandler)Driver).ControlDevice(sdn, code, DeviceControlSourceEnum.User, param);
                        }
                        return true;
                    case "archive" when words.Length >= 3:
                        // For example, "archive 5,6 10:00:00" gives the list [5, 6] and the
                        // multi-camera overload, while a single Sdn uses the single-camera
                        // overload. The remaining words are rejoined so that a date and a time can
                        // be given as two words.
                        var sdnList = words[1].Split(',').Select(int.Parse).ToList();
                        var time = ParseTime(string.Join(" ", words.Skip(2)));
                        if (sdnList.Count == 1)
                            ((IVideoArchive)Part).ShowArchive(sdnList[0], time);
                        else
                            ((IVideoArchive)Part).ShowArchive(sdnList, time);
                        return true;
                    case "seek" when words.Length >= 2:
                        // seek, rate and ptz act on the handlers last given to the console Video.
                        Video.LastArchiveHandler.GoToTime(ParseTime(rest));
                        return true;
                    case "rate" when words.Length == 2:
                        // The rate is parsed with the invariant culture, so "0.5" uses a dot. The
                        // current position comes from the last archive's Time.
                        Video.LastArchiveHandler.SetPlayingRate(double.Parse(words[1], CultureInfo.InvariantCulture), Video.LastArchive.Time);
                        return true;
                    case "ptz" when words.Length == 3:
                        // The name is matched by Enum.Parse, as in "ptz Left 3". An unknown name
                        // throws ArgumentException, which is caught below.
                        Video.LastPtzHandler.PtzExecuteCommand((int)Enum.Parse<PtzCommand>(words[1]), int.Parse(words[2]));
                        return true;
                    case "state" when words.Length == 2:
                        // The proxy is resolved from the operator container on each call. The
                        // state is printed by name and by number.
                        var state = await OperatorContainer.Resolve<IBrirarelNetRequestsProxy>().GetCameraState(Din, int.Parse(words[1]), _cts.Token);
                        Console.WriteLine($"camera {words[1]} state: {state} ({(int)state})");
                        return true;
                    case "settime" when words.Length == 1:
                        Driver.SetTime(DateTime.Now);
                        return true;
                    case "seconds" when words.Length == 2:
                        SettingFactory.Save(new SplitScreenSettings { SecondsBeforeEvent = int.Parse(words[1]) });
                        return true;
                    case "import" when words.Length == 1:
                        if (await ImportAsync())
                        {
                            await ReloadAsync();
                        }
                        PrintDevices();
                        return true;
                    case "param" when words.Length >= 4:
                        // An unknown Sdn throws ArgumentException. The value may hold spaces.
                        // TimeZoneCode and IsActive are parsed, Password is encrypted, and any
                        // other name is stored as text, for example "param 2 RestPort 8080".
                        var device = Info.GetDevice(int.Parse(words[1])) ?? throw new ArgumentException($"no device sdn={words[1]}");
                        var value = string.Join(" ", words.Skip(3));
                        switch (words[2])
                        {
                            case "TimeZoneCode": device.TimeZoneCode = int.Parse(value); break;
                            case "IsActive": device.IsActive = bool.Parse(value); break;
                            case "Password": device.SpecificParams.StringValues["Password"] = TEncryptorDecryptor.Encrypt(value); break;
                            default: device.SpecificParams.StringValues[words[2]] = value; break;
                        }
                        // A reload follows every param edit, unlike import, which reloads only on
                        // change.
                        await ReloadAsync();
                        PrintDevices();
                        return true;
                    case "quit" when words.Length == 1:
                        await StopAsync();
                        // False ends Program's read loop.
                        return false;
                }
            }
            catch (Exception ex) when (words.FirstOrDefault() == "import")
            {
                PrintImportError(ex);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is NullReferenceException)
            {
                Console.WriteLine($"error: {ex.Message}");
            }
            Console.WriteLine(Usage);
            return true;
        }

        /// <summary>Applies changed devices as the platform does after an edit: wait, reload the configuration, restore.</summary>
        private async Task ReloadAsync()
        {
            await Driver.WaitAsync();
            await Driver.ReloadConfigAsync(Info.GetDevices(Din), _cts.Token);
            await Driver.RestoreAsync(_cts.Token);
        }

        /// <summary>
        /// Order: wait, Done, remove from Proxy, dispose the operator container before the driver
        /// container, and cancel the token last.
        /// </summary>
        public async Task StopAsync()
        {
            await Driver.WaitAsync();
            await Driver.DoneAsync();
            Proxy.RemoveDriverInstance(Din);
            OperatorContainer.Dispose();
            DriverContainer.Dispose();
            _cts.Cancel();
        }
    }
}
