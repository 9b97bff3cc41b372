using Autofac;
using ESprom.Taurus.Drivers;
using Brirarel;

namespace BrirarelDrv.DriverHost
{
    /// <summary>
    ///Модуль регистрации компонентов драйвера. 
    /// </summary>
    class HostDriverModule : Module
    {
        /// <summary>
        /// Регистрация компонентов.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            //Регистрация именённых компонентов.
            builder.RegisterType<BrirarelDrvPart>().Keyed<IDriverInstance>(DriverConst.DriverId);

            //Регистрация модулей.
            builder.RegisterModule<BrirarelCommonModule>();
        }
    }
}
