/*
 * Logs in, when auto login is allowed, the user whose Windows name matches the current Windows
 * identity. It searches the providers in configured order and keeps the matching user in the
 * session. The return value is the last step's result, and loggedIn tells whether a login took
 * place.
 */
using System.Security.Principal;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.UI.Web
{
    public static class PageUtils
    {
        /// <summary>
        /// With AllowAutoLogin on, logs in the user whose Windows name is the current identity's, of the first
        /// provider that has one, and keeps it in the session.
        /// </summary>
        public static Result AttemptAutoLogin(HttpSessionState session, out bool loggedIn)
        {
            loggedIn = false;
            // With auto login off nothing is tried: the result is Success and loggedIn stays
            // false.
            if (!ServerApplication.SysConfig.AllowAutoLogin)
                return Result.Success;

            foreach (string name in ServerApplication.SysConfig.GetProviderNames())
            {
                CDBProvider provider = null;
                IAccessUser user = null;
                Result res = ServerApplication.GetProvider(name, ref provider);
                if (res.IsSuccess)
                    res = ServerApplication.NewUserComponent(provider, ref user);
                if (res.IsSuccess)
                    res = ((AccessUser)user).LoadByWindowsName(WindowsIdentity.GetCurrent().Name);
                // A failure while getting the provider, creating the user or loading it ends the
                // search with that result, and later providers are not tried.
                if (res.HasFailed)
                    return res;
                // When this provider has no such user, the search moves to the next one. When it
                // has one, the login result is returned whether or not it succeeded.
                if (!res.IsNoDataFound)
                {
                    res = user.Login(session);
                    if (res.IsSuccess)
                    {
                        session[SessionConstants.CurrentUser] = user;
                        loggedIn = true;
                    }
                    return res;
                }
            }
            return Result.Success;
        }
    }
}
