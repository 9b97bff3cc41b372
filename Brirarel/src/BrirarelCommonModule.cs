using Autofac;
using ESprom.Taurus.Drivers;
using Brirarel.NetRequests;

namespace Brirarel
{
	/// <summary>
	/// Autofac module that wires both sides of the request channel as singletons.
	/// </summary>
	public class BrirarelCommonModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// регистрируем драйвер и регистрируем его как тип драйвера (IDriverInstanceWrapper)
			builder.RegisterType<BrirarelNetRequestsWrapper>().As<IDriverInstanceWrapper>().SingleInstance();

			// регистрируем Proxy (клиентская часть взаимодействия с драйвером)
			builder.RegisterType<BrirarelNetRequestsProxy>().As<IBrirarelNetRequestsProxy>().SingleInstance();
		}
	}
}
