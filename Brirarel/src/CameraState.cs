namespace Brirarel
{
	/// <summary>
	/// Camera state codes. Utils.ParseCamState produces only Normal, VideoLoss and Unknown.
	/// </summary>
	public enum CameraState
	{
		/// <summary>
		/// Камера находится в нормальном состоянии
		/// </summary>
		Normal = 1,
		VideoLoss = 2, //Связь с камерой была потеряна

		VideoRestore = 3, //Связь с камерой заново установлена

		Motion = 4, //Обнаружено движение видеокамерой

		Unknown = 5,
		/// <summary>
		/// This code is 34, not the next number in the sequence.
		/// </summary>
		Armed = 34, //Каналу назначен тревожный режим 
		MotionStarted = 80, //Начало детекции движения

		MotionEndet = 81, //Конец детекции движения

		VideoLossShort = 82, //Кратковременная потеря видеосигнала

		AlarmInput = 83, //Активность во входе оповещения 

		UserAlarm = 84, //Ручной запуск оповещения (ActionExecuter)

		IsNotActive,
		Timeout,
		FalseAlarm,
		PenetrationOn,
		PenetrationOff,
		InfraredTempDistMoveOn,
		InfraredTempDistMoveOff,
	}
}
