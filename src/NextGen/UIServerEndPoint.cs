/*
 * Exposes an AJAX script service that runs one client session envelope through the applet manager.
 * Each method enters a server session context from the request envelope and lets AppletManager
 * process the current context. It then returns the envelope produced by exiting that context. Exit
 * is also called before any exception propagates, so a failure does not leave the context entered.
 */
using System;
using System.ComponentModel;
using Welririx.Core;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.AccessControl;
using Welririx.Core.Security;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Services;
using Welririx.ServerControls.Ajax;

namespace NextGen
{
    [WebService(Namespace = "http://welririx.com/Schemas/Welririx8/UIServerEndPoint.xsd")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [ScriptService]
    public class UIServerEndPoint : System.Web.Services.WebService
    {
        [ScriptMethod(UseHttpGet = false, ResponseFormat = ResponseFormat.Json)]
        [WebMethod(EnableSession = true)]      
        public SessionEnvelope ProcessRequest(SessionEnvelope request)
        {
            try
            {          
                ServerSessionContext.Enter(request);
                AppletManager.ProcessRequest(ServerSessionContext.Current);
            }
            catch (Exception ex)
            {
                // The context is exited before rethrowing, and an inner exception, when present,
                // is thrown in place of its wrapper.
                ServerSessionContext.Exit();
                if (ex.InnerException != null)
                    throw ex.InnerException;
                else
                    throw;
            }

            return ServerSessionContext.Exit();
        }

        [ScriptMethod(UseHttpGet = false, ResponseFormat = ResponseFormat.Json)]
        [WebMethod(EnableSession = true)]
        public SessionEnvelope ProcessRequestAsync(SessionEnvelope request)
        {
            try
            {          
                ServerSessionContext.Enter(request);
                // The processing is the same as ProcessRequest, also done synchronously; only the
                // error reporting differs.
                AppletManager.ProcessRequest(ServerSessionContext.Current);
            }
            catch (Exception ex)
            {
                ServerSessionContext.Exit();
                // A ResultException cause is rewrapped with its result text added to the message,
                // and the caught exception becomes the inner one.
                if (ex.InnerException != null && ex.InnerException is ResultException)
                    throw new Exception(ex.Message + " " + Converter.ResultToString(((ResultException)ex.InnerException).Result), ex);
                else
                    throw ex;
            }

            return ServerSessionContext.Exit();
        }
    }
}
