/*
 * Registers the full driver part as one shared instance that serves as application extension,
 * device-control handler and video archive, tagged with the driver id metadata, and adds the
 * common module's registrations.
 */
using Brirarel.NetRequests;

using Autofac;
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Drivers.Video;
using ESprom.Taurus.Roles.Avalonia.Bastion.Services;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.BastionPart
{
    public class BrirarelBastionModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<BrirarelBastionPart>()
                .As<IApplicationExtension>()
                .As<IControlDeviceHandler>()
                .As<IVideoArchive>()
                .WithMetadata("DriverId", DriverConst.DriverId)
                .SingleInstance();
            builder.RegisterModule<BrirarelCommonModule>();
        }
    }
}
