namespace Brirarel
{
    /// <summary>
    /// тип потока видеоданных
    /// </summary>
    public enum StreamType
    {
        /// <summary>
        /// Explicit values, so the stored or transmitted number stays fixed if members are
        /// reordered.
        /// </summary>
        RTSP = 0,
        HTTP = 1,
    }
}
