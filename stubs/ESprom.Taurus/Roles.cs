// Stand-in for the Taurus host platform (namespaces ESprom.Taurus.Roles.*): only the members the driver calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using ESprom.Taurus.Roles.NetCenter.Drivers.Aurora;

namespace ESprom.Taurus.Roles.NetCenter
{
    /// <summary>The connection of a part to the host: requests, commands, subscriptions and proxy parts.</summary>
    public interface IProxy
    {
        Task<DriverInstanceCallResponse> SendRequestAsync(DriverInstanceCallRequest request, CancellationToken token);
        void SendCommand(DriverInstanceCallCommand command);
        int AddSubscribe<T>(Action<T> handler);
        void RemoveSubscribe<T>(int subscriptionId);
        T GetPart<T>();
        IDisposable LockProcessRockCommand();
    }

    public class UpdateOperation
    {
        public PersistentState State { get; private set; }

        public static UpdateOperation Update(PersistentState state) => new UpdateOperation { State = state };
    }

    public interface IClientUpdateContext
    {
        void AddOperation(UpdateOperation operation);
    }
}

namespace ESprom.Taurus.Roles.NetCenter.Drivers
{
    /// <summary>Named parameters of a device, kept as text and as flags; both cross the proxy as JSON.</summary>
    public class SpecificParams
    {
        public Dictionary<string, string> StringValues { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, bool> BoolValues { get; set; }

        public bool TryGetValue(string key, out string value) => StringValues.TryGetValue(key, out value);

        public string ReadValue(string key, string defaultValue) =>
            StringValues.TryGetValue(key, out var value) ? value : defaultValue;

        public bool ReadValue(string key, bool defaultValue) =>
            BoolValues != null && BoolValues.TryGetValue(key, out var value) ? value : defaultValue;

        public void WriteValue(string key, bool value) =>
            (BoolValues ??= new Dictionary<string, bool>())[key] = value;
    }

    public class Device
    {
        public int Sdn { get; set; }
        public int Din { get; set; }
        public int? ParentSdn { get; set; }
        public int DevType { get; set; }
        public int Address { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; } = true;
        public int TimeZoneCode { get; set; }
        public SpecificParams SpecificParams { get; set; } = new SpecificParams();
    }

    public class PersistentState
    {
        public int Sdn { get; set; }
        public SpecificParams Data { get; set; }
    }

    public class DriverInstance
    {
        public int Din { get; set; }
        public int DriverType { get; set; }
        public string Name { get; set; }
    }

    public class CacheableList<T> : List<T>
    {
        public CacheableList(IEnumerable<T> items) : base(items)
        {
        }
    }

    public abstract class DriverInstanceListFilter
    {
        public abstract bool Matches(DriverInstance instance);

        public class ByDriverType : DriverInstanceListFilter
        {
            private readonly int _driverType;

            public ByDriverType(int driverType)
            {
                _driverType = driverType;
            }

            public override bool Matches(DriverInstance instance) => instance.DriverType == _driverType;
        }
    }

    public class StructureChangedEventArgs : EventArgs
    {
        private readonly int[] _driverTypes;

        public StructureChangedEventArgs(bool driverInstanceListChanged, params int[] driverTypes)
        {
            DriverInstanceListChanged = driverInstanceListChanged;
            _driverTypes = driverTypes;
        }

        public bool DriverInstanceListChanged { get; }

        public bool HasDriverTypeStructureChanges(int driverType) => _driverTypes.Contains(driverType);
    }

    /// <summary>The host's view of driver instances, their devices and persistent states.</summary>
    public interface IDriverInfoProxyPart
    {
        event EventHandler<StructureChangedEventArgs> StructureChanged;
        Task<CacheableList<DriverInstance>> GetDriverInstanceListAsync(DriverInstanceListFilter filter, CancellationToken token);
        Task<IReadOnlyCollection<Device>> GetDriverDeviceListAsync(int din, int? parentSdn, CancellationToken token);
        Task<IReadOnlyCollection<PersistentState>> GetDriverPersistentStateListAsync(int din, CancellationToken token);
    }

    /// <summary>Time zone codes of devices: 0 has no known offset (this machine's local time), N is UTC+N hours.</summary>
    public static class TimeZoneCodes
    {
        public static TimeSpan? GetTimeZoneUtcOffset(int code) => code == 0 ? (TimeSpan?)null : TimeSpan.FromHours(code);

        public static DateTime NowInTimeZone(int code)
        {
            var offset = GetTimeZoneUtcOffset(code);
            return offset == null ? DateTime.Now : DateTime.SpecifyKind(DateTime.UtcNow + offset.Value, DateTimeKind.Unspecified);
        }
    }
}

namespace ESprom.Taurus.Roles.NetCenter.Drivers.Aurora
{
    public enum RequestType
    {
        Default
    }

    public class DriverInstanceCallRequest
    {
        public DriverInstanceCallRequest(int din, RequestType type, string methodName)
        {
            Din = din;
            Type = type;
            MethodName = methodName;
        }

        public int Din { get; }
        public RequestType Type { get; }
        public string MethodName { get; }
        public string Data { get; set; }
    }

    public class DriverInstanceCallResponse
    {
        public string Body { get; set; }
    }

    public class DriverInstanceCallCommand
    {
        public DriverInstanceCallCommand(int din, string methodName)
        {
            Din = din;
            MethodName = methodName;
        }

        public int Din { get; }
        public string MethodName { get; }
        public string Data { get; set; }
    }

    public class DriverInstanceEventArgs : EventArgs
    {
        public DriverInstanceEventArgs(int driverId, string eventName)
        {
            DriverId = driverId;
            EventName = eventName;
        }

        public int DriverId { get; }
        public string EventName { get; }
        public string Data { get; set; }
    }

    public class DriverInstanceEvent
    {
        public DriverInstanceEvent(DriverInstanceEventArgs args)
        {
            Args = args;
        }

        public DriverInstanceEventArgs Args { get; }
    }
}

namespace ESprom.Taurus.Roles.Avalonia
{
    public class DeviceStates
    {
        public ESprom.Taurus.Drivers.StateEntry AggregatedState { get; set; }
    }

    public interface IDevice
    {
        bool IsActive { get; }
        DeviceStates State { get; }
    }

    public interface IDriversService
    {
        IDevice GetDevice(int sdn);
    }
}

namespace ESprom.Taurus.Roles.Avalonia.Bastion.Services
{
    public interface INavigationService
    {
        void ShowErrorMessageBox(string title, Exception exception);
    }
}
