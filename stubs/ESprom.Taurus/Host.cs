// Stand-in for the Taurus host platform: the plain host behaviour that the start and the tests need
// (in-process proxy, driver info, observers, video control, message box).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Drivers.Video;
using ESprom.Taurus.Roles.Avalonia;
using ESprom.Taurus.Roles.Avalonia.Bastion.Services;
using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using ESprom.Taurus.Roles.NetCenter.Drivers.Aurora;
using Newtonsoft.Json;

namespace ESprom.Taurus.Host
{
    /// <summary>
    /// In-process proxy: requests and commands go to the wrapper with the driver instance of their Din,
    /// the wrappers' events go to the subscribers as DriverInstanceEvent.
    /// </summary>
    public class HostProxy : IProxy
    {
        private readonly Dictionary<int, (IDriverInstance instance, IDriverInstanceWrapper wrapper)> _instances =
            new Dictionary<int, (IDriverInstance, IDriverInstanceWrapper)>();
        private readonly Dictionary<Type, object> _parts = new Dictionary<Type, object>();
        private readonly ConcurrentDictionary<int, (Type type, Delegate handler)> _subscribers =
            new ConcurrentDictionary<int, (Type, Delegate)>();
        private readonly SemaphoreSlim _commandLock = new SemaphoreSlim(1, 1);
        private int _nextSubscriptionId;

        public void AddPart<T>(T part) => _parts[typeof(T)] = part;

        public T GetPart<T>() => (T)_parts[typeof(T)];

        public void AddDriverInstance(int din, IDriverInstance instance, IDriverInstanceWrapper wrapper)
        {
            _instances[din] = (instance, wrapper);
            wrapper.AddDriverInstance(instance);
            wrapper.DriverInstanceEventOccurred += OnDriverInstanceEvent;
        }

        public void RemoveDriverInstance(int din)
        {
            var (instance, wrapper) = _instances[din];
            _instances.Remove(din);
            wrapper.DriverInstanceEventOccurred -= OnDriverInstanceEvent;
            wrapper.RemoveDriverInstance(instance);
        }

        private (IDriverInstance instance, IDriverInstanceWrapper wrapper) Find(int din) =>
            _instances.TryGetValue(din, out var found) ? found : throw new TaurusException(-1, $"Драйвер {din} не загружен");

        public async Task<DriverInstanceCallResponse> SendRequestAsync(DriverInstanceCallRequest request, CancellationToken token)
        {
            var (instance, wrapper) = Find(request.Din);
            return new DriverInstanceCallResponse
            {
                Body = await wrapper.ProcessRequestAsync(instance, request.MethodName, request.Data, token)
            };
        }

        public void SendCommand(DriverInstanceCallCommand command)
        {
            var (instance, wrapper) = Find(command.Din);
            wrapper.CallMethod(instance, command.MethodName, command.Data);
        }

        public int AddSubscribe<T>(Action<T> handler)
        {
            var id = Interlocked.Increment(ref _nextSubscriptionId);
            _subscribers[id] = (typeof(T), handler);
            return id;
        }

        public void RemoveSubscribe<T>(int subscriptionId) => _subscribers.TryRemove(subscriptionId, out _);

        public int SubscriberCount => _subscribers.Count;

        private void OnDriverInstanceEvent(object sender, DriverInstanceEventArgs args)
        {
            var @event = new DriverInstanceEvent(args);
            foreach (var (type, handler) in _subscribers.Values.Where(x => x.type == typeof(DriverInstanceEvent)))
            {
                ((Action<DriverInstanceEvent>)handler)(@event);
            }
        }

        public IDisposable LockProcessRockCommand()
        {
            _commandLock.Wait();
            return new Releaser(_commandLock);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim _lock;

            public Releaser(SemaphoreSlim @lock)
            {
                _lock = @lock;
            }

            public void Dispose() => Interlocked.Exchange(ref _lock, null)?.Release();
        }
    }

    /// <summary>
    /// The host's driver instances, devices and persistent states; devices cross the proxy as copies.
    /// </summary>
    public class HostDriverInfo : IDriverInfoProxyPart
    {
        private readonly List<DriverInstance> _instances = new List<DriverInstance>();
        private readonly List<Device> _devices = new List<Device>();
        private readonly Dictionary<int, PersistentState> _states = new Dictionary<int, PersistentState>();

        public event EventHandler<StructureChangedEventArgs> StructureChanged;

        private static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        public void AddDriverInstance(DriverInstance instance)
        {
            lock (_devices) _instances.Add(instance);
        }

        public Device AddDevice(Device device)
        {
            lock (_devices)
            {
                device.Sdn = _devices.Count == 0 ? 1 : _devices.Max(x => x.Sdn) + 1;
                _devices.Add(device);
                return device;
            }
        }

        public Device GetDevice(int sdn)
        {
            lock (_devices) return _devices.FirstOrDefault(x => x.Sdn == sdn);
        }

        public IReadOnlyCollection<Device> GetDevices(int din)
        {
            lock (_devices) return Copy(_devices.Where(x => x.Din == din).ToList());
        }

        /// <summary>
        /// Applies an imported configuration as the platform does: the Config Params go to the recorder,
        /// each Node becomes (or updates) a device under it. Returns whether the devices changed.
        /// </summary>
        public bool ApplyConfig(int recorderSdn, XElement config, int driverType)
        {
            bool changed;
            lock (_devices)
            {
                var before = JsonConvert.SerializeObject(_devices);
                var recorder = _devices.First(x => x.Sdn == recorderSdn);
                ReadParams(config, recorder.SpecificParams);
                foreach (var node in config.Elements("Node"))
                {
                    var devType = (int)node.Attribute("DevType");
                    var address = (int)node.Attribute("Address");
                    var device = _devices.FirstOrDefault(x => x.ParentSdn == recorderSdn && x.DevType == devType && x.Address == address)
                        ?? AddDevice(new Device { Din = recorder.Din, ParentSdn = recorderSdn, DevType = devType, Address = address });
                    device.Name = (string)node.Attribute("Name");
                    ReadParams(node, device.SpecificParams);
                    device.IsActive = !bool.TryParse(device.SpecificParams.ReadValue("IsActive", "true"), out var active) || active;
                }
                changed = before != JsonConvert.SerializeObject(_devices);
            }

            if (changed)
            {
                StructureChanged?.Invoke(this, new StructureChangedEventArgs(false, driverType));
            }
            return changed;
        }

        private static void ReadParams(XElement element, SpecificParams target)
        {
            foreach (var param in element.Elements("Params").Elements("Param"))
            {
                target.StringValues[(string)param.Attribute("ID")] = param.Value;
            }
        }

        public void SetPersistentState(int sdn, SpecificParams data)
        {
            lock (_devices) _states[sdn] = new PersistentState { Sdn = sdn, Data = Copy(data) };
        }

        public Task<CacheableList<DriverInstance>> GetDriverInstanceListAsync(DriverInstanceListFilter filter, CancellationToken token)
        {
            lock (_devices) return Task.FromResult(new CacheableList<DriverInstance>(Copy(_instances.Where(filter.Matches).ToList())));
        }

        public Task<IReadOnlyCollection<Device>> GetDriverDeviceListAsync(int din, int? parentSdn, CancellationToken token)
        {
            IReadOnlyCollection<Device> devices = GetDevices(din).Where(x => parentSdn == null || x.ParentSdn == parentSdn).ToList();
            return Task.FromResult(devices);
        }

        public Task<IReadOnlyCollection<PersistentState>> GetDriverPersistentStateListAsync(int din, CancellationToken token)
        {
            lock (_devices)
            {
                IReadOnlyCollection<PersistentState> states = Copy(_states.Values
                    .Where(x => _devices.Any(d => d.Sdn == x.Sdn && d.Din == din)).ToList());
                return Task.FromResult(states);
            }
        }
    }

    /// <summary>
    /// The host's state and event observers: prints each event, keeps each device's state and the event log,
    /// and reports devices to the workstation.
    /// </summary>
    public class HostObservers : IDeviceStateObserver, IDeviceEventObserver, IDriversService
    {
        private readonly HostDriverInfo _info;
        private readonly ConcurrentDictionary<int, StateEntry> _states = new ConcurrentDictionary<int, StateEntry>();

        public HostObservers(HostDriverInfo info)
        {
            _info = info;
        }

        public ConcurrentQueue<DeviceEvent> Events { get; } = new ConcurrentQueue<DeviceEvent>();

        public StateEntry SetDeviceState(int sdn, int state, DateTime? time = null)
        {
            var entry = new StateEntry { Sdn = sdn, Code = state, Time = time ?? DateTime.Now };
            _states[sdn] = entry;
            Console.WriteLine($"state  sdn={sdn} code={state}");
            return entry;
        }

        public void UpdatePersistentState(int sdn, SpecificParams data)
        {
            _info.SetPersistentState(sdn, data);
            Console.WriteLine($"persistent sdn={sdn} {JsonConvert.SerializeObject(data.BoolValues)}");
        }

        public void ProcessNewDeviceEvent(DeviceEvent deviceEvent)
        {
            Events.Enqueue(deviceEvent);
            Console.WriteLine($"event  sdn={deviceEvent.Sdn} code={deviceEvent.MessageCode} time={deviceEvent.Time:dd.MM.yyyy HH:mm:ss}" +
                (deviceEvent.LinkedStateEntry != null ? $" state={deviceEvent.LinkedStateEntry.Code}" : "") +
                (deviceEvent.DetectedString != null ? $" text={deviceEvent.DetectedString}" : ""));
        }

        public int? GetStateCode(int sdn) => _states.TryGetValue(sdn, out var entry) ? entry.Code : (int?)null;

        public IDevice GetDevice(int sdn)
        {
            var device = _info.GetDevice(sdn);
            return new HostDevice(device?.IsActive ?? false, GetStateCode(sdn) ?? 0);
        }

        private sealed class HostDevice : IDevice
        {
            public HostDevice(bool isActive, int code)
            {
                IsActive = isActive;
                State = new DeviceStates { AggregatedState = new StateEntry { Code = code } };
            }

            public bool IsActive { get; }
            public DeviceStates State { get; }
        }
    }

    /// <summary>Prints what the workstation is asked to show and keeps the last archive and PTZ handlers.</summary>
    public class ConsoleVideoControl : IVideoControl
    {
        public ConcurrentQueue<string> Shown { get; } = new ConcurrentQueue<string>();
        public IArchiveCommandHandler LastArchiveHandler { get; private set; }
        public IPtzCommandHandler LastPtzHandler { get; private set; }
        public ArchiveParameters LastArchive { get; private set; }

        private void Show(string line)
        {
            Shown.Enqueue(line);
            Console.WriteLine(line);
        }

        public void SetArchiveSettings(ArchiveSettings settings) =>
            Show($"video  archive settings: rate {settings.MinPlayingRate}..{settings.MaxPlayingRate}");

        public void ShowLiveVideo(string key, string name, LiveVideoParameters parameters) =>
            Show($"video  live [{key}] {name}: {parameters.Url}");

        public void RestartLiveVideo(string key, string name) => Show($"video  restart [{key}] {name}");

        public void StopLiveVideo(string key, string name) => Show($"video  stop [{key}] {name}");

        public void ShowArchive(string key, string name, ArchiveParameters parameters, IArchiveCommandHandler handler)
        {
            LastArchiveHandler = handler;
            LastArchive = parameters;
            Show($"video  archive [{key}] {name} at {parameters.Time:dd.MM.yyyy HH:mm:ss}: {parameters.Url}" +
                (string.IsNullOrEmpty(parameters.Message) ? "" : $" message: {parameters.Message}"));
        }

        public void ShowPtzControl(int sdn, PtzSettings settings, IPtzCommandHandler handler)
        {
            LastPtzHandler = handler;
            Show($"video  ptz panel sdn={sdn}");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Prints the message box.</summary>
    public class ConsoleNavigationService : INavigationService
    {
        public string LastMessage { get; private set; }

        public void ShowErrorMessageBox(string title, Exception exception)
        {
            LastMessage = $"{title}: {exception.Message}";
            Console.WriteLine("message box  " + LastMessage);
        }
    }
}
