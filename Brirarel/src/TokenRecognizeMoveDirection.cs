namespace Brirarel
{
    /// <summary>
    /// Направление движения автомобиля.
    /// </summary>
    public enum TokenRecognizeMoveDirection
    {
        /// <summary>
        /// неизвестное направление.
        /// </summary>
        UnknownDirect = 0,

        /// <summary>
        /// въезд
        /// </summary>
        Entrance = 1,

        /// <summary>
        /// выезд
        /// </summary>
        Departure = 2
    }
}
