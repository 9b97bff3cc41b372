using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.NetRequests
{
    public interface IBrirarelNetRequests
    {
        /// <summary>
        /// The two integers carried by the tuple are not named here.
        /// </summary>
        event EventHandler<Tuple<int, int>> CameraConnectedEvent;

        /// <summary>
        /// The attribute marks these members for generated NetCore calls. Requests return a result,
        /// while the Command entry returns nothing.
        /// </summary>
        [GenerationOutput(CallTarget = CallTargetType.NetCore, OutputType = GenerationOutputType.Request)]
        Task<Tuple<string, int>> GetRegistratorInfo(SpecificParams info, CancellationToken token);

        /// <summary>
        /// The only synchronous request here, so it blocks the caller until the state is returned.
        /// </summary>
        [GenerationOutput(CallTarget = CallTargetType.NetCore, OutputType = GenerationOutputType.Request)]
        CameraState GetCameraState(int sdn, CancellationToken token);

        /// <summary>
        /// Смотри IBrirarelNetRequestsProxy.GetArchiveIntervals
        /// </summary>
        [GenerationOutput(CallTarget = CallTargetType.NetCore, OutputType = GenerationOutputType.Request)]
        Task<List<Tuple<DateTime, DateTime>>> GetArchiveIntervals(int sdn, int address, DateTime time, CancellationToken token);

        /// <summary>
        /// Fire-and-forget command with no result and no cancellation token.
        /// </summary>
        [GenerationOutput(CallTarget = CallTargetType.NetCore, OutputType = GenerationOutputType.Command)]
        void ExecutePtzCommand(int sdn, PtzCommand command, int data);
    }
}
