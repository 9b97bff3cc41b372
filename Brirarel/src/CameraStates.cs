namespace Brirarel
{
	/// <summary>
	/// Коды событий подключения камеры, которые драйвер передаёт клиенту (CameraConnectedEvent).
	/// </summary>
	public enum CameraStates
	{
		Restarting = 91,
		Lost = 93
	}
}
