/*
 * Host-side dispatcher that receives named calls from BrirarelNetRequestsProxy and runs them on a
 * driver instance implementing IBrirarelNetRequests. Each handler deserializes the JSON parameters
 * into the matching DTO and calls the instance. For requests it then serializes the result back to
 * JSON. Commands and requests live in separate name-keyed tables, built once in the constructor.
 * AddDriverInstance hooks the instance's camera event, which is re-raised as
 * DriverInstanceEventOccurred for the client proxy.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Protocol;
using ESprom.Taurus.Roles.NetCenter.Drivers.Aurora;

namespace Brirarel.NetRequests
{
	/// <summary>
	/// Host side: sends named calls from the proxy to the IBrirarelNetRequests driver instance.
	/// </summary>
	internal sealed class BrirarelNetRequestsWrapper : IDriverInstanceWrapper
	{
		// идентификатор драйвера, как его видит сервер в таблице конфигурации
		public const int DriverId = DriverConst.DriverId;

		/// <summary>
		/// Raised with DriverId and the event name, so the client proxy can filter and route it.
		/// </summary>
		public event EventHandler<DriverInstanceEventArgs> DriverInstanceEventOccurred;
		
		/// <summary>
		/// Commands keyed by method name. The keys come from nameof on IBrirarelNetRequests, so
		/// they equal the names the proxy sends.
		/// </summary>
		private readonly Dictionary<string, Action<IBrirarelNetRequests, string>> _commandHandlers;
		private readonly Dictionary<string, Func<IBrirarelNetRequests, string, CancellationToken, Task<string>>> _requestHandlers;

		public BrirarelNetRequestsWrapper()
		{
			_commandHandlers = new Dictionary<string, Action<IBrirarelNetRequests, string>>
			{
				{ nameof(IBrirarelNetRequests.ExecutePtzCommand), HandleExecutePtzCommand }
			};

			_requestHandlers = new Dictionary<string, Func<IBrirarelNetRequests, string, CancellationToken, Task<string>>>
			{
				{ nameof(IBrirarelNetRequests.GetRegistratorInfo), HandleGetRegistratorInfoAsync },
				{ nameof(IBrirarelNetRequests.GetCameraState), HandleGetCameraStateAsync },
				{ nameof(IBrirarelNetRequests.GetArchiveIntervals), HandleGetArchiveIntervalsAsync }
			};
		}

		// ничего не возвращает, без результата выполнения
		public void CallMethod(IDriverInstance instance, string methodName, string packedParams)
		{
			// An unknown name is ignored without error, since a command has no reply to report it
			// in.
			if (!_commandHandlers.TryGetValue(methodName, out var handler))
			{
				return;
			}

			// The instance must implement IBrirarelNetRequests, otherwise the cast throws.
			handler((IBrirarelNetRequests)instance, packedParams);
		}

		// обработка команды на управление PTZ камерой
		private void HandleExecutePtzCommand(IBrirarelNetRequests instance, string packedParams)
		{
			var dto = Newtonsoft.Json.JsonConvert.DeserializeObject
				<ExecutePtzCommandDto>(packedParams, Proto.JsonSerializerSettings);
			// The deserialized PtzCommand and data are passed on unchanged.
			instance.ExecutePtzCommand(dto.Sdn, dto.Command, dto.Data);
		}

		public async Task<string> ProcessRequestAsync
			(IDriverInstance instance, string methodName, string packedParams, CancellationToken token)
		{
			if (!_requestHandlers.TryGetValue(methodName, out var handler))
			{
				// An unknown request name answers with an empty body.
				return string.Empty;
			}

			return await handler((IBrirarelNetRequests)instance, packedParams, token);
		}

		public Task<string> ProcessRequestAsync(IDriverInstance instance, string methodName,
			string packedParams, IProgressObserver progressObserver, CancellationToken token)
		{
			// This overload handles no methods: every call gets an empty string, whatever the
			// name.
			return Task.FromResult(string.Empty);
		}


		// обработка запроса на получение информации о структуре регистратора
		private async Task<string> HandleGetRegistratorInfoAsync
			(IBrirarelNetRequests instance, string packedParams, CancellationToken token)
		{
			var dto = Newtonsoft.Json.JsonConvert.DeserializeObject
				<GetRegistratorInfoDto>(packedParams, Proto.JsonSerializerSettings);
			var result = await instance.GetRegistratorInfo(dto.Info, token);
			return Newtonsoft.Json.JsonConvert.SerializeObject(result, Proto.JsonSerializerSettings);
		}

		private Task<string> HandleGetCameraStateAsync(IBrirarelNetRequests instance, string packedParams, CancellationToken token)
		{
			var dto = Newtonsoft.Json.JsonConvert.DeserializeObject
				<GetCameraStateDto>(packedParams, Proto.JsonSerializerSettings);
			// GetCameraState is synchronous, so the call completes here and Task.FromResult only
			// wraps the serialized state; nothing is awaited.
			var state = instance.GetCameraState(dto.Sdn, token);
			return Task.FromResult(Newtonsoft.Json.JsonConvert.SerializeObject(state,
				Proto.JsonSerializerSettings));
		}

		private async Task<string> HandleGetArchiveIntervalsAsync
			(IBrirarelNetRequests instance, string packedParams, CancellationToken token)
		{
			var dto = Newtonsoft.Json.JsonConvert.DeserializeObject
				<GetArchiveIntervalsDto>(packedParams, Proto.JsonSerializerSettings);
			var result = await instance.GetArchiveIntervals(dto.Sdn, dto.Address, dto.Time, token);
			return Newtonsoft.Json.JsonConvert.SerializeObject(result, Proto.JsonSerializerSettings);
		}

		public void AddDriverInstance(IDriverInstance instance)
		{
			((IBrirarelNetRequests)instance).CameraConnectedEvent += OnCameraConnectedEvent;
		}

		/// <summary>
		/// Must be called with the same instance that was added; otherwise the instance's event
		/// keeps a reference to this wrapper.
		/// </summary>
		public void RemoveDriverInstance(IDriverInstance instance)
		{
			((IBrirarelNetRequests)instance).CameraConnectedEvent -= OnCameraConnectedEvent;
		}

		private void OnCameraConnectedEvent(object sender, Tuple<int, int> args)
		{
			// The name is nameof on the proxy interface's event, the same string the proxy uses as
			// its map key, so renaming either side stops delivery.
			var eventArgs = new DriverInstanceEventArgs(DriverId, nameof(IBrirarelNetRequestsProxy.CameraConnectedEvent))
			{
				Data = Newtonsoft.Json.JsonConvert.SerializeObject(args, Proto.JsonSerializerSettings)
			};

			DriverInstanceEventOccurred?.Invoke(this, eventArgs);
		}
	}
}
