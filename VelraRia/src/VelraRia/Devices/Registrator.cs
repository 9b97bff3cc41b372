/*
 * Keeps one video server connected over REST and turns its channel events into camera states.
 * Initialize builds the active-camera map and starts a background loop that polls the server time
 * about every 5 s. Once the server answers, the loop loads the channel list, maps it onto cameras,
 * sets State to Connected and subscribes to the event stream. A failed poll or any error closes
 * the stream, reports the loss once and marks active cameras as video loss, and the loop keeps
 * retrying. The REST command methods use the loop's token, so they work only while _connectCts is
 * set, between Initialize and DoDone.
 */
using Brirarel.Client;
using Brirarel.Common;
using Brirarel.Devices;
using VelraRia.SDK;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using ESprom.Taurus.Roles.NetCenter;
using VelraRia.Devices;
using Brirarel;
using ESprom.Taurus.Logging;
using Nito.AsyncEx;

namespace VelraRia.Devices
{
    public class Registrator : RegistratorInfo
    {
        /// <summary>
        /// All cameras configured for this device; only the active ones go into _usedCams, and
        /// SetCamsStateToVideoloss walks this list filtering on IsActive.
        /// </summary>
        public List<Camera> CameraList { get; } = new List<Camera>();
        /// <summary>
        /// Server channel descriptions keyed by channel id, rebuilt on each successful connect.
        /// Every access locks the dictionary itself, so GetAvailableCam sees either the whole old
        /// set or the whole new one, never a half-built one.
        /// </summary>
        private readonly Dictionary<Guid, CamInfo_brirarel> _availableCamsInfo = new Dictionary<Guid, CamInfo_brirarel>();
        /// <summary>
        /// Active cameras keyed by their parsed GUIDC; filled only in Initialize and read without a
        /// lock by InitCamerasState and the event handler, which drops events for channels not
        /// found here.
        /// </summary>
        private readonly Dictionary<Guid, Camera> _usedCams = new Dictionary<Guid, Camera>();

        /// <summary>
        /// Set by Initialize before it starts the loop, which calls it without a null check.
        /// </summary>
        IBrirarelEvents? _IEvents;

        /// <summary>
        /// Проверка Connect
        /// </summary>
        private CancellationTokenSource? _connectCts;
        private Task? _checkConnection;

        /// <summary>
        /// Получение событий
        /// </summary>
        private CancellationTokenSource? _eventsCts;
        /// <summary>
        /// Drives the loop: any value other than Connected makes the next pass try to connect. It
        /// starts as IsNotActive, so even the first failed connect reports ConnectionLose.
        /// </summary>
        public RegistratorState State { get; set; } = RegistratorState.IsNotActive;

        private VelraRia.SDK.RestApiProxy _restApi;

        Dictionary<int, int> _ptzSessions = new Dictionary<int, int>();

        AsyncLock _locker = new AsyncLock();
        EventProcessor _eventProcessor = new EventProcessor();

        public Registrator(Device device) : base(device)
        {
            MaxServerDeltaTime = 3;
            AutoSyncServerTime = true;
        }

        /// <summary>
        /// Максимально допустимое время рассинхронизации между ПК сервером и текущим временем
        /// </summary>
        public int MaxServerDeltaTime
        {
            get;
        }

        public bool AutoSyncServerTime
        {
            get;
        }

        #region Управление устройством
        /// <summary>
        /// Must be called before anything else. Each call creates a new REST proxy, rebuilds
        /// _usedCams from the active cameras and starts the loop if none is running. A camera whose
        /// GUIDC does not parse, or repeats an earlier one, throws inside the per-camera try, is
        /// logged and left out while the rest continue.
        /// </summary>
        public void Initialize(IBrirarelEvents events)
        {
            try
            {
                _IEvents = events;

                _restApi = new RestApiProxy(Login, Password);
                _usedCams.Clear();
                foreach (var cam in CameraList)
                {
                    try
                    {
                        if (cam.IsActive)
                        {
                            _usedCams.Add(Guid.Parse(cam.GUIDC), cam);
                            // CameraInitializeEvents contains no await, so it finishes
                            // synchronously and each camera has its sink and owner before the loop
                            // can raise events.
                            _ = cam.CameraInitializeEvents(_IEvents, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.ErrorEvent("Reg inizialize: " + ex.Message + ", source: " + ex.Source);
                    }
                }

                StartCommunication();

            }
            catch (Exception ex)
            {
                Utils.ErrorEvent($"Reg inizialize: {ex.Message}, source: {ex.Source}, Inner: {ex.InnerException}");
            }
        }

        /// <summary>
        /// Unsubscribes before stopping the loop, so no server event reaches cameras while the
        /// registrator is being torn down; the event stream is closed whether or not the device is
        /// active, and only an active one reports the disconnect.
        /// </summary>
        public void DoDone()
        {
            _eventProcessor.OnEventMsg -= OnEventMsg;
            StopCommunication();
            Disconnect(IsActive);
            _restApi.Dispose();

        }

        private void StartCommunication()
        {
            if (_connectCts != null)
            {
                return;
            }

            _connectCts = new CancellationTokenSource();

            // Because the routine is async void, this task completes at the routine's first await,
            // not when the loop ends; if the token is already cancelled, Task.Run never starts the
            // routine.
            _checkConnection = Task.Run(() => ConnectionThreadRoutine(_connectCts),
                 _connectCts.Token);
        }

        private void StopCommunication()
        {
            if (_connectCts == null)
            {
                return;
            }

            // Cancel wakes the loop's pending delays or requests with OperationCanceledException,
            // ending it; clearing the field lets a later StartCommunication start a new loop.
            _connectCts.Cancel();
            _connectCts.Dispose();
            _connectCts = null;
            
        }

        /// <summary>
        /// Each pass either connects, checks a live connection or reports the loss, then waits 5 s.
        /// An error skips that end-of-pass wait, so connectionErr adds 5 s at the start of the next
        /// pass instead: a failure at t=0 leads to the next attempt at about t=5 s.
        /// </summary>
        private async void ConnectionThreadRoutine(CancellationTokenSource cts)
        {
            bool connectionErr = false;
            var token = cts.Token;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (connectionErr)
                    {
                        await Task.Delay(5000, token);
                        connectionErr = false;
                    }

                    if (State != RegistratorState.Connected)
                    { // попытка установить соединение
                        if (await Connect(token))
                        { // Если установили соединение - переводим в нормальное состояние
                            // Channels are loaded and mapped onto cameras before the stream is
                            // opened, so SetState calls from the first event already update each
                            // mapped camera's CameraInfo.
                            await InitAllCams(token);
                            // DoDone during the connect: no event stream is opened after the stop.
                            token.ThrowIfCancellationRequested();
                            State = RegistratorState.Connected;
                            _eventProcessor.InitEvents(this.HostName, this.RestPort.ToString(), Login, Password);
                            // Each reconnect subscribes again, so every path that leaves Connected
                            // unsubscribes first; without that, one event would be handled once
                            // per past connect.
                            _eventProcessor.OnEventMsg += OnEventMsg;
                            _IEvents.OnEvent(Sdn, (int)RegistratorEvents.Connected, TimeZoneCodes.NowInTimeZone(TimeZoneCode));
                        }
                        else if (State != RegistratorState.Disconnected)
                        { // Если нет соединения - переводим в состояние ошибки
                            State = RegistratorState.Disconnected;
                            _IEvents.OnEvent(Sdn, (int)RegistratorEvents.ConnectionLose, TimeZoneCodes.NowInTimeZone(TimeZoneCode));
                            Disconnect(false);
                            SetCamsStateToVideoloss();
                            _eventProcessor.OnEventMsg -= OnEventMsg;
                            _eventProcessor.DoneEvents(true);
                        }
                    }
                    else if (State == RegistratorState.Connected)
                    { // Если состояние рабочее - проверяем связь
                        await CheckConnection(token);
                    }

                    await Task.Delay(5000, token);
                }
                catch (OperationCanceledException)
                {
                    break; // Завершаем поток
                }
                catch (Exception ex)
                {
                    // Any other failure, including one while loading channels, is handled as a
                    // lost connection: reported once, stream closed, and the next attempt delayed
                    // through connectionErr.
                    Logger.LogWarning("Brirarel, registrator", $"Reg connectionError: {ex.Message}, source: {ex.Source}, Inner: {ex.InnerException}");
                    if (State != RegistratorState.Disconnected)
                    { // Если возникла ошибка - переводим в состояние ошибки
                        State = RegistratorState.Disconnected;
                        _IEvents.OnEvent(Sdn, (int)RegistratorEvents.ConnectionLose, TimeZoneCodes.NowInTimeZone(TimeZoneCode));
                        SetCamsStateToVideoloss();
                    }
                    Disconnect(false);
                    connectionErr = true;
                    _eventProcessor.OnEventMsg -= OnEventMsg;
                    _eventProcessor.DoneEvents(true);
                }
            }
        }

        async Task<bool> Connect(CancellationToken token)
        {
            // Only an exception retries; a reply with a null time returns false at once. With
            // count starting at 3 the do-while runs the body at most four times, each failed try
            // followed by a 500 ms wait that a stop cancels.
            int count = 3;
            do
            {
                try
                {
                    var serverTime = await _restApi.GetDateTime(HostName, RestPort, token);
                    return serverTime != null;
                }
                catch (OperationCanceledException)
                {
                    // A stop ends the attempts and reaches the loop, which exits without reporting
                    // a lost connection; a request timeout ends them with false.
                    token.ThrowIfCancellationRequested();
                    break; // Завершаем поток
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Brirarel, Connect", ex.Message);
                }

                await Task.Delay(500, token);
            }
            while (count-- > 0);
            return false;
        }

        /// <summary>
        /// With fireEvent false, as the loop uses it, this only closes the stream. With true
        /// (DoDone on an active device) it also sets IsNotActive, reports NotConnected and marks
        /// cameras as video loss, but only once: a second call finds IsNotActive and reports
        /// nothing until State changes again.
        /// </summary>
        public void Disconnect(bool fireEvent)
        {
            StopEvents();
            if (fireEvent && State != RegistratorState.IsNotActive)
            {
                State = RegistratorState.IsNotActive;
                _IEvents.OnEvent(Sdn, (int)RegistratorEvents.NotConnected, TimeZoneCodes.NowInTimeZone(TimeZoneCode), (int)State);
                SetCamsStateToVideoloss();
            }
        }

        // Проверка Connect
        private async Task CheckConnection(CancellationToken token)
        {
            // Up to four polls 3 s apart, counted as in Connect, but here a null time is retried.
            // A live answer returns at once. If every poll fails, or a request throws
            // OperationCanceledException, the stream is closed and State set to ConnectionLose
            // with no event raised here; a stop during the 3 s wait throws to the loop instead.
            int count = 3;
            do
            {
                try
                {
                    var serverTime = await _restApi.GetDateTime(HostName, RestPort, token);
                    if (serverTime != null || token.IsCancellationRequested)
                        return;
                }
                catch (OperationCanceledException)
                {
                    break; // Завершаем поток
                }
                catch (Exception ex)
                {
                    Logger.LogWarning("Brirarel, CheckConnection", ex.Message);
                }

                await Task.Delay(3000, token);
            }
            while (count-- > 0);
            Disconnect(false);
            _eventProcessor.OnEventMsg -= OnEventMsg;
            // ConnectionLose is neither Connected nor Disconnected, so the next iteration tries to
            // connect and, on failure, raises Disconnected once.
            State = RegistratorState.ConnectionLose;
        }
        #endregion

        #region Инициализация объектов реестратора
        private async Task InitAllCams(CancellationToken token)
        {
            await LoadServerInfo(token);
            InitCamerasState();
        }

        private async Task LoadServerInfo(CancellationToken token)
        {
            // Neither request gets the token, so a stop waits for them; the loop checks
            // cancellation right after InitAllCams.
            var config = await RestApiProxy.GetXmlConfig(HostName, RestPort,Login, Password);
            var channelsstate = RestApiProxy.GetXmlChannelsConfig(HostName, RestPort,Login, Password);

            // If either answer is null, the cached channel list is kept unchanged and
            // InitCamerasState maps cameras onto the old entries.
            if (config != null && channelsstate != null)
            {
                lock (_availableCamsInfo)
                {
                    _availableCamsInfo.Clear();

                    // Only the first server in the config is used; channels attached to other
                    // servers are ignored.
                    var currRegistrator = config.Servers.FirstOrDefault();
                    if (currRegistrator!= null)
                    {
                        var cams = config.Channels.Where(x => x.AttachedToServer == currRegistrator.Id);
                        // Input numbers start at 1 in config order. A channel without a state
                        // entry leaves via continue before camInput++, so it takes no number,
                        // while one that throws still uses one: for A (no state), B (throws), C, C
                        // gets input 2.
                        int camInput = 1;
                        foreach (var cam in cams)
                        {
                            try
                            {
                                var currCam = channelsstate.ChannelState.FirstOrDefault(x => x.Id == cam.Id);
                                if (currCam == null)
                                    continue;

                                // Only the MainVideo stream decides the state: Active gives
                                // Normal; any other value, or no such stream, gives VideoLoss.
                                var currStream = currCam.StreamsStates.FirstOrDefault(x => (x.Type == "MainVideo"));

                                _availableCamsInfo.Add(cam.Id, new CamInfo_brirarel(cam.Name, cam.Id, camInput, currRegistrator.Id)
                                {
                                    State = (currStream?.State == "Active") ? CameraState.Normal : CameraState.VideoLoss,
                                    Enabled = !cam.IsDisabled,
                                    IsPtz = cam.IsPtzOn
                                });
                            }
                            catch (Exception ex)
                            {
                                Logger.LogWarning("LoadServerInfo error", ex.Message + ex.StackTrace );
                            }
                            camInput++;
                        }
                    }            
                }
            }
            else
                Logger.LogError("LoadServerInfo", "Не могу получить конфиг сервера или конфиг каналов.");
        }

        /// <summary>
        /// Attaches the same CamInfo_brirarel instance held in _availableCamsInfo to each used
        /// camera, so later SetState calls also change the cached entry. Cameras absent from the
        /// server list keep their previous CameraInfo and state.
        /// </summary>
        private void InitCamerasState()
        {
            try
            {
                if (_usedCams == null)
                {
                    throw new Exception("Не задан список используемых камер");
                }

                foreach (var cam in _usedCams.Values)
                {
                    var availableCam = GetAvailableCam(Guid.Parse(cam.GUIDC));
                    if (availableCam != null)
                    {
                        cam.CameraInfo = availableCam;
                        if (!availableCam.Enabled)
                        {
                            cam.CameraInfo.State = CameraState.IsNotActive;
                        }
                        else
                        {
                            cam.CameraInfo.State = availableCam.State;
                        }

                        // Arming overrides every state except VideoLoss and Timeout, including
                        // IsNotActive set for a disabled channel just above.
                        if (cam.CameraInfo.State != CameraState.VideoLoss
                            && cam.CameraInfo.State != CameraState.Timeout
                            && cam.AlarmEnabled)
                        {
                            cam.CameraInfo.State = CameraState.Armed;
                        }
                        // The arrive flag is cleared only when the resulting state is Timeout; any
                        // other state leaves it as it was.
                        cam.SetState(cam.CameraInfo.State, TimeZoneCodes.NowInTimeZone(TimeZoneCode), cam.CameraInfo.State == CameraState.Timeout);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorEvent("Reg CheckRoune InitCameraState: " + ex.Message + ", source: " + ex.Source);
            }

        }

        /// <summary>
        /// Получение камеры из списка доступных
        /// </summary>
        /// <param name="channelId"></param>
        /// <returns></returns>
        public CamInfo_brirarel? GetAvailableCam(Guid channelId)
        {
            CamInfo_brirarel? result = null;

            lock (_availableCamsInfo)
            {
                _availableCamsInfo?.TryGetValue(channelId, out result);
            }
            return result;
        }
        public Camera? GetUsedCam(Guid channelId)
        {
            Camera? result = null;
            _usedCams?.TryGetValue(channelId, out result);

            return result;
        }
        #endregion

        #region Пришедшие события
        /// <summary>
        /// Routes one stream event to the camera with its channel id, converts its time and maps
        /// its event id to a camera state or a detection message; unknown ids do nothing.
        /// </summary>
        private void OnEventMsg(object sender, ClassEvent evnt)
        {
            try
            {
                var cam = GetUsedCam(evnt.ChannelId);
                if (cam == null)
                    return;

                DateTime time = evnt.Timestamp;
                // When the zone's offset is unknown, the current time in the zone replaces the
                // event time; otherwise the offset is added, e.g. 10:00 with +3 h becomes 13:00.
                if (TimeZoneCodes.GetTimeZoneUtcOffset(TimeZoneCode) == null)
                    time = TimeZoneCodes.NowInTimeZone(TimeZoneCode);
                else
                {
                    TimeSpan offset = TimeZoneCodes.GetTimeZoneUtcOffset(TimeZoneCode) ?? TimeSpan.Zero;
                    time = time.Add(offset);
                }

                // Event type GUIDs are compared as lowercase strings, so the ClassEvent constants
                // must stay lowercase.
                string id = evnt.EventId.ToString().ToLower();
                switch (id)
                {
                    // Reported only for an armed camera and only once: the arrive flag blocks
                    // repeats until a Connected event clears it.
                    case ClassEvent.CameraConnectionLost: // Потеря связи с камерой
                        if (cam.AlarmEnabled && !cam.GetEventArriveFlag())
                        {
                            cam.SetState(CameraState.Timeout, time, false);
                            cam.SetEventArriveFlag();
                        }
                        break;
                    case ClassEvent.FalseAlarm: // Детектор ложной тревоги
                        if (cam.AlarmEnabled)
                        {
                            cam.SetState(CameraState.FalseAlarm, time, false);
                        }
                        break;

                    case ClassEvent.PenetrationOn: // Вторжение в зону детекции ВКЛ
                        if (cam.AlarmEnabled)
                        {
                            cam.SetState(CameraState.PenetrationOn, time, false);
                        }
                        break;
                    case ClassEvent.Connected: // Подключение канала к серверу
                        // resetArrive true clears the flag, so a later connection loss is reported
                        // again; this state change ignores AlarmEnabled.
                        cam.SetState(CameraState.VideoRestore, time, true);
                        break;

                    // PenetrationOff and ConnectionFailed are applied whether or not the camera is
                    // armed, unlike PenetrationOn.
                    case ClassEvent.PenetrationOff: // Вторжение в зону детекции ОТК
                        cam.SetState(CameraState.PenetrationOff, time, false);
                        break;
                    case ClassEvent.ConnectionFailed: // Сбой подключения канала
                        cam.SetState(CameraState.VideoLoss, time, false);
                        break;
                    case ClassEvent.InfraredTempDistMoveOn: // Детектор тепловизионного перемещения ВКЛ
                        if (cam.AlarmEnabled)
                        {
                            cam.SetState(CameraState.InfraredTempDistMoveOn, time, false);
                        }
                        break;

                    case ClassEvent.InfraredTempDistMoveOff: // Детектор тепловизионного перемещения ОТК    
                        if (cam.AlarmEnabled)
                        {
                            cam.SetState(CameraState.InfraredTempDistMoveOff, time, false);
                        }
                        break;
                    // Analytic messages are not gated by AlarmEnabled; SendBastionAnalyticMsg
                    // sends them only when the camera's AnalyticEnabled is set.
                    case ClassEvent.NvtsDetectionOn: // Начало детектирования НВТС
                        cam.SendBastionAnalyticMsg(AnalyticEventType_brirarel.NvtsDetectionOn, time);
                        break;
                    case ClassEvent.NvtsDetectionOff: // Окончание детектирования НВТС
                        cam.SendBastionAnalyticMsg(AnalyticEventType_brirarel.NvtsDetectionOff, time);
                        break;
                    // ThermalAnomalyOn falls through and is sent as SvtsDetectionOn.
                    case ClassEvent.ThermalAnomalyOn: // Начало детектирования тепловой аномалии
                    case ClassEvent.SvtsDetectionOn: // Начало детектирования СВТС
                        cam.SendBastionAnalyticMsg(AnalyticEventType_brirarel.SvtsDetectionOn, time);
                        break;
                    case ClassEvent.PlateRecognition: // Распознавание автомобильного номера
                        // Sent only when the camera's NumberEventEnable is set, with direction
                        // UnknownDirect.
                        cam.SendBastionNumberMsg(time, evnt.Numberplate);
                        break;
                    case ClassEvent.SvtsUDetectionOn: // Начало детектирования СВТС-У
                        cam.SendBastionAnalyticMsg(AnalyticEventType_brirarel.SvtsUDetectionOn, time);
                        break;
                    case ClassEvent.SvtsUDetectionOff: // Окончание детектирования СВТС-У
                        cam.SendBastionAnalyticMsg(AnalyticEventType_brirarel.SvtsUDetectionOff, time);
                        break;
                    case ClassEvent.SvtsDetectionOff: // Окончание детектирования СВТС
                        cam.SendBastionAnalyticMsg(AnalyticEventType_brirarel.SvtsDetectionOff, time);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the channel and event id and not rethrown, so the
                // exception does not propagate to whatever raised the event.
                Logger.LogInfo("", $"{ex.Message}{ex.StackTrace}{ex.InnerException}" +
                                              $"\r\nChannel={evnt.ChannelId}\r\nEvent={evnt.EventId}");
            }
        }
        #endregion

        #region Остановка поток получения событий
        /// <summary>
        /// Closes the event stream on every call; the field is cleared before Cancel, so a second
        /// call finds null and cancels nothing.
        /// </summary>
        private void StopEvents()
        {
            _eventProcessor.DoneEvents(true);
            if (_eventsCts != null)
            {
                CancellationTokenSource? cts = _eventsCts;
                _eventsCts = null;
                cts?.Cancel();
                cts.Dispose();
            }
        }
        #endregion
        #region Перевод используемых камер в состояние потери зязи
        /// <summary>
        /// Walks CameraList rather than _usedCams, filtering on IsActive; each camera reports
        /// VideoLoss through its own sink.
        /// </summary>
        private void SetCamsStateToVideoloss()
        {
            if (CameraList != null)
            {
                foreach (var cam in CameraList)
                {
                    if (cam.IsActive)
                    {
                        cam.SetState(CameraState.VideoLoss, TimeZoneCodes.NowInTimeZone(TimeZoneCode), false);
                    }
                }
            }
        }
        #endregion

        #region REST команды PTZ

        public Task<bool> ExecutePtzCommand(Brirarel.PtzCommand cmd, Guid channelId, int speed)
        {
            // Every REST command passes the loop's token, so StopCommunication cancels requests
            // still running.
            return _restApi.SendPtzCommand(HostName, RestPort, channelId, RestApiProxy.ParsePtzCmd(cmd, speed), _connectCts.Token);
        }

        public Task<bool> ExecutePtzPreset(int preset, Guid channelId, int speed)
        {
            return _restApi.SendPtzPreset(HostName, RestPort, channelId, preset, _connectCts.Token);
        }
        #endregion

        #region REST команды
        public Task<bool> StartRecord(Guid channelId)
        {
            // The boolean selects the action: true starts recording, false (as in StopRecord)
            // stops it.
            return _restApi.SendStartStopRecord(HostName, RestPort, channelId, true, _connectCts.Token);
        }
        public Task<bool> StopRecord(Guid channelId)
        {
            return _restApi.SendStartStopRecord(HostName, RestPort, channelId, false, _connectCts.Token);
        }

        public Task<bool> StartRecordFragment(Guid channelId)
        {
            // Camera.RecordFragment calls this with the camera's parsed GUIDC.
            return _restApi.SendStartRecordFragment(HostName, RestPort, channelId, true, _connectCts.Token);
        }

        public Task<bool> RunMacros(Guid channelId, int macrosIndex)
        {
           return _restApi.SendRunMacros(HostName, RestPort, macrosIndex, channelId, _connectCts.Token);
        }

        public Task<ArchiveRecordInfo?> GetArchiveIntervals(Guid channelId, DateTime start, DateTime end)
        {
            return _restApi.GetArchiveIntervals(HostName, RestPort, channelId, start, end, _connectCts.Token);
        }

        #endregion
    }
}
