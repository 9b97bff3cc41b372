using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESprom.Taurus.Roles.NetCenter.Drivers;

namespace Brirarel.NetRequests
{
	/// <summary>
	/// Прокси драйвера
	/// Caller-side counterpart of IBrirarelNetRequests. Each call adds a din so the call reaches
	/// the right driver instance.
	/// </summary>
	public interface IBrirarelNetRequestsProxy
	{
		/// <summary>
		/// din chooses the driver instance that serves the request.
		/// Returns the registrator info for the given driver, with the same tuple shape as
		/// IBrirarelNetRequests.GetRegistratorInfo.
		/// </summary>
		Task<Tuple<string, int>> GetRegistratorInfo(int din, SpecificParams info, CancellationToken token);
		/// <summary>
		/// Asynchronous here even though the driver-side GetCameraState is synchronous.
		/// </summary>
		Task<CameraState> GetCameraState(int din, int sdn, CancellationToken token);
		/// <summary>
		/// Получить список интервалов записи архива для камеры.
		/// </summary>
		/// <param name="din">Дескриптор драйвера.</param>
		/// <param name="sdn">Дескриптор камеры.</param>
		/// <param name="address">Сетевой адрес регистратора.</param>
		/// <param name="time">Дата записи.</param>
		/// <returns>Список интервалов записи архива для камеры.</returns>
		Task<List<Tuple<DateTime, DateTime>>> GetArchiveIntervals
			(int din, int sdn, int address, DateTime time, CancellationToken token);
		
		/// <summary>
		/// Выполнить PTZ команду.
		/// </summary>
		/// <param name="din">Дескриптор драйвера.</param>
		/// <param name="sdn">Дескриптор камеры.</param>
		/// <param name="command">PTZ команда.</param>
		/// <param name="data">Данные.</param>
		void ExecutePtzCommand(int din, int sdn, PtzCommand command, int data);

		/// <summary>
		/// Raised on the client side when the driver host reports a camera connection event.
		/// Событие подключения камеры.
		/// </summary>
		event EventHandler<Tuple<int, int>> CameraConnectedEvent;
	}
}
