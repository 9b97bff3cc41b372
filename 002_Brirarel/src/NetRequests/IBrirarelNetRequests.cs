using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.NetRequests
{
	/// <summary>
	/// Методы, выполняемые драйвером: RequestType, CommandType
	/// </summary>
	public interface IBrirarelNetRequests
	{
		/// <summary>
		/// Called on the driver host; results are serialized back to the proxy as JSON.
		/// </summary>
		Task<Tuple<string, int>> GetRegistratorInfo(SpecificParams info, CancellationToken token);
		/// <summary>
		/// Synchronous, unlike the other requests.
		/// </summary>
		CameraState GetCameraState(int sdn, CancellationToken token);
		Task<List<Tuple<DateTime, DateTime>>> GetArchiveIntervals
			(int sdn, int address, DateTime time, CancellationToken token);
		
		void ExecutePtzCommand(int sdn, PtzCommand command, int data);

		/// <summary>
		/// The wrapper subscribes to this event in AddDriverInstance and forwards each event to the
		/// client.
		/// </summary>
		event EventHandler<Tuple<int, int>> CameraConnectedEvent;
	}
}
