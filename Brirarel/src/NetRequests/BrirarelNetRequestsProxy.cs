/*
 * Client-side proxy that turns each driver call into a JSON message and sends it through IProxy to
 * the driver instance chosen by din. Requests carry the method name and a serialized DTO.
 * BrirarelNetRequestsWrapper on the host picks its handler by that name, and the reply body is
 * deserialized with the same Proto settings. ExecutePtzCommand is fire-and-forget. Host events
 * arrive through one shared DriverInstanceEvent subscription, opened when the first event handler
 * is added and closed when the last is removed. _eventHandlersMap routes each event by its name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus.Drivers;
using ESprom.Taurus.Protocol;
using ESprom.Taurus.Roles.NetCenter;
using ESprom.Taurus.Roles.NetCenter.Drivers;
using ESprom.Taurus.Roles.NetCenter.Drivers.Aurora;

namespace Brirarel.NetRequests
{
	internal sealed class BrirarelNetRequestsProxy : IBrirarelNetRequestsProxy
	{
		// идентификатор драйвера, как его видит сервер в таблице конфигурации
		public const int DriverId = DriverConst.DriverId;
		
		private readonly IProxy _proxy;
		
		/// <summary>
		/// Id returned by AddSubscribe; the remove accessor needs it to undo that subscription.
		/// </summary>
		private int _driverInstanceEventSubscriptionId;
		
		private EventHandler<Tuple<int, int>> _cameraConnectedEvent;
		private readonly object _driverInstanceEventSubscriptionLock = new object();
		/// <summary>
		/// Maps an event name to its local dispatcher. A non-empty map means the shared
		/// subscription is open. Guarded by _driverInstanceEventSubscriptionLock.
		/// </summary>
		private readonly Dictionary<string, Action<DriverInstanceEventArgs>> _eventHandlersMap = new Dictionary<string, Action<DriverInstanceEventArgs>>();

		public BrirarelNetRequestsProxy(IProxy proxy)
		{
			_proxy = proxy;
		}

		public async Task<Tuple<string, int>> GetRegistratorInfo
			(int din, SpecificParams info, CancellationToken token)
		{
			// подготавливаем данные для отправки на сервер
			var dto = new GetRegistratorInfoDto(info);

			// создаем запрос, который сможет обработать драйвер
			var request = new DriverInstanceCallRequest(din, default(RequestType),
				nameof(GetRegistratorInfo))
			{
				Data = Newtonsoft.Json.JsonConvert.SerializeObject(dto, Proto.JsonSerializerSettings)
			};

			// отправляем, получаем ответ, десериализуем и возвращаем
			var result = await _proxy.SendRequestAsync(request, token).ConfigureAwait(false);
			// The request name from nameof must equal a key in the wrapper's request table. The
			// body is the host's JSON of the driver result, so it must decode with the same
			// settings.
			return Newtonsoft.Json.JsonConvert.DeserializeObject<Tuple<string, int>>(result.Body,
				Proto.JsonSerializerSettings);
		}

		public async Task<CameraState> GetCameraState(int din, int sdn, CancellationToken token)
		{
			var dto = new GetCameraStateDto(sdn);
			var request = new DriverInstanceCallRequest(din, default(RequestType),
				nameof(GetCameraState))
			{
				Data = Newtonsoft.Json.JsonConvert.SerializeObject(dto, Proto.JsonSerializerSettings)
			};

			var result = await _proxy.SendRequestAsync(request, token).ConfigureAwait(false);
			return Newtonsoft.Json.JsonConvert.DeserializeObject<CameraState>
				(result.Body, Proto.JsonSerializerSettings);
		}

		public async Task<List<Tuple<DateTime, DateTime>>> GetArchiveIntervals
			(int din, int sdn, int address, DateTime time, CancellationToken token)
		{
			var dto = new GetArchiveIntervalsDto(sdn, address, time);
			var request = new DriverInstanceCallRequest(din, default(RequestType),
				nameof(GetArchiveIntervals))
			{
				Data = Newtonsoft.Json.JsonConvert.SerializeObject(dto, Proto.JsonSerializerSettings)
			};

			var result = await _proxy.SendRequestAsync(request, token).ConfigureAwait(false);
			return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Tuple<DateTime, DateTime>>>
				(result.Body, Proto.JsonSerializerSettings);
		}

		// не ожидаем результат выполнения команды
		public void ExecutePtzCommand(int din, int sdn, PtzCommand command, int data)
		{
			var dto = new ExecutePtzCommandDto(sdn, command, data);
			// This is a command rather than a request: no reply is read and no token is passed.
			var request = new DriverInstanceCallCommand(din, nameof(ExecutePtzCommand))
			{
				Data = Newtonsoft.Json.JsonConvert.SerializeObject(dto, Proto.JsonSerializerSettings)
			};

			_proxy.SendCommand(request);
		}


		#region События

		private void HandleDriverInstanceEvent(DriverInstanceEvent @event)
		{
			// Events from other drivers arrive through the same subscription and are dropped by
			// comparing against DriverId.
			if (@event.Args.DriverId != DriverId)
			{
				return;
			}

			Action<DriverInstanceEventArgs> handler;
			// Only the lookup is locked. The handler runs after the lock is released, so a slow
			// handler does not hold up add or remove.
			lock (_driverInstanceEventSubscriptionLock)
			{
				if (!_eventHandlersMap.TryGetValue(@event.Args.EventName, out handler))
				{
					return;
				}
			}

			handler(@event.Args);
		}

		private void HandleCameraConnectedEvent(DriverInstanceEventArgs args)
		{
			// Data is the JSON form of the tuple serialized by the wrapper's
			// OnCameraConnectedEvent.
			var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Tuple<int, int>>(args.Data,
				Proto.JsonSerializerSettings);
			// Null-conditional, because the last handler may have been removed after the map
			// lookup.
			_cameraConnectedEvent?.Invoke(this, data);
		}

		public event EventHandler<Tuple<int, int>> CameraConnectedEvent
		{
			add
			{
				lock (_driverInstanceEventSubscriptionLock)
				{
					// An empty map means no shared subscription exists yet, so the first handler
					// of any event opens it.
					if (_eventHandlersMap.Count == 0)
					{ 
						_driverInstanceEventSubscriptionId = _proxy
							.AddSubscribe<DriverInstanceEvent>(HandleDriverInstanceEvent);
					}

					// The dispatcher is registered only when the delegate goes from null to
					// non-null, not once per handler.
					var isFirstHandler = _cameraConnectedEvent == null;
					_cameraConnectedEvent += value;
					if (isFirstHandler)
					{
						_eventHandlersMap[nameof(CameraConnectedEvent)] = HandleCameraConnectedEvent;
					}
				}
			}
			remove
			{
				lock (_driverInstanceEventSubscriptionLock)
				{
					_cameraConnectedEvent -= value;
					// Once the last delegate is removed, the dispatcher entry goes, so later
					// events with this name are ignored.
					if (_cameraConnectedEvent == null)
					{
						_eventHandlersMap.Remove(nameof(CameraConnectedEvent));
					}

					// With no entries left, the shared subscription is dropped. A later add opens
					// a new one and stores a fresh id.
					if (_eventHandlersMap.Count == 0)
					{
						_proxy.RemoveSubscribe<DriverInstanceEvent>(_driverInstanceEventSubscriptionId);
					}
				}
			}
		}

		#endregion
	}
}
