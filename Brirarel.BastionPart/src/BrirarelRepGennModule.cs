/*
 * Calls the assembly-wide component registration, then registers the base archive part, without
 * device control, as one shared application extension and video archive tagged with the driver id,
 * plus the common module.
 */
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Drivers.Video;
using ESprom.Taurus.Roles.NetCenter.Drivers;

using Autofac;
using Brirarel.NetRequests;

namespace Brirarel.BastionPart
{
    public class BrirarelRepGennModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyComponents();
            builder.RegisterType<BrirarelBastionPartBase>()
                .As<IApplicationExtension>()
                .As<IVideoArchive>()
                .WithMetadata("DriverId", DriverConst.DriverId)
                .SingleInstance();
            builder.RegisterModule<BrirarelCommonModule>();
        }
    }
}
