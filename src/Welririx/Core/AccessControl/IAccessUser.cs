/*
 * Declares what a user object offers: loading from its provider, checking a password, recording
 * logins and logouts, checking a session and access rights, and, through IAccessUserSession,
 * ending a session from its HTTP session state. Most methods return a Result and hand values back
 * through ref or out parameters.
 */
using System.Security.Principal;
using System.Web.SessionState;
using Welririx.Core.Data;
using Welririx.Core.Prefs;

namespace Welririx.Core.AccessControl
{
    /// <summary>A Welririx user of one data provider.</summary>
    public interface IAccessUser
    {
        string UserName { get; set; }
        string ProviderName { get; }
        CDBProvider UsersDefaultProvider { get; }
        UserPreferences Preferences { get; }

        Result Load();
        Result ComparePassword(string password, ref bool success);
        Result Login(HttpSessionState session);
        Result Logout(WindowsIdentity identity, string sessionId, bool force = false);
        Result IsSessionValidForUser(string sessionId, string windowsName, out bool isValid);
        Result GetWindowsNameForValidUser(ref string windowsName);
        bool HasAccess(int accessId);
    }

    public interface IAccessUserSession
    {
        Result LogoutSession(WindowsIdentity identity, HttpSessionState session);
    }
}
