using Brirarel;
using Brirarel.Common;
using Brirarel.Devices;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using VelraRia.Devices;
using ESprom.Taurus.Roles.NetCenter;

namespace VelraRia.Devices
{
    /// <summary>
    /// Holds the owning registrator and event sink, set by CameraInitializeEvents after
    /// construction.
    /// </summary>
    public class Camera : CameraInfo
    {
        private Registrator _registrator;

        IBrirarelEvents _events;
        public Camera(Device device) : base(device)
        {
            _state = this.State;
        }

        /// <summary>
        /// Returns false without storing anything when no registrator is given; the events argument
        /// is stored without a check.
        /// </summary>
        public async Task<bool> CameraInitializeEvents(IBrirarelEvents events, Registrator registrator)
        {
            if (registrator == null)
            {
                return false;
            }

            _events = events;
            _registrator = registrator;

            return true;
        }

        CameraState _state;

        /// <summary>
        /// Флаг пришедшего события потери связи: сбрасывается при SetState с resetArrive.
        /// </summary>
        bool _eventArrived;

        /// <summary>
        /// Описание канала на сервере; задаётся при подключении регистратора.
        /// </summary>
        public CamInfo_brirarel? CameraInfo { get; set; }

        /// <summary>
        /// Камера поставлена на охрану (тревожные события обрабатываются).
        /// </summary>
        public bool AlarmEnabled { get; set; }

        /// <summary>
        /// Связь с камерой потеряна: при восстановлении клиенту передаётся 91.
        /// </summary>
        public bool NeedReconnect { get; set; }

        /// <summary>
        /// Последнее установленное состояние.
        /// </summary>
        public CameraState State => _state;

        public void SetState(CameraState state, DateTime time, bool resetArrive)
        {
            _state = state;
            if (CameraInfo != null) CameraInfo.State = state;
            if (resetArrive)
            {
                _eventArrived = false;
            }
            _events?.OnEvent(Sdn, (int)state, time, (int)state);
        }

        public bool GetEventArriveFlag() => _eventArrived;

        public void SetEventArriveFlag() => _eventArrived = true;

        public void SendBastionAnalyticMsg(AnalyticEventType_brirarel type, DateTime time)
        {
            if (AnalyticEnabled)
            {
                _events?.OnDetectionEvent(Sdn, (int)type, time);
            }
        }

        public void SendBastionNumberMsg(DateTime time, string plate)
        {
            if (NumberEventEnable)
            {
                _events?.OnDetectionEvent(Sdn, (int)CarRecognizeEvent.UnknownDirect, time, plate);
            }
        }

        public Task<bool> RecordFragment() => _registrator.StartRecordFragment(Guid.Parse(GUIDC));

        public void CameraArmed()
        {
            AlarmEnabled = true;
            _events?.OnEvent(Sdn, (int)CameraArm.Armed, TimeZoneCodes.NowInTimeZone(TimeZoneCode), (int)CameraState.Armed);
        }

        public void CameraDisArmed()
        {
            AlarmEnabled = false;
            _events?.OnEvent(Sdn, (int)CameraArm.DisArmed, TimeZoneCodes.NowInTimeZone(TimeZoneCode), (int)CameraState.Normal);
        }
    }
}
