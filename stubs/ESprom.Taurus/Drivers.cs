// Stand-in for the Taurus host platform (namespaces ESprom.Taurus.Drivers, .Drivers.Video): only the members the driver calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace ESprom.Taurus.Drivers
{
    /// <summary>A driver instance as the driver host loads it.</summary>
    public interface IDriverInstance
    {
        Task InitAsync(IProgressObserver progressObserver, CancellationToken token);
        Task ReloadConfigAsync(IReadOnlyCollection<Device> driverDeviceList, CancellationToken token);
        Task RestoreAsync(CancellationToken token);
        Task WaitAsync();
        Task DoneAsync();
        void SetTime(DateTime time);
    }

    /// <summary>Carries named calls and events between the operator side and a driver instance.</summary>
    public interface IDriverInstanceWrapper
    {
        event EventHandler<Roles.NetCenter.Drivers.Aurora.DriverInstanceEventArgs> DriverInstanceEventOccurred;
        void CallMethod(IDriverInstance instance, string methodName, string packedParams);
        Task<string> ProcessRequestAsync(IDriverInstance instance, string methodName, string packedParams, CancellationToken token);
        Task<string> ProcessRequestAsync(IDriverInstance instance, string methodName, string packedParams,
            IProgressObserver progressObserver, CancellationToken token);
        void AddDriverInstance(IDriverInstance instance);
        void RemoveDriverInstance(IDriverInstance instance);
    }

    public enum DeviceControlSourceEnum
    {
        User
    }

    public interface IControlDeviceHandler
    {
        void ControlDevice(int sdn, int actionCode, DeviceControlSourceEnum source, string parameters);
    }

    /// <summary>A device state as the host stored it.</summary>
    public class StateEntry
    {
        public int Sdn { get; set; }
        public int Code { get; set; }
        public DateTime Time { get; set; }
    }

    public interface IDeviceStateObserver
    {
        StateEntry SetDeviceState(int sdn, int state, DateTime? time = null);
        void UpdatePersistentState(int sdn, SpecificParams data);
    }

    public class DeviceEvent
    {
        public int Sdn { get; set; }
        public int MessageCode { get; set; }
        public DateTime Time { get; set; }
        public StateEntry LinkedStateEntry { get; set; }
        public string DetectedString { get; set; }
        public byte[] AttachedImage { get; set; }
    }

    public interface IDeviceEventObserver
    {
        void ProcessNewDeviceEvent(DeviceEvent deviceEvent);
    }

    public enum CallTargetType
    {
        NetCore
    }

    public enum GenerationOutputType
    {
        Request,
        Command
    }

    /// <summary>Marks an interface member for the host's generated calls.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class GenerationOutputAttribute : Attribute
    {
        public CallTargetType CallTarget { get; set; }
        public GenerationOutputType OutputType { get; set; }
    }

    /// <summary>Turns a configuration stream into the XML that the host applies.</summary>
    public interface IConfigImportExtension
    {
        XElement PrepareConfigurationData(Stream aInput, IProgressObserver progressObserver, CancellationToken token);
    }

    /// <summary>Reads the configuration from the equipment itself.</summary>
    public interface IConfigExternalSourceExtension : IConfigImportExtension
    {
        Task<Stream> LoadConfigurationDataAsync(int din, SpecificParams specificParams,
            IProgressObserver progressObserver, CancellationToken token);
    }
}

namespace ESprom.Taurus.Drivers.Video
{
    public class LiveVideoParameters
    {
        public LiveVideoParameters(string url)
        {
            Url = url;
        }

        public string Url { get; }
        public bool Muted { get; set; }
        public bool IsAlarmWindow { get; set; }
    }

    public class ArchiveParameters
    {
        public ArchiveParameters(string url, int streamId, DateTime time)
        {
            Url = url;
            StreamId = streamId;
            Time = time;
        }

        public string Url { get; }
        public int StreamId { get; }
        public DateTime Time { get; }
        public bool Muted { get; set; }
        public string Message { get; set; }
    }

    public class ArchiveSettings
    {
        public bool CanPause { get; set; }
        public bool CanGoToTime { get; set; }
        public double MinPlayingRate { get; set; }
        public double MaxPlayingRate { get; set; }
    }

    public class PtzSettings
    {
        public bool EnablePanTilt { get; set; }
        public bool EnableTour { get; set; }
        public bool EnablePresets { get; set; }
        public bool EnableSpeed { get; set; }
        public bool EnableZoom { get; set; }
    }

    public interface IPtzCommandHandler
    {
        void PtzExecuteCommand(int command, int speed);
    }

    public interface IArchiveCommandHandler
    {
        void GoToTime(DateTime dateTime);
        void GoToNextFrame(DateTime currentTime);
        void GoToPreviousFragment(DateTime currentTime);
        void GoToNextFragment(DateTime currentTime);
        void Pause();
        void SetPlayingRate(double rate, DateTime currentDate);
        void PlayForward(DateTime currentTime);
        void PlayBackward(DateTime currentTime);
    }

    /// <summary>The workstation's video windows.</summary>
    public interface IVideoControl : IDisposable
    {
        void SetArchiveSettings(ArchiveSettings settings);
        void ShowLiveVideo(string key, string name, LiveVideoParameters parameters);
        void RestartLiveVideo(string key, string name);
        void StopLiveVideo(string key, string name);
        void ShowArchive(string key, string name, ArchiveParameters parameters, IArchiveCommandHandler handler);
        void ShowPtzControl(int sdn, PtzSettings settings, IPtzCommandHandler handler);
    }

    public interface IVideoArchive
    {
        void ShowArchive(int sdn, DateTime time);
        void ShowArchive(IReadOnlyCollection<int> cameraSdnList, DateTime time);
    }
}
