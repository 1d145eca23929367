using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

using Welririx.UI.Web.Storage;
using Welririx.Core;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.Services;
using Welririx.Core.AccessControl;


namespace Welririx.UI.Web
{
    /// <summary>
    /// Summary description for Global.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Name of session key to place in httpapplication object for the name of the item
        /// that failed to load during initialization.  If this item is found during session startup,
        /// an error screen will be displayed and the welririx task loop timer will be disabled.
        /// </summary>
        public static string ApplicationErrorSpace { get { return "_WELRIRIX8_APPLICATION_ERR_SPACE_"; } }


        public Global()
        {
        }

        /// <summary>
        /// Startup failures are stored under ApplicationErrorSpace instead of thrown, so the
        /// application still starts and sessions can show the error.
        /// </summary>
        protected void Application_Start(Object sender, EventArgs e)
        {
            try
            {
                // Make sure the application path is set
                string webPath = HttpRuntime.AppDomainAppPath;

                // Initialize the dll
                Result r = ServerApplication.Initialize(webPath);
                // A failed Result is stored here, and a thrown exception is stored in the catch,
                // so the stored value can be of either type.
                if (r.HasFailed)
                    Application.Add(ApplicationErrorSpace, r);
                if (r.IsSuccess)
                    ServerApplication.LogEntry("ApplicationStart", ResultSeverity.Info, 0, "Successfully finished initializing Welririx8");

                // This runs after a failed Result too, but not after an exception from Initialize.
                LocalStorage.Storage.ApplicationStart();
            }
            catch (Exception ex)
            {
                Application.Add(ApplicationErrorSpace, ex);
            }

            // These mutexes sit outside the try, so they exist even when initialization failed.
            // They are shared by all requests of this application.
            Application["configMutex"] = new Mutex();
            Application["dashboardConfigMutex"] = new Mutex();
            Application["sqlMutex"] = new Mutex();
            Application["reportMutex"] = new Mutex();
        }

        protected void Session_Start(Object sender, EventArgs e)
        {
            try
            {
                if (ServerApplication.IsLogging(ResultSeverity.Info))
                {
                    string sessionLogEntry = string.Format("Creating new session:  ID={0}, Authentication={1}", Session.SessionID, GetUserIdentityName());
                    ServerApplication.LogEntry("Global.Session_Start", ResultSeverity.Info, 0, sessionLogEntry);
                }

                //
                // flag initialization results for the 'Home' page
                // to decide on whether or not to issue the OpenConfigurationFileCommand
                //
                Result sessionInitResult = Result.Success;
                // Session initialization always records Success here.
                Session[SessionConstants.SessionInitResult] = sessionInitResult;
            }
            catch (Exception ex)
            {
                Application.Add(ApplicationErrorSpace, ex);
            }
        }

        /// <summary>
        /// Session state only becomes available after it is acquired, so the user's security
        /// context is entered here. Session is null for handlers that use no session state.
        /// </summary>
        protected void Application_PostAcquireRequestState(Object sender, EventArgs e)
        {
            if (HttpContext.Current.Session != null)
            {
                var user = (IAccessUser)Session[SessionConstants.CurrentUser];
                if (user != null)
                {
                    UserSecurityService.EnterUserSecurityContext(user);
                }
                else
                {
                    // Leaving the context here keeps a user from an earlier request on this thread
                    // out of a request that has no user in its session.
                    UserSecurityService.ExitUserSecurityContext();
                }

                if (ServerApplication.IsInitialized && ServerApplication.IsLogging(ResultSeverity.Info))
                {
                    var requestLogEntry = new StringBuilder("HTTP Request: ");
                    // Request.Params includes cookies, so the session cookie's value is logged
                    // when it is present.
                    if (Request.Params["ASP.NET_SessionId"] != null)
                        requestLogEntry.AppendFormat("SessionID={0}, ", Request.Params["ASP.NET_SessionId"]);

                    requestLogEntry.AppendFormat("Authentication={0}, ", GetUserIdentityName());
                    requestLogEntry.AppendFormat("Requested Resource={0}", Request.Url.PathAndQuery);

                    ServerApplication.LogEntry("Global.Application_BeginRequest", ResultSeverity.Info, 0, requestLogEntry.ToString());
                }

                // RequestStart only runs for requests with a session, while RequestEnd in
                // Application_EndRequest runs for every request.
                LocalStorage.Storage.RequestStart();
            }
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            if (Request != null && Request.Url != null)
            {
                // These two endpoints get read-only session state, so their concurrent calls for
                // one session do not wait on the exclusive session lock. The validity check below
                // is also skipped for them.
                if (Request.Url.AbsolutePath.Contains("UIServerEndPoint.asmx/ProcessRequestAsync") ||
                    Request.Url.AbsolutePath.Contains("AutoCompleteService.asmx"))
                {
                    Context.SetSessionStateBehavior(SessionStateBehavior.ReadOnly);
                }
            }
        }

        protected void Application_PreRequestHandlerExecute(Object sender, EventArgs e)
        {
            try
            {
                // The check writes a flag into the session, so it only runs when the session can
                // be written.
                if (HttpContext.Current.Session != null
                    && !HttpContext.Current.Session.IsReadOnly)
                {
                    CheckForValidSession();
                }
            }
            catch (Exception ex)
            {
                ServerApplication.LogEntry("Global_ApplicationPreRequest", ResultSeverity.Critical, 1,
                                               "Exception occurred" + ex.Message + ex.StackTrace);
                // The original stack trace is logged first, because rethrowing with "throw ex"
                // starts the trace at this method.
                throw ex;
            }
        }

        /// <summary>
        /// Check to see if the current session is valid (i.e. current session is the same as the most recently logged in session).
        /// If the session is not valid, it is flagged as invalid in the session state.
        /// </summary>
        private void CheckForValidSession()
        {
            bool isValid;
            WindowsIdentity wi = WindowsIdentity.GetCurrent();

            IAccessUser iu = Session[SessionConstants.CurrentUser] as IAccessUser;
            if (iu != null)
            {
                // The flag is set only when the check succeeds and reports the session invalid,
                // and nothing here clears it. NewView reads it on its next load.
                Result r = iu.IsSessionValidForUser(Session.SessionID, wi.Name, out isValid);
                if (r.IsSuccess && isValid == false)
                {
                    Session["InvalidSession"] = true;
                }
            }
        }

        protected void Application_AcquireRequestState(Object sender, EventArgs e)
        {
        }

        protected void Application_EndRequest(Object sender, EventArgs e)
        {
            // Both EndRequest and Error leave the security context, so a pooled thread does not
            // carry the user into the next request.
            UserSecurityService.ExitUserSecurityContext();
            LocalStorage.Storage.RequestEnd();
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
            UserSecurityService.ExitUserSecurityContext();
        }

        /// <summary>
        /// Session_End is raised only for in-process session state.
        /// </summary>
        protected void Session_End(Object sender, EventArgs e)
        {
            // Clean session database mappings if needed
            IAccessUser user = (IAccessUser)Session[SessionConstants.CurrentUser];

            if (user != null)
            {
                // The user's database session values are removed before the session is logged out
                // below.
                SessionUtils.DeleteAllDatabaseSessionValues(Session, user);
            }

            if (ServerApplication.IsLogging(ResultSeverity.Info))
            {
                if (user != null)
                {
                    string sessionLogEntry = string.Format("Expiring session:  ID={0}, Welririx user={1}", Session.SessionID, user.UserName);
                    ServerApplication.LogEntry("Global.Session_End", ResultSeverity.Success, 0, sessionLogEntry);
                }
                else
                {
                    string sessionLogEntry = string.Format("Expiring session: ID={0}", Session.SessionID);
                    ServerApplication.LogEntry("Global.Session_End", ResultSeverity.Info, 0, sessionLogEntry);
                }
            }


            if (user != null)
            {
                IAccessUserSession userSession = user as IAccessUserSession;                
                //Logout user without checking current status
                //AR#207824-Error while logging out application
                userSession.LogoutSession(WindowsIdentity.GetCurrent(), Session);
            }
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            //  We can find the failure reason for some end events, e.g.
            //  
            //  Unable to cast transparent proxy to type 'System.Web.HttpApplicationFactory'.  A common cause of this problem is an exception during application startup.  
            //  Unable to cast transparent proxy to type 'System.Web.HttpRuntime'.  A common cause of this problem is an exception during application startup.  
            //  The file '/Welririx8/backup/web.config' has been modified.
            //
            //  The web.config file gets changed when you save a form in the designer.  If this happens,
            //  the application will restart and you will lose all sessions
            //

            HttpRuntime runtime = (HttpRuntime)typeof(System.Web.HttpRuntime).InvokeMember("_theRuntime", 
                                                        BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.GetField,
                                                        null, null, null);

            if (runtime != null)
            {
                string shutDownMessage = (string)runtime.GetType().InvokeMember("_shutDownMessage", 
                                                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, 
                                                        null, runtime, null);
                string shutDownStack = (string)runtime.GetType().InvokeMember("_shutDownStack", 
                                                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, 
                                                        null, runtime, null);
                ServerApplication.LogEntry("Global.Application_End", ResultSeverity.Success, 0, 
                "Application shutting down\n" + shutDownMessage + shutDownStack);
            }

            // Local storage is shut down last, after the shutdown reason has been logged.
            LocalStorage.Storage.ApplicationEnd();
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
        }
        #endregion

        /// <summary>
        /// Return a string for the current users primary identity using the active authentication method.
        /// </summary>
        /// <returns>string for the current users primary identity using the active authentication method</returns>
        private string GetUserIdentityName()
        {
            // This is the identity of the current thread or process, which is the impersonated
            // account when impersonation is active.
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            return wi.Name;
        }
    }
}
