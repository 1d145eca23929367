/*
 * Handles the login form. It picks the data provider named in the form, or else the first
 * configured one, loads the user by name and checks the password. On success it logs the user into
 * the HTTP session, makes them the current security user and shows the home page.
 */
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.UI.Web.Controls;

namespace Welririx.Login
{
    /// <summary>The login view and the check of the user name and password it sends.</summary>
    public class LoginApplet : VisualApplet
    {
        public const string View = "Login.aspx";

        /// <summary>Shows the login view.</summary>
        public Result InitView(object reason = null, object windowsUser = null)
        {
            return AddCommand(new CmdNavigateView(View, Moniker, Id, null));
        }

        /// <summary>Logs in the user of the form's UserNameField and PasswordField, then shows the home page.</summary>
        public Result AttemptLogin()
        {
            CDBProvider provider = null;
            IAccessUser user = null;
            string userName = GetDataValue("UserNameField");
            Result res = ServerApplication.GetProvider(GetDataValue("ProviderField") ?? ServerApplication.SysConfig.GetProviderNames().FirstOrDefault(), ref provider);
            if (res.IsSuccess)
                res = ServerApplication.NewUserComponent(provider, ref user);
            if (res.HasFailed)
                return res;

            bool success = false;
            user.UserName = userName;
            res = user.Load();
            // An unknown user name gives NoDataFound, so the password is not checked, success
            // stays false, and the answer is the same as for a wrong password.
            if (res.IsSuccess && !res.IsNoDataFound)
                res = user.ComparePassword(GetDataValue("PasswordField"), ref success);
            if (res.HasFailed)
                return res;
            if (!success)
                return new Result(ApplicationError.LOGIN_FAILED, ResultSeverity.Error, string.Format("Invalid user name or password for '{0}'", userName));

            var session = Page.GetContext().Session;
            res = user.Login(session);
            if (res.HasFailed)
                return res;
            // The user is stored in the session and entered as the current user only after Login
            // has succeeded.
            session[SessionConstants.CurrentUser] = user;
            UserSecurityService.EnterUserSecurityContext(user);
            return CallEventProc(null, "Welririx.Home.HomePageApplet", "InitView", null, null, Page, null);
        }
    }
}
