/*
 * Provides archive playback for this driver's cameras. LoadAsync subscribes to structure changes
 * and fetches each driver instance's device list, filling camera and registrator maps keyed by
 * sdn. ShowArchive resolves a camera and its parent registrator, shifts the requested time into
 * the registrator's time zone and back by the configured pre-event seconds. InnerShowArchive then
 * queries recorded intervals, builds an RTSP archive URL and opens it on the video control with a
 * handler that re-enters InnerShowArchive for seeks and rate changes. Split-screen settings are
 * reloaded on change, and Dispose removes the subscriptions and cancels pending requests.
 */
using Brirarel.Client;
using Brirarel.Devices;
using Brirarel.NetRequests;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Drivers.Video;
using ESprom.Taurus.Logging;
using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using ESprom.Taurus.Settings;


namespace Brirarel.BastionPart
{
    /// <summary>
    /// Bastion часть драйвера
    /// </summary>
    public class BrirarelBastionPartBase :
        IApplicationExtension,
        IAsyncLoadable,
        IVideoArchive,
        IDisposable
    {
        #region Поля

        /// <summary>
        /// Only used to take the command lock around device reloads.
        /// </summary>
        private readonly IProxy _proxy;
        /// <summary>
        /// Cancels archive interval queries and structure-change reloads once Dispose runs.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        private int _nextStreamId;

        /// <summary>
        /// Replaced as a whole by OnLocalSettingsChanged; ShowArchive reads SecondsBeforeEvent from
        /// it.
        /// </summary>
        private SplitScreenSettings _settings;

        /// <summary>
        /// Часть прокси драйвера
        /// </summary>
        protected readonly IDriverInfoProxyPart _driverInfoProxyPart;

        /// <summary>
        /// Прокси управления устройством видеонаблюдения
        /// </summary>
        protected readonly IVideoControl _videoControl;

        /// <summary>
        /// Интерфейс для отправки Net-запросов к продукту через прокси
        /// </summary>
        protected readonly IBrirarelNetRequestsProxy _netRequestsProxy;

        /// <summary>
        /// Название для логирования
        /// </summary>
        protected const string DebugName = "Brirarel.Client";

        /// <summary>
        /// Both maps are keyed by device Sdn and are swapped as whole objects by LoadDevicesAsync,
        /// never edited in place, so a reader sees either the old set or the new one.
        /// </summary>
        protected Dictionary<int, CameraInfo> _allCameraMap = 
            new Dictionary<int, CameraInfo>();
        protected Dictionary<int, RegistratorInfo> _allRegistratorMap =
            new Dictionary<int, RegistratorInfo>();
        #endregion

        /// <summary>
        /// Interlocked.Increment gives each archive request a distinct id even under concurrent
        /// calls; the first id is 1.
        /// </summary>
        private int NextStreamId => Interlocked.Increment(ref _nextStreamId);

        public BrirarelBastionPartBase(
            IProxy proxy,
            Func<int, IVideoControl> videoControlSource,
            IBrirarelNetRequestsProxy netRequests)
        {
            _proxy = proxy;
            _driverInfoProxyPart = proxy.GetPart<IDriverInfoProxyPart>();
            _netRequestsProxy = netRequests;
            // The video control is obtained for this driver's id and is disposed by Dispose.
            _videoControl = videoControlSource(DriverConst.DriverId);
            _cts = new CancellationTokenSource();

            // Players may pause, seek and play between 0.25x and 4x; rate changes reach
            // ArchiveCommandHandler.SetPlayingRate.
            _videoControl.SetArchiveSettings(new ArchiveSettings
            {
                CanPause = true,
                CanGoToTime = true,
                MinPlayingRate = 0.25,
                MaxPlayingRate = 4,
            });

            // The handler registered next reloads these settings on change, and Dispose
            // unregisters it.
            _settings = SettingFactory.Load<SplitScreenSettings>(false);
            SettingFactory.RegisterUpdateHandler<SplitScreenSettings>(OnLocalSettingsChanged);
        }

        protected string GetLiveVideoUrl(RegistratorInfo registrator, Guid channelId)
        {
                return $"rtsp://{registrator.HostName}:{registrator.RtspPort}/rtsp" +
                       $"?channelid={channelId}" +
                       $"&login={registrator.Login}" +
                       $"&password={BrirarelCommon.GetEncodedPassword(registrator.Password)}";
        }

        /// <summary>
        /// The time is converted to UTC and written as
        /// day.month.year+hours:minutes:seconds.milliseconds in invariant culture; the speed
        /// parameter is appended by InnerShowArchive.
        /// </summary>
        protected string GetArchiveUrl(RegistratorInfo registrator, Guid channelId, DateTime time, double scale)
        {
            return $"rtsp://{registrator.HostName}:{registrator.RtspPort}/rtsp" +
                   $"?channelid={channelId}" +
                   $"&login={registrator.Login}" +
                   $"&password={BrirarelCommon.GetEncodedPassword(registrator.Password)}" +
                   $"&mode=archive" +
                   $"&starttime={time.ToUniversalTime().ToString("dd.MM.yyyy+HH:mm:ss.fff",CultureInfo.InvariantCulture)}" +
                   $"&sound=off";
        }

        public void ShowArchive(int sdn, DateTime time)
        {
            if (!_allCameraMap.TryGetValue(sdn, out var camera))
            {
                Logger.LogWarning(DebugName, "ShowArchive Warning: Camera = null!");
                return;
            }

            if (camera.ParentSdn == null || !_allRegistratorMap.TryGetValue((int)camera.ParentSdn, out var registrator))
            {
                Logger.LogWarning(DebugName,"ShowArchive Warning: Registrator = null!");
                return;
            }
            // Shifts local time to registrator time by the current offset: a registrator two hours
            // ahead turns an event at 10:00 local into 12:00.
            time = time.Add(TimeZoneCodes.NowInTimeZone(registrator.TimeZoneCode) - DateTime.Now);

            // With SecondsBeforeEvent = 30, that 12:00 becomes 11:59:30, so playback begins just
            // before the event.
            time = time.AddSeconds(-_settings.SecondsBeforeEvent);
            InnerShowArchive(registrator, camera, time, 1);
        }

        /// <summary>
        /// Callers get control back before the archive opens, because the interval query is awaited
        /// inside. Each outcome still opens a window: empty URL with a message, or a playable URL.
        /// </summary>
        protected async void InnerShowArchive(RegistratorInfo registrator, CameraInfo camera, DateTime time, double scale, bool calendar = true)
        {
            string url = "";
            string message = "";

            DateTime registratorTime = TimeZoneCodes.NowInTimeZone(registrator.TimeZoneCode);
            // A start later than the registrator's clock cannot have a recording, so the interval
            // query is skipped and the URL stays empty.
            if (DateTime.Compare(time, registratorTime) > 0)
                message = "Нет записи";
            else
                try
                {

                // Intervals are requested by registrator Din and Sdn and by camera Address,
                // starting from the requested time, and can be cancelled through _cts.
                List<Tuple<DateTime, DateTime>> videoSegments =
                    await _netRequestsProxy.GetArchiveIntervals(registrator.Din, registrator.Sdn, camera.Address, time, _cts.Token);
                    // With no segments, a URL is still built at the requested time, but the player
                    // also shows the no-record message.
                    if (!videoSegments.Any()) 
                    {
                        url = GetArchiveUrl(registrator, Guid.Parse(camera.GUIDC), time, scale);
                        message = "Нет записи";
                    }
                    else
                    {
                        var firstSegment = videoSegments.First();
                        // A start before the first segment begins gets only the message and no
                        // URL.
                        if (DateTime.Compare(time, firstSegment.Item1) < 0) message = "Нет записи";
                        else if (!calendar)
                            url = GetArchiveUrl(registrator, Guid.Parse(camera.GUIDC), videoSegments.Last().Item2, scale);
                        else 
                            url = GetArchiveUrl(registrator, Guid.Parse(camera.GUIDC), time.ToUniversalTime(), scale);
                    
                        // The time handed to the player follows the chosen start, so the timeline
                        // matches the stream.
                        time = calendar ? time : videoSegments.Last().Item2;
                    }
                }
                catch
                {
                    message = "Драйвер недоступен";
                }
            // The rate is written in invariant culture, so 0.5 becomes &speed=0.5 and not 0,5.
            var archiveObject = new ArchiveParameters((url + $"&speed={scale.ToString(CultureInfo.InvariantCulture)}"), NextStreamId, time)
            {
                Muted = true,
                Message = message
            };
         
            // The archive key omits the _live suffix, so archive and live windows for one camera
            // are separate. The handler's closure keeps this registrator and camera, and seeks
            // re-enter with calendar true.
            _videoControl.ShowArchive(
                $"{registrator.Sdn}_{camera.Sdn}",
                camera.Name,
                archiveObject,
                new ArchiveCommandHandler(
                    (d, s) => InnerShowArchive(registrator, camera, d, s)
                ));
        }

        /// <summary>
        /// Each sdn is handled on its own; unknown cameras are only logged and do not stop the
        /// rest.
        /// </summary>
        public void ShowArchive(IReadOnlyCollection<int> cameraSdnList, DateTime time)
        {
            foreach (var cameraSdn in cameraSdnList)
            {
                ShowArchive(cameraSdn, time);
            }
        }

        /// <summary>
        /// Stops settings and structure notifications first, then disposes the video control, and
        /// finally cancels and disposes the token source.
        /// </summary>
        public virtual void Dispose()
        {
            SettingFactory.UnregisterUpdateHandler<SplitScreenSettings>(OnLocalSettingsChanged);
            _driverInfoProxyPart.StructureChanged -= OnStructureChanged;
            _videoControl.Dispose();
            _cts.Cancel();
            _cts.Dispose();
        }

        public async Task LoadAsync(IProgressObserver progress, CancellationToken token)
        {
            // Subscribing before the first load lets a structure change during loading trigger
            // another reload.
            _driverInfoProxyPart.StructureChanged += OnStructureChanged;
            await LoadDevicesAsync(progress, token);
        }

        private async void OnStructureChanged(
            object sender,
            StructureChangedEventArgs args)
        {
            // Ignores changes that touch neither the instance list nor this driver type.
            if (!args.DriverInstanceListChanged && !args.HasDriverTypeStructureChanges(DriverConst.DriverId))
            {
                return;
            }

            // Reload errors are logged here, since this async void handler has no caller to
            // receive them; cancellation after Dispose is silent.
            try
            {
                await LoadDevicesAsync(
                    new DelegateProgressObserver(
                        x =>
                        {
                            Logger.LogDebug(DebugName, "Обновление конфигурации: " + x);
                        }),
                    _cts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger.LogWarning(DebugName,
                        TaurusExceptionHelper.PrepareLogMessage(ex, "Ошибка при обновлении конфигурации"));
            }
        }

        public async Task LoadDevicesAsync(IProgressObserver progress, CancellationToken token)
        {
            // The command lock keeps commands from running against half-loaded maps. The maps are
            // replaced only once the load has finished, so lookups during the load, or after a
            // failed one, find the previous devices.
            using (_proxy.LockProcessRockCommand())
            {
                (Dictionary<int, CameraInfo> cameraMap, Dictionary<int, RegistratorInfo> registratorMap) =
                    await LoadDevices();

                _allCameraMap = cameraMap;
                _allRegistratorMap = registratorMap;
            }

            // Builds fresh maps; returning them instead of filling the fields is what lets the
            // caller swap them in one step.
            async Task<(Dictionary<int, CameraInfo> cameraMap, Dictionary<int, RegistratorInfo> registratorMap)> LoadDevices()
            {
                var cameraMap = new Dictionary<int, CameraInfo>();
                var registratorMap = new Dictionary<int, RegistratorInfo>();

                progress.Notify("Загрузка списка экземпляров драйвера", 0);

                CacheableList<DriverInstance> driverInstances = await _driverInfoProxyPart
                    .GetDriverInstanceListAsync(new DriverInstanceListFilter.ByDriverType(DriverConst.DriverId), token)
                    .ConfigureAwait(false);

                // 10% of progress goes to the instance list and the remaining 90% is split evenly,
                // e.g. three instances get 0.3 each.
                progress.Notify(0.1);

                // With no instances, empty maps are returned, which clears any devices loaded
                // before.
                if (driverInstances.Count == 0)
                {
                    return (cameraMap, registratorMap);
                }

                double instanceRatio = 0.9 / driverInstances.Count;
                // All device-list requests start together before any is awaited; the loop below
                // then awaits them in order.
                var deviceTasks = driverInstances
                    .Select(x => (name: x.Name,
                                  deviceTask: _driverInfoProxyPart.GetDriverDeviceListAsync(x.Din, null, token)))
                    .ToList();

                foreach (var deviceTask in deviceTasks)
                {
                    (string name, var deviceTaskOut) = deviceTask;
                    var nestedProgress = new NestedProgressObserver(progress, instanceRatio);
                    nestedProgress.Notify("Загрузка устройств (" + name + ")");

                    var devices = await deviceTaskOut.ConfigureAwait(false);

                    // Half of each instance's share is reported once its device list arrives.
                    nestedProgress.Notify(0.5);

                    foreach (var device in devices)
                    {
                        // Only cameras and registrators are kept; a sdn seen again in a later
                        // instance overwrites the earlier entry.
                        switch (device.DevType)
                        {
                            case (int)DeviceType.Camera:
                                cameraMap[device.Sdn] = new CameraInfo(device);
                                break;
                            case (int)DeviceType.Registrator:
                                registratorMap[device.Sdn] = new RegistratorInfo(device);
                                break;
                        }
                    }

                    nestedProgress.FinalNotify();
                }

                return (cameraMap, registratorMap);
            }
        }

        private void OnLocalSettingsChanged()
        {
            _settings = SettingFactory.Load<SplitScreenSettings>(false);
        }
        
        /// <summary>
        /// GoToTime reopens the archive at the chosen time with _scale, and SetPlayingRate reopens
        /// it at the current position with the new rate. The other commands do nothing.
        /// </summary>
        private class ArchiveCommandHandler : IArchiveCommandHandler
        {
            private readonly Action<DateTime, double> _setTimeAction;
            private double _scale = 1.0;

            public ArchiveCommandHandler(Action<DateTime, double> setTimeAction)
            {
                _setTimeAction = setTimeAction;
            }

            #region IArchiveCommandHandler Members

            public void GoToTime(DateTime dateTime)
            {
                _setTimeAction(dateTime, _scale);
            }

            public void GoToNextFrame(DateTime currentTime)
            {
            }

            public void GoToPreviousFragment(DateTime currentTime)
            {
            }

            public void GoToNextFragment(DateTime currentTime)
            {
            }

            public void Pause()
            {

            }

            public void SetPlayingRate(double rate, DateTime currentDate)
            {
                _setTimeAction(currentDate, rate);
            }

            public void PlayForward(DateTime currentTime)
            {
            }

            public void PlayBackward(DateTime currentTime)
            {
            }

            #endregion
        }
    }
}
