namespace Welririx.Core
{
    /// <summary>Numbers of the server's own log messages.</summary>
    public enum ServerMessages
    {
        RedirectTologinDueToInvalidSession = 1001,
        RedirectTologinDueToLogin = 1002
    }
}
