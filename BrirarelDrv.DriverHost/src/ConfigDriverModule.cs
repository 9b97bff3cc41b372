/*
 * Registers the driver's components with Autofac: the assembly's components first, then the
 * configuration import extension, then the shared Brirarel module.
 */
using Autofac;
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using Brirarel;
using Brirarel.NetRequests;

namespace BrirarelDrv.DriverHost
{
    /// <summary>
    /// Модуль регистрации компонентов драйвера.
    /// </summary>
    public class ConfigDriverModule : Module
    {
        /// <summary>
        /// Регистрация компонентов.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyComponents();

            //Регистрация именённых компонентов.
            builder.RegisterType<ConfigImportExtension>().Keyed<IConfigImportExtension>((DriverConst.DriverId, 1))
                .Keyed<IConfigExternalSourceExtension>((DriverConst.DriverId, 1)).InstancePerLifetimeScope();

            //Регистрация модулей.
            builder.RegisterModule<BrirarelCommonModule>();
        } 
    }
}
