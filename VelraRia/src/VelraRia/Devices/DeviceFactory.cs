/*
 * Builds a tree of device objects from flat Device records grouped by parent Sdn, calling itself
 * on each child with the same dictionary. A driver-type record collects registrators, a
 * registrator collects cameras, a camera is a leaf, and any other DevType yields null. OfType
 * keeps only children of the expected level, so nulls and misplaced types are dropped; for
 * example, a registrator listed under another registrator is built and then discarded.
 */
using Brirarel;
using Brirarel.Devices;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace VelraRia.Devices
{
    /// <summary>
    /// Строит дерево устройств драйвера по DevType: драйвер, регистраторы, камеры.
    /// </summary>
    public static class DeviceFactory
    {
        /// <summary>
        /// children: устройства, сгруппированные по ParentSdn.
        /// </summary>
        public static BaseDeviceInfo? Create(Device device, Dictionary<int, Device[]> children)
        {
            // A record with no entry in children gets an empty array, so its lists stay empty
            // instead of the lookup failing.
            var childDevices = children.TryGetValue(device.Sdn, out var list) ? list : Array.Empty<Device>();
            switch (device.DevType)
            {
                case (int)DeviceType.Driver:
                    var driver = new DriverDevice(device);
                    driver.RegistratorList.AddRange(childDevices.Select(x => Create(x, children)).OfType<Registrator>());
                    return driver;
                case (int)DeviceType.Registrator:
                    var registrator = new Registrator(device);
                    registrator.CameraList.AddRange(childDevices.Select(x => Create(x, children)).OfType<Camera>());
                    return registrator;
                case (int)DeviceType.Camera:
                    return new Camera(device);
                default:
                    return null;
            }
        }
    }
}
