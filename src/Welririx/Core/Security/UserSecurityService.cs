/*
 * Keeps the current access user for each request. Inside an HTTP request the user lives in
 * HttpContext.Items; outside one it lives in a thread-static field, so each thread has its own.
 * Enter sets the user and Exit clears it to null.
 */
using System;
using System.Web;
using Welririx.Core.AccessControl;

namespace Welririx.Core.Security
{
    /// <summary>The user whose security context the current request runs in.</summary>
    public static class UserSecurityService
    {
        private const string ContextKey = "Welririx.UserSecurityContext";

        [ThreadStatic]
        private static IAccessUser t_User;

        public static IAccessUser CurrentUser
        {
            // A read must happen in the same kind of context as the write: a user entered outside
            // a request is not seen inside one.
            get { return HttpContext.Current != null ? (IAccessUser)HttpContext.Current.Items[ContextKey] : t_User; }
            private set
            {
                if (HttpContext.Current != null)
                    HttpContext.Current.Items[ContextKey] = value;
                else
                    t_User = value;
            }
        }

        public static bool IsCurrentUserAvailable { get { return CurrentUser != null; } }

        public static void EnterUserSecurityContext(IAccessUser user)
        {
            CurrentUser = user;
        }

        public static void ExitUserSecurityContext()
        {
            CurrentUser = null;
        }
    }

    /// <summary>The Windows (here: operating system) identity the server runs as.</summary>
    public static class Identity
    {
        /// <summary>
        /// GetCurrent builds a new WindowsIdentity on each read, so IsAnonymous fetches a fresh one
        /// every time.
        /// </summary>
        public static System.Security.Principal.WindowsIdentity CurrentUser { get { return System.Security.Principal.WindowsIdentity.GetCurrent(); } }
        public static bool IsAnonymous { get { return CurrentUser.IsAnonymous; } }
    }
}
