using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls
{
    /// <summary>The base of the Welririx pages.</summary>
    public class Page : System.Web.UI.Page
    {
        [Browsable(false)]
        public IAccessUser CurrentUser
        {
            get { return (IAccessUser)Session[SessionConstants.CurrentUser]; }
        }

        [Browsable(false)]
        public string BasePath { get { return UserSessionDefaultPath(Session, Context); } }

        /// <summary>The path of the client scripts and styles of this application.</summary>
        public static string UserSessionDefaultPath(HttpSessionState session, HttpContext context)
        {
            string path = context.Request.ApplicationPath;
            return (path.EndsWith("/") ? path : path + "/") + "aspnet_client/";
        }
    }
}
