/*
 * Represents one user row of a provider's Users table and records that user's logins and logouts
 * in UserSessions. UserName must be set before Load, or found by LoadByWindowsName, because Load
 * fills the password hash, Windows name and preferences. ComparePassword,
 * GetWindowsNameForValidUser and Preferences read those loaded values. Login adds a UserSessions
 * row for a session id, Logout stamps that row's LogoutTime, and IsSessionValidForUser compares a
 * session id with the newest row. Every statement goes through the provider's Query or Execute,
 * with values bound as @p0, @p1 and so on.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.SessionState;
using Welririx.Core.Data;
using Welririx.Core.Prefs;
using Welririx.Core.Security;

namespace Welririx.Core.AccessControl
{
    /// <summary>A user row of the Users table, with its logins in UserSessions.</summary>
    public class AccessUser : IAccessUser, IAccessUserSession
    {
        /// <summary>
        /// The stored hash from the Users row. It stays null until Load succeeds, and while it is
        /// null ComparePassword reports false.
        /// </summary>
        private string m_PasswordHash;
        private string m_WindowsName;

        public AccessUser(CDBProvider provider)
        {
            UsersDefaultProvider = provider;
        }

        public string UserName { get; set; }
        public string ProviderName { get { return UsersDefaultProvider.Name; } }
        public CDBProvider UsersDefaultProvider { get; private set; }
        public UserPreferences Preferences { get; private set; }

        /// <summary>The stored form of a password: SHA-256 of "username:password", lower-case hex.</summary>
        public static string HashPassword(string userName, string password)
        {
            using (var sha = SHA256.Create())
            {
                // The user name is part of the hashed text, so one password gives different hashes
                // for different users. Changing a user's name makes the stored hash stop matching.
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(userName + ":" + password));
                // BitConverter gives text like "AB-0F-..."; dropping the dashes and lower-casing
                // gives 64 hex characters for the 32-byte digest, e.g. byte 0xAB becomes "ab".
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public Result Load()
        {
            DataTable t = UsersDefaultProvider.Query("SELECT UserName, PasswordHash, WindowsName, Theme, OpenNewWindows FROM Users WHERE UserName = @p0", UserName);
            if (t.Rows.Count == 0)
                return Result.NoDataFound;
            DataRow row = t.Rows[0];
            // UserName is reassigned from the row, so the stored spelling replaces the value the
            // query was run with.
            UserName = (string)row["UserName"];
            m_PasswordHash = (string)row["PasswordHash"];
            // The "as string" cast turns a DBNull WindowsName into null, which
            // GetWindowsNameForValidUser returns as an empty string.
            m_WindowsName = row["WindowsName"] as string;
            Preferences = new UserPreferences()
            {
                Theme = row["Theme"] as string,
                OpenNewWindows = Convert.ToInt64(row["OpenNewWindows"]) != 0
            };
            return Result.Success;
        }

        /// <summary>Loads the user whose Windows name is given; NoDataFound when there is none.</summary>
        public Result LoadByWindowsName(string windowsName)
        {
            DataTable t = UsersDefaultProvider.Query("SELECT UserName FROM Users WHERE WindowsName = @p0", windowsName);
            if (t.Rows.Count == 0)
                return Result.NoDataFound;
            // When several users share a Windows name, only the first row returned is used. Load
            // then fetches that user's full row by name.
            UserName = (string)t.Rows[0]["UserName"];
            return Load();
        }

        public Result ComparePassword(string password, ref bool success)
        {
            // The candidate is hashed with the loaded UserName, and a null password is hashed as
            // the empty string. The method returns Success even on a mismatch, so callers must
            // read success.
            success = m_PasswordHash != null && m_PasswordHash == HashPassword(UserName, password ?? "");
            return Result.Success;
        }

        public Result Login(HttpSessionState session)
        {
            // With no session given, the current HTTP context's session is used.
            if (session == null)
                session = HttpContext.Current.Session;
            // The recorded Windows name is the identity of the running process or thread. The time
            // uses the "s" format (year-month-dayThour:minute:second), so stored times sort
            // correctly as text.
            UsersDefaultProvider.Execute("INSERT INTO UserSessions (UserName, SessionId, WindowsName, LoginTime) VALUES (@p0, @p1, @p2, @p3)",
                UserName, session.SessionID, WindowsIdentity.GetCurrent().Name, DateTime.Now.ToString("s"));
            ServerApplication.LogEntry("AccessUser.Login", ResultSeverity.Info, 0, string.Format("User {0} logged in, session {1}", UserName, session.SessionID));
            return Result.Success;
        }

        public Result Logout(WindowsIdentity identity, string sessionId, bool force = false)
        {
            // Only rows for this user and session that are still open get a logout time, so a
            // repeated logout changes nothing.
            UsersDefaultProvider.Execute("UPDATE UserSessions SET LogoutTime = @p0 WHERE UserName = @p1 AND SessionId = @p2 AND LogoutTime IS NULL",
                DateTime.Now.ToString("s"), UserName, sessionId);
            UserSecurityService.ExitUserSecurityContext();
            ServerApplication.LogEntry("AccessUser.Logout", ResultSeverity.Info, 0, string.Format("User {0} logged out, session {1}", UserName, sessionId));
            return Result.Success;
        }

        public Result LogoutSession(WindowsIdentity identity, HttpSessionState session)
        {
            // Delegates to Logout with force set to true.
            return Logout(identity, session.SessionID, true);
        }

        /// <summary>A session is valid while it is the user's latest login.</summary>
        public Result IsSessionValidForUser(string sessionId, string windowsName, out bool isValid)
        {
            // Takes the user's newest login row by Id, using SQLite's LIMIT syntax.
            DataTable t = UsersDefaultProvider.Query("SELECT SessionId FROM UserSessions WHERE UserName = @p0 ORDER BY Id DESC LIMIT 1", UserName);
            // A user with no logins counts as valid. Otherwise the session must be the latest one:
            // with rows for session A and then B, A is invalid and B is valid.
            isValid = t.Rows.Count == 0 || (string)t.Rows[0]["SessionId"] == sessionId;
            return Result.Success;
        }

        public Result GetWindowsNameForValidUser(ref string windowsName)
        {
            windowsName = m_WindowsName ?? string.Empty;
            return Result.Success;
        }

        public bool HasAccess(int accessId)
        {
            // Access is granted when at least one UserAccess row pairs this user name with the id.
            return UsersDefaultProvider.Query("SELECT 1 FROM UserAccess WHERE UserName = @p0 AND AccessId = @p1", UserName, accessId).Rows.Count > 0;
        }
    }
}
