using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus.Drivers;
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
		/// The attribute marks these members for generated NetCore calls. Requests return a result,
		/// while the Command entry returns nothing.
		/// </summary>
		[GenerationOutput(CallTarget = CallTargetType.NetCore, OutputType = GenerationOutputType.Request)]
		Task<Tuple<string, int>> GetRegistratorInfo(SpecificParams info, CancellationToken token);
		/// <summary>
		/// Synchronous, unlike the other requests.
		/// The only synchronous request here, so it blocks the caller until the state is returned.
		/// </summary>
		[GenerationOutput(CallTarget = CallTargetType.NetCore, OutputType = GenerationOutputType.Request)]
		CameraState GetCameraState(int sdn, CancellationToken token);
		/// <summary>
		/// Смотри IBrirarelNetRequestsProxy.GetArchiveIntervals
		/// </summary>
		[GenerationOutput(CallTarget = CallTargetType.NetCore, OutputType = GenerationOutputType.Request)]
		Task<List<Tuple<DateTime, DateTime>>> GetArchiveIntervals
			(int sdn, int address, DateTime time, CancellationToken token);
		
		/// <summary>
		/// Fire-and-forget command with no result and no cancellation token.
		/// </summary>
		[GenerationOutput(CallTarget = CallTargetType.NetCore, OutputType = GenerationOutputType.Command)]
		void ExecutePtzCommand(int sdn, PtzCommand command, int data);

		/// <summary>
		/// The wrapper subscribes to this event in AddDriverInstance and forwards each event to the
		/// client.
		/// The two integers carried by the tuple are not named here.
		/// </summary>
		event EventHandler<Tuple<int, int>> CameraConnectedEvent;
	}
}
