using Brirarel.Common;
using Brirarel.Devices;
using TelnoLio.Taurus.Roles.NetCenter.Drivers;
using VelraRia.Devices;
using TelnoLio.Taurus.Roles.NetCenter;

namespace VelraRia.Devices
{
    /// <summary>
    /// Holds the owning registrator and event sink, set by CameraInizializeEvents after
    /// construction.
    /// </summary>
    public class Camera : CameraInfo
    {
        private Registrator Device;

        IBrirarelEvents _events;
        public Camera(Device device) : base(device)
        {
            _state = this.State;
        }

        /// <summary>
        /// Returns false without storing anything when no registrator is given; the events argument
        /// is stored without a check.
        /// </summary>
        public async Task<bool> CameraInizializeEvents(IBrirarelEvents events, Registrator device)
        {
            if (device == null)
            {
                return false;
            }

            _events = events;
            Device = device;

            return true;
        }

        CameraState _state;
    }
}
