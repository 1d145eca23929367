/*
 * Logs on with the given Windows credentials and impersonates the resulting token on the calling
 * thread. The context is kept in a thread-static field until RevertBackToSelf undoes it. Both
 * calls must run on the same thread, because each thread sees only its own s_Context.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Welririx.Core
{
    /// <summary>
    /// Runs the current thread as another Windows user (the network access user) until RevertBackToSelf.
    /// </summary>
    public static class Impersonation
    {
        /// <summary>
        /// With a new-credentials logon, the thread keeps its local identity and uses the given
        /// credentials only for outbound network access.
        /// </summary>
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        /// <summary>
        /// Thread-static, so impersonations on different request threads do not overwrite each
        /// other.
        /// </summary>
        [ThreadStatic]
        private static WindowsImpersonationContext s_Context;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int type, int provider, out IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public static Result LogonAsUser(string domain, string user, string password)
        {
            string who = "Unable to log on as " + domain + "\\" + user + ": ";
            // On a platform that is not Windows NT, this returns an error instead of calling into
            // advapi32.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return new Result(0, ResultSeverity.Error, who + "there is no Windows logon on this machine.");

            IntPtr token;
            // On failure, the last Win32 error is turned into its system message, which is
            // appended to the result text.
            if (!LogonUser(user, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token))
                return new Result(0, ResultSeverity.Error, who + new Win32Exception(Marshal.GetLastWin32Error()).Message);
            try
            {
                s_Context = WindowsIdentity.Impersonate(token);
            }
            finally
            {
                // Closing the logon handle here does not end the impersonation, and it keeps each
                // logon from holding on to a handle.
                CloseHandle(token);
            }
            return Result.Success;
        }

        public static Result RevertBackToSelf()
        {
            // Does nothing when no impersonation is active, so it may be called more than once.
            if (s_Context != null)
            {
                s_Context.Undo();
                s_Context = null;
            }
            return Result.Success;
        }
    }
}
