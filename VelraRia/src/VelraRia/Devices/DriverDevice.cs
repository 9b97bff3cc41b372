/*
 * Root device object: it wraps a Device record through the base class and holds the registrators
 * that DeviceFactory adds after construction.
 */
using Brirarel.Devices;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace VelraRia.Devices
{
    /// <summary>
    /// Корневое устройство драйвера: держит регистраторы.
    /// </summary>
    public class DriverDevice : BaseDeviceInfo
    {
        public DriverDevice(Device device) : base(device)
        {
        }

        public List<Registrator> RegistratorList { get; } = new List<Registrator>();
    }
}
