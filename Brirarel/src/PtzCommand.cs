/*
 * Names camera pan, tilt, zoom, stop, preset and tour commands; members take implicit values from
 * zero in declared order.
 */
namespace Brirarel
{
    /// <summary>
    /// PTZ команда.
    /// </summary>
    public enum PtzCommand
    {
        Right,
        Left,
        Up,
        Down,
        LeftUp,
        LeftDown,
        RightUp,
        RightDown,
        ZoomNear,
        ZoomFar,
        Stop,
        Preset,
        Tour
    }
}
