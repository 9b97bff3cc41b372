/*
 * Registrator connection event codes with explicit, gapped values; 2 and 6 have no member.
 */
namespace Brirarel
{
    /// <summary>
    /// События регистратора.
    /// </summary>
    public enum RegistratorEvents
    {
        NotConnected = 1,
        Connected = 3,
        ConnectionLose = 4,
        ConnectionError = 5,
        ErrorLogin = 7
    }
}
