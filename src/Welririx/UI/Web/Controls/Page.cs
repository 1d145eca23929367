using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls
{
    /// <summary>The base of the Welririx pages: the user, the client's paths and the commands the page sends.</summary>
    public class Page : System.Web.UI.Page, IWelririxPage
    {
        private CommandContainer m_Commands;

        /// <summary>Whether the page goes on to show its own content.</summary>
        public bool Proceed { get; set; } = true;

        protected bool m_HasMenu;

        [Browsable(false)]
        public IAccessUser CurrentUser
        {
            get { return (IAccessUser)Session[SessionConstants.CurrentUser]; }
        }

        [Browsable(false)]
        public string BasePath { get { return UserSessionDefaultPath(Session, Context); } }

        public HttpContext GetContext()
        {
            return Context;
        }

        public Result AddCommand(Command cmd)
        {
            if (m_Commands == null)
            {
                m_Commands = new CommandContainer();
                (Form ?? (System.Web.UI.Control)this).Controls.Add(m_Commands);
            }
            var dependant = cmd as IPageDependantCommand;
            if (dependant != null)
                dependant.DependentPage = this;
            return m_Commands.Add(cmd);
        }

        /// <summary>The path of the client scripts and styles of this application.</summary>
        public static string UserSessionDefaultPath(HttpSessionState session, HttpContext context)
        {
            string path = context.Request.ApplicationPath;
            return (path.EndsWith("/") ? path : path + "/") + "aspnet_client/";
        }

        /// <summary>Tells the client which component moniker a control of the form is bound to.</summary>
        public static Result RegisterComponentMoniker(HtmlForm form, string name, string moniker)
        {
            form.Controls.Add(new HiddenField { ID = name + "_moniker", Value = moniker });
            return Result.Success;
        }
    }
}
