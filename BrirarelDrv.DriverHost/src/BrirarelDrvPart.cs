/*
 * Acts as a driver instance that connects the host's network-center role to the recorder protocol.
 * The constructor stores the host observers and creates the protocol object, passing this instance
 * in to receive its callbacks. ReloadConfigAsync builds a device tree from the flat configuration
 * list, gives the recorder list to the protocol and restores arming flags, while WaitAsync and
 * RestoreAsync stop and start the protocol connection around a reload. Commands such as control,
 * PTZ, time sync and archive queries look up a recorder or camera by number in the protocol's
 * recorder list and forward to it. Protocol callbacks update per-camera reconnect flags, raise
 * CameraConnectedEvent and pass events and states on to the host observers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Logging;

using Brirarel;
using Brirarel.NetRequests;

using VelraRia;
using VelraRia.Devices;
using VelraRia.SDK;

using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using System.Threading;

namespace BrirarelDrv.DriverHost
{
    /// <summary>
    /// Основная реализация экземпляра драйвера Макроскоп
    /// </summary>
    public class BrirarelDrvPart : IDriverInstance, IControlDeviceHandler, IBrirarelNetRequests, VelraRia.IBrirarelEvents
    {
        /// <summary>
        /// Идентификатор экземпляра драйвера
        /// </summary>
        private readonly int _din;

        /// <summary>
        /// Интерфейс прокси-объекта роли СК
        /// </summary>
        private readonly IProxy _proxy;

        /// <summary>
        /// Прокси-интерфейс для конфигуратора драйверов
        /// </summary>
        private readonly IDriverInfoProxyPart _driverInfoProxy;

        /// <summary>
        /// Интерфейс для извещения о новом состоянии устройства
        /// </summary>
        private readonly IDeviceEventObserver _eventObserver;

        /// <summary>
        /// Интерфейс для установки состояния устройства
        /// </summary>
        private readonly IDeviceStateObserver _stateObserver;

        /// <summary>
        /// Протокол драйвера Макроскоп
        /// </summary>
        private readonly BrirarelProtocol _drvProt;

        /// <summary>
        /// корневое устройство драйвера (реализация протокола)
        /// </summary>
        private DriverDevice _rootDevice;

        /// <summary>
        /// Событие, срабатывающее при изменении состояния подключения камеры, в параметрах передается показатель подключения камеры и тип действия
        /// </summary>
        public event EventHandler<Tuple<int, int>> CameraConnectedEvent = delegate { };

        /// <summary>
        /// Guards only the assignment of _rootDevice in ReloadConfigAsync; the other methods read
        /// _drvProt.RegistratorList without taking this lock.
        /// </summary>
        private readonly object _devicesLock = new object();
        /// <summary>
        /// Only stores its dependencies and opens no connection. DevArmedControl uses the same
        /// configurator proxy that InitWorker and the device list come from.
        /// </summary>
        public BrirarelDrvPart(int din, IProxy proxy,
           IDriverInfoProxyPart driverInfoProxy,
           IDeviceEventObserver eventObserver,
           IDeviceStateObserver stateObserver)
        {
            _din = din;
            _proxy = proxy;
            _driverInfoProxy = driverInfoProxy;
            _eventObserver = eventObserver;
            _stateObserver = stateObserver;
            DevArmedControl = new DeviceArmedControl(driverInfoProxy);
            // _drvProt is readonly and assigned here once, so the null-conditional checks on it
            // elsewhere see the object made here.
            _drvProt = new BrirarelProtocol(this);
        }

        /// <summary>
        /// Класс контролирующий состояние постановки на охрану
        /// </summary>
        public DeviceArmedControl DevArmedControl { get; }

        /// <summary>
        /// Выполняет подготовку к функционированию частной реализации драйвера
        /// </summary>
        /// <param name="progressObserver">Секция для отображения прогресса выполнения</param>
        public async Task InitAsync(IProgressObserver progressObserver, CancellationToken token)
        {
            // Reports only a fixed text to the progress section, with no step count.
            progressObserver.Notify("Brirarel InitAsync");            
            await InitWorker(token);
        }

        private async Task InitWorker(CancellationToken token)
        {
            // The result is not used in this method; the device tree is built only in
            // ReloadConfigAsync from the list it receives.
            await _driverInfoProxy.GetDriverDeviceListAsync(_din, null, token);
        }

        /// <summary>
        /// Выполняет деинициализацию драйвера перед выгрузкой драйвера
        /// </summary>
        public Task DoneAsync()
        {
            // Only stops the protocol connection; the device tree and recorder list stay as they
            // are.
            _drvProt?.StopConnection();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Выполняет обновление активной конфигурации драйвера
        /// </summary>
        public async Task ReloadConfigAsync(IReadOnlyCollection<Device> driverDeviceList, CancellationToken token)
        {
            // Groups the flat list by parent number, with parentless devices under key -1.
            // Example: a root with Sdn 1 and two recorders with ParentSdn 1 give -1 → [root] and 1
            // → [both recorders], and DeviceFactory walks these groups down from the root.
            var groupDevices = driverDeviceList.GroupBy(x => x.ParentSdn ?? -1).ToDictionary(x => x.Key, x => x.ToArray());
            lock (_devicesLock)
            {
                token.ThrowIfCancellationRequested();
                // The first parentless device becomes the root and is cast to DriverDevice; a list
                // with no parentless device makes the -1 lookup throw KeyNotFoundException.
                _rootDevice = (DriverDevice)DeviceFactory.Create(groupDevices[-1][0], groupDevices);
            }

            // On the first load the protocol list is null or empty and nothing is carried over; on
            // later loads the NeedReconnect flags of the old cameras are copied onto the new
            // camera objects.
            if (_drvProt.RegistratorList != null && _drvProt.RegistratorList.Count > 0)
            {
                var prevRegList = _drvProt.RegistratorList;
            	// The new list is installed before the copy so the lookup below searches the
            	// freshly built objects, while prevRegList still holds the old ones.
            	_drvProt.RegistratorList = _rootDevice.RegistratorList.ToList();
            	foreach (var currRegBack in prevRegList)
            	{
            		foreach (var currCamBack in currRegBack.CameraList)
            		{
            			if (currCamBack.NeedReconnect)
            			{
            				// Cameras are matched by recorder Sdn, then camera Sdn; a camera
            				// missing from the new configuration yields null and its flag is
            				// dropped. Keeping the flag lets the next Connected event report
            				// Restarting for that camera.
            				var newCamera = _drvProt.RegistratorList.FirstOrDefault(x => x.Sdn == currRegBack.Sdn)?.CameraList.FirstOrDefault(x => x.Sdn == currCamBack.Sdn);
            				if (newCamera != null)
            					newCamera.NeedReconnect = true;
            			}
            		}
            	}
            }

        	// Assigned in every case so the first load, which skips the block above, also gets the
        	// list; ToList gives the protocol its own list separate from the root's.
        	_drvProt.RegistratorList = _rootDevice.RegistratorList.ToList();

            //работа с состоянием
            await DevArmedControl.LoadStatesAsync(_din, token);
            // Flags are restored only when CheckStatesMap returns true; otherwise each camera
            // keeps the AlarmEnabled value set when the tree was built.
            if (DevArmedControl.CheckStatesMap())
            {
                foreach (var registrator in _drvProt.RegistratorList)
                {
                    foreach (var camera in registrator.CameraList)
                    {
                        camera.AlarmEnabled = DevArmedControl.IsDeviceArmed(camera.Sdn);
                    }
                }
            }
        }

        /// <summary>
        /// Устанавливает драйвер в состояние полноценного функционирования после состояния ожидания для перезагрузки конфигурации драйвера
        /// </summary>
        public Task RestoreAsync(CancellationToken token)
        {
            // Starts the connection again after WaitAsync, once ReloadConfigAsync has installed
            // the new recorder list.
            _drvProt?.StartConnection();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Устанавливает драйвер в состояние ожидания для перезагрузки конфигурации драйвера
        /// </summary>
        public Task WaitAsync()
        {
            // Stops the connection while the configuration is reloaded; RestoreAsync starts it
            // again.
            _drvProt?.StopConnection();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Выполняет синхронизацию времени
        /// </summary>
        public void SetTime(DateTime time)
        {
            // The outer catch also logs errors raised outside the per-recorder calls, so SetTime
            // does not pass exceptions to its caller.
            try
            {
                if (_drvProt?.RegistratorList != null)
                {
                    foreach (var registrator in _drvProt.RegistratorList)
                    {
                        // A recorder that fails is logged and the others are still synchronised.
                        try
                        {
                            // The time argument is not passed on; each recorder gets only its
                            // host, REST port and credentials.
                            RestApiProxy.SetDateTime(registrator.HostName, registrator.RestPort, registrator.Login, registrator.Password);
                        }
                        catch (Exception ex)
                        {
                            Utils.ErrorEvent($"ошибка синхронизации времени SetTime: {ex.Message}, source: {ex.Source}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.ErrorEvent($"ошибка синхронизации времени SetTime: {ex.Message}, source: {ex.Source}");
            }
        }

        /// <summary>
        /// Выполняет команду управления устройством
        /// </summary>
        public async void ControlDevice(int sdn, int actionCode, DeviceControlSourceEnum source, string parameters)
        {
            try
            {
                // A number found in no recorder's camera list leads to no action.
                if (_drvProt?.RegistratorList != null)
                {
                    foreach (var registrator in _drvProt.RegistratorList)
                    {
                        // Every recorder is searched, and after a camera matches the loop still
                        // goes on to the following recorders.
                        var camera = registrator.CameraList.FirstOrDefault(c => c.Sdn == sdn);
                        
                        if (camera != null)
                        {

                            // Inside this switch, continue moves to the next recorder, so an
                            // unknown action code or an unparsable parameter leaves the command
                            // without effect and without a log entry.
                            switch (actionCode)
                            {
                                // The camera's GUIDC string is parsed for each request; a
                                // malformed value makes Guid.Parse throw FormatException, which
                                // the catch below logs.
                                case (int)CameraCommands.StopRecord:
                                    { await registrator.StopRecord(Guid.Parse(camera.GUIDC)); } break;
                                case (int)CameraCommands.StartRecord:
                                    { await registrator.StartRecord(Guid.Parse(camera.GUIDC)); } break;
                                case (int)CameraCommands.RecordFragment:
                                    { await camera.RecordFragment(); } break;
                                case (int)CameraCommands.Arm:
                                    {
                                        // The camera flag changes first, then the state goes
                                        // through DevArmedControl, the same object
                                        // ReloadConfigAsync reads arming from via IsDeviceArmed.
                                        camera.CameraArmed();
                                        DevArmedControl.SetArmed(_stateObserver, camera.Sdn, true);
                                    } break;
                                case (int)CameraCommands.Disarm:
                                    {
                                        camera.CameraDisArmed();
                                        DevArmedControl.SetArmed(_stateObserver, camera.Sdn, false);
                                    } break;
                                case (int)CameraCommands.ExecutePreset:
                                    {
                                        // parameters must hold the preset number as an integer,
                                        // e.g. "3"; null or other text fails the parse.
                                        if (!int.TryParse(parameters, out var preset))
                                            continue;
                                        // The request is awaited, so its errors reach the catch
                                        // below and are logged. The same applies to the other
                                        // requests.
                                        await registrator.ExecutePtzPreset(preset, Guid.Parse(camera.GUIDC), 60);
                                    } break;
                                case (int)CameraCommands.UserAction: //запуск макроса 
                                    {
                                        // The macro number is taken from parameters the same way,
                                        // e.g. "2".
                                        if (!int.TryParse(parameters, out var macrosNumber))
                                            continue;
                                        await registrator.RunMacros(Guid.Parse(camera.GUIDC), macrosNumber);
                                    }
                                    break;
                                default: continue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ControlDevice is async void, so this catch is where its errors end; nothing is
                // returned to the caller.
                Utils.ErrorEvent($"ошибка формирования команды ControlDevice: {ex.Message}, source: {ex.Source}");
            }
        }

        /// <summary>
        /// Обработчик событий из класса протокола
        /// </summary>
        public void OnEvent(int aDevSdn, int amsgId, DateTime aDateTime, int aDevState = -1, string param = null)
        {
            // The sender is looked up first as a recorder, then among all cameras; a number
            // matching neither skips the connection bookkeeping but is still reported below.
            var server = _drvProt.RegistratorList.FirstOrDefault(x => x.Sdn == aDevSdn);

            if (server != null)
            {
                // For a recorder, the message id is what decides connected or lost.
                RegistratorChangedConnection(server, amsgId);
            }
            else
            {
                var camera = (_drvProt.RegistratorList.SelectMany(d => d.CameraList)).FirstOrDefault(cam => cam.Sdn == aDevSdn);

                if (camera != null)
                {
                    // For a camera, the separate state argument is used instead of the message id.
                    CameraChangedConnection(camera, aDevState);
                }

            }

            //Извещение о событии
            var devEvt = new DeviceEvent
            {
                Sdn = aDevSdn,
                MessageCode = amsgId,
                Time = aDateTime
            };

            // The default -1 and zero leave the device state alone; a positive state is set first
            // so the event can carry a link to the new state entry.
            if (aDevState > 0)
            {
                devEvt.LinkedStateEntry = _stateObserver.SetDeviceState(aDevSdn, aDevState, aDateTime);
            }

            _eventObserver.ProcessNewDeviceEvent(devEvt);
        }

        public void OnDetectionEvent(int aDevSdn, int aMsgId, DateTime aDateTime, string param = null, byte[] image = null)
        {
            // Detection events set no state; the detected string and an optional image go straight
            // to the event observer.
            var devEvt = new DeviceEvent
            {
                Sdn = aDevSdn,
                MessageCode = aMsgId,
                Time = aDateTime,
                DetectedString = param
            };

            if (image != null)
            {
                devEvt.AttachedImage = image;
            }

            _eventObserver.ProcessNewDeviceEvent(devEvt);
        }

        public void OnState(int aDevSdn, int aState)
        {
            // Sets the state without a time, unlike OnEvent, which passes the event time.
            _stateObserver.SetDeviceState(aDevSdn, aState);
        }

        private void RegistratorChangedConnection(Registrator server, int devState)
        {
            // Connected clears NeedReconnect on every camera of the recorder, raising Restarting
            // only for those that were marked; any other message marks all its cameras and raises
            // Lost only for those not yet marked. Example: cameras A (flag false) and B (flag
            // true) on a recorder that drops get one Lost, for A; on Connected both get
            // Restarting.
            if (devState == (int)RegistratorEvents.Connected)
            {
                foreach (var camera in server.CameraList)
                {
                    if (camera.NeedReconnect)
                    {
                        CameraConnectedEvent?.Invoke(this, new Tuple<int, int>(camera.Sdn, (int)CameraStates.Restarting));
                    }
                    camera.NeedReconnect = false;
                }
            }
            else
            {
                foreach (var camera in server.CameraList)
                {
                    if (!camera.NeedReconnect)
                    {
                        CameraConnectedEvent?.Invoke(this, new Tuple<int, int>(camera.Sdn, (int)CameraStates.Lost));
                    }
                    camera.NeedReconnect = true;
                }
            }
        }

        private void CameraChangedConnection(Camera camera, int devState)
        {
            // Normal and VideoRestore count as connected, VideoLoss and Unknown as lost, and any
            // other state changes nothing. The flag makes a run of repeated states raise one
            // event, not one per state.
            if (devState == (int)CameraState.Normal || devState == (int)CameraState.VideoRestore)
            {
                if (camera.NeedReconnect)
                {
                    CameraConnectedEvent?.Invoke(this, new Tuple<int, int>(camera.Sdn, (int)CameraStates.Restarting));
                }
                camera.NeedReconnect = false;
            }
            else if (devState == (int)CameraState.VideoLoss || devState == (int)CameraState.Unknown)
            {
                if (!camera.NeedReconnect)
                {
                    CameraConnectedEvent?.Invoke(this, new Tuple<int, int>(camera.Sdn, (int)CameraStates.Lost));
                }
                camera.NeedReconnect = true;
            }
        }

        /// <summary>
        /// Метод для получения информации о параметрах регистратора
        /// </summary>
        /// <returns>
        /// код ConnectionErrors:
        /// 1 - неизвестная ошибка;
        /// 2 - ошибка REST - неверный логин или пароль;
        /// 3 - ошибка REST - неверный адрес или порт;
        /// 4 - операция выполнена успешно;
        /// 5 - загрузка </returns>
        public async Task<Tuple<string, int>> GetRegistratorInfo(SpecificParams info, CancellationToken token)
        {
            if (_drvProt == null)
            {
                // A missing protocol is reported as code 5 (ConnectionErrors.Loading).
                return new Tuple<string, int>("", (int)ConnectionErrors.Loading);
            }

            var hostName = info.ReadValue("HostName", "127.0.0.1");
            var login = info.ReadValue("Login", "root");
            var password = Brirarel.TEncryptorDecryptor.Decrypt(info.ReadValue("Password", "root"));

            // A port value that is not an integer also falls back to 80.
            if (!int.TryParse(info.ReadValue("RestPort", "80"), out var restPort))
            {
                restPort = 80;
            }

            return await _drvProt.GetRegistratorConfig(hostName, restPort, login, password);
        }

        public CameraState GetCameraState(int sdn, CancellationToken token)
        {
            // Cameras of all recorders are searched by Sdn and the first match is used.
            var camera = _drvProt?.RegistratorList.SelectMany(x => x.CameraList).FirstOrDefault(x => x.Sdn == sdn);
            var camInfo = camera?.CameraInfo;
            // A missing camera, missing camera info or an inactive camera reports Unknown instead
            // of the stored state.
            if (camInfo == null || !camera.IsActive)
            {
                return CameraState.Unknown;
            }

            return camInfo.State;
        }

        /// <summary>
        /// Возвращает список интервалов архива регистратора
        /// </summary>
        public async Task<List<Tuple<DateTime, DateTime>>> GetArchiveIntervals(int sdn, int camAddr, DateTime time, CancellationToken token)
        {
            List<Tuple<DateTime, DateTime>> archiveIntervals = new List<Tuple<DateTime, DateTime>>();

            // sdn selects the recorder, while the camera inside it is found by address, not by
            // Sdn; a failed lookup returns an empty list, never null.
            var server = _drvProt.RegistratorList.FirstOrDefault(c => c.Sdn == sdn);

            if (server == null)
            {
                return archiveIntervals;
            }
            try
            {
                var camera = server.CameraList.FirstOrDefault(x => x.Address == camAddr);

                if (camera == null)
                {
                    return archiveIntervals;
                }


                // The recorder gets the requested time together with the current time in its own
                // time zone code.
                var archiveRate = await server.GetArchiveIntervals(Guid.Parse(camera.GUIDC), time, TimeZoneCodes.NowInTimeZone(server.TimeZoneCode));

                if (archiveRate != null && archiveRate.intervals != null)
                {
                    archiveIntervals.AddRange(archiveRate.intervals.Select(rec => new Tuple<DateTime, DateTime>(rec.Start, rec.Stop)));
                }


            }
            catch (Exception ex)
            {
                // Errors, including a malformed GUID, are logged and an empty list is returned,
                // since AddRange is the last step that fills it.
                Logger.LogError("GetArchiveIntervals", ex.Message + ex.Source);
                return archiveIntervals;
            }

            return archiveIntervals;
        }

        /// <summary>
        /// Команда управления PTZ
        /// </summary>
        public async void ExecutePtzCommand(int sdn, PtzCommand command, int data)
        {
            try
            {
                // A null recorder list throws here and is logged by the catch below.
                foreach (var registrator in _drvProt.RegistratorList)
                {
                    var camera = registrator.CameraList.FirstOrDefault(c => c.Sdn == sdn);

                    if (camera != null)
                    {
                        if (command == PtzCommand.Preset)
                        {
                            // Preset moves the camera to preset number data. The last argument,
                            // 60, is the same value ControlDevice passes.
                            await registrator.ExecutePtzPreset(data, Guid.Parse(camera.GUIDC), 60);
                        }
                        else
                        {
                            // For commands other than Preset, data is passed to the recorder as
                            // the command's argument.
                            await registrator.ExecutePtzCommand(command, Guid.Parse(camera.GUIDC), data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As with ControlDevice, this async void method ends its errors here, logging them
                // only.
                Utils.ErrorEvent($"Error DriverHost ExecutePtzCommand: {ex.Message}, source: {ex.Source}");
            }
        }
    }
}
