using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using System.Threading;

namespace Welririx.Core.UI.Web
{
    /// <summary>
    /// <para>This is a single page core page for all user interaction. When a Menu item is selected, a request to the CoreService is made which returns an html string containg the follow request parameters:
    /// <li>monk: Monkier of page to launch to be used by User Manager to restore toolbar and layout settings upon closing of page</li>
    /// <li>apid(optional): GUID of applet instantiate as the Home or Main applet of the page</li>
    /// <li>tabid(optional): Applet Type that maps to a key value in 'AppletContainer' configuration that selects the implementation of the applet to instantiate</li>
    /// <li>appletParams(optional): Parameters to be passed to the newly instantiated applet</li></para>
    /// </summary>
    public class NewView : Welririx.UI.Web.Controls.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                string monk = Request.QueryString["monk"];
                string apid = Request.QueryString["apid"];
                string tabid = Request.QueryString["tabid"];
                string appletParamsEncoded = Request.QueryString["appletParams"];
                string[] appletParams = null;
                
                Result result = Result.Success;
               
                // logged in - login continue

                bool invalidSession = false;
                // Global.CheckForValidSession sets this flag when the session is no longer the
                // user's most recent logged-in session.
                if (Page.Session["InvalidSession"] != null)
                    invalidSession = (bool)Page.Session["InvalidSession"];

                if (invalidSession == true)
                {
                    // Proceed is cleared on every branch that switches to the login view or closes
                    // the view.
                    Proceed = false;

                    string windowsUserName = ""; 
                    // Both names are read before Logout and Session.Clear, because the current
                    // user is gone from the session afterwards. They are passed on to the login
                    // view.
                    string welririxUserName = CurrentUser.UserName;
                    CurrentUser.GetWindowsNameForValidUser(ref windowsUserName);
                    CurrentUser.Logout(WindowsIdentity.GetCurrent(), Session.SessionID);
                    Session.Clear();

                    ServerApplication.LogEntry("NewView", (int)ResultSeverity.Critical, (int)ServerMessages.RedirectTologinDueToInvalidSession,
                                                "Return to Login - invalid session");
                    VisualApplet.CallEventProc(null, "Welririx.Login.LoginApplet", "InitView", null, null, this, null, 
                                                welririxUserName, windowsUserName);
                }

                else
                {

                    if (Session[SessionConstants.CurrentUser] != null)
                    {
                        if(!string.IsNullOrEmpty(appletParamsEncoded))
                        {
                            // The parameters are separated by '|', so "a|b|c" gives three. A
                            // missing or empty value leaves appletParams null.
                            appletParams = appletParamsEncoded.Split(new char[] { '|' });
                        }
                        result = VisualApplet.CallEventProc(apid, "Welririx.Home.HomePageApplet", "LaunchPage", null, null, this, null,
                                                                monk, tabid, appletParams);
                    }
                    else
                    {
                        Proceed = false;
                        ServerApplication.LogEntry("NewView", (int)ResultSeverity.Critical, (int)ServerMessages.RedirectTologinDueToLogin,
                                                "Return to Login - User no longer logged in");
                        result = VisualApplet.CallEventProc(null, "Welririx.Login.LoginApplet", "InitView", null, null, this, null);
                    }

                    // The result here comes either from launching the home page or from opening
                    // the login view.
                    if (result.HasFailed)
                    {
                        string errorMsg = SharedResourceReader.GetString("ThisViewWillClose", ServerApplication.SysConfig.AdminEmail);
                        VisualApplet.OpenErrorBox(result, errorMsg, this);
                        Proceed = false;
                        // After the error box the task view is closed. If queuing the close
                        // command fails, that failure gets its own box.
                        result = AddCommand(new CmdCloseTaskView());
                        if (result.HasFailed)
                            VisualApplet.OpenErrorBox(result, this);
                    }
                }
            }            
            catch (Exception ex)
            {
                // ThreadAbortException comes from Response.Redirect or Response.End ending the
                // request. It is not shown as an error, and the runtime rethrows it at the end of
                // this catch.
                if (!(ex is ThreadAbortException))
                {
                    VisualApplet.OpenErrorBox(ex, this);
                    Proceed = false;
                    Result result = AddCommand(new CmdCloseTaskView());
                    if (result.HasFailed)
                        VisualApplet.OpenErrorBox(result, this);
                }
            }
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The Load handler is attached before base.OnInit, so Page_Load is called when the
            // Load event fires.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
