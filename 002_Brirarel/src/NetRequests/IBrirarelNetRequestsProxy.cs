using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.NetRequests
{
	/// <summary>
	/// Прокси драйвера
	/// </summary>
	public interface IBrirarelNetRequestsProxy
	{
		/// <summary>
		/// din chooses the driver instance that serves the request.
		/// </summary>
		Task<Tuple<string, int>> GetRegistratorInfo(int din, SpecificParams info, CancellationToken token);
		Task<CameraState> GetCameraState(int din, int sdn, CancellationToken token);
		Task<List<Tuple<DateTime, DateTime>>> GetArchiveIntervals
			(int din, int sdn, int address, DateTime time, CancellationToken token);
		
		void ExecutePtzCommand(int din, int sdn, PtzCommand command, int data);

		/// <summary>
		/// Raised on the client side when the driver host reports a camera connection event.
		/// </summary>
		event EventHandler<Tuple<int, int>> CameraConnectedEvent;
	}
}
