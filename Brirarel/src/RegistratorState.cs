/*
 * Registrator connection states; values are implicit, from Connecting at 0 to IsNotActive at 6.
 */
namespace Brirarel
{
    /// <summary>
    /// Состояния регистратора.
    /// </summary>
    public enum RegistratorState
    {
        Connecting,
        ConnectionError,
        ConnectionErrorLogin,
        Connected,
        ConnectionLose,
        Disconnected,
        IsNotActive
    }
}
