using ESprom.Taurus.Drivers;
using System.Threading;
using System.Threading.Tasks;

namespace Brirarel
{
    /// <summary>
    /// Arming control for devices addressed by their descriptor. Each SetArmed overload only
    /// attempts the change, so the new state comes from later state loading or notifications.
    /// </summary>
    public interface IDeviceArmedControl
    {
        /// <summary>
        /// Взведено ли устройство.
        /// </summary>
        /// <param name="sdn">Дескриптор устройства.</param>
        /// <returns>Истина, если устройство взведено; ложь, в прочем случае.</returns>
        bool IsDeviceArmed(int sdn);

        ESprom.Taurus.Roles.NetCenter.Drivers.IDriverInfoProxyPart InfoProxyPart { get; }

        /// <summary>
        /// Попытаться принудительно изменить состояние взвода устройства.
        /// </summary>
        /// <param name="sdn">Дескриптор устройства.</param>
        /// <param name="value">Новое состояние.</param>
        void SetArmed(IDeviceStateObserver stateObserver, int sdn, bool value);

        /// <summary>
        /// Попытаться принудительно изменить состояние взвода устройства.
        /// </summary>
        /// <param name="sdn">Дескриптор устройства.</param>
        /// <param name="value">Новое состояние.</param>
        void SetArmed(ESprom.Taurus.Roles.NetCenter.IClientUpdateContext context, int sdn, bool value);

        /// <summary>
        /// Loads device states for the driver descriptor din. The token can cancel the wait.
        /// </summary>
        void LoadStatesSync(int din, CancellationToken token);
        /// <summary>
        /// Asynchronous form of LoadStatesSync with the same arguments.
        /// </summary>
        Task LoadStatesAsync(int din, CancellationToken token);
    }
}
