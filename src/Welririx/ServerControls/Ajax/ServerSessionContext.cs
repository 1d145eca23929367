/*
 * Binds a SessionEnvelope to the current HTTP request through HttpContext.Items: Enter stores a
 * new context, Current finds it, and Exit removes it and hands back its envelope. While entered,
 * the context acts as the page, so each command an applet adds is turned into script text and
 * appended to the envelope.
 */
using System.Web;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Controls;

namespace Welririx.ServerControls.Ajax
{
    /// <summary>The envelope of the current request, as the page its applets add commands to.</summary>
    public class ServerSessionContext : IWelririxPage
    {
        /// <summary>
        /// Captured at construction, so GetContext and CurrentUser refer to the request that called
        /// Enter.
        /// </summary>
        private readonly HttpContext m_Context = HttpContext.Current;

        private ServerSessionContext(SessionEnvelope envelope)
        {
            Envelope = envelope;
        }

        public SessionEnvelope Envelope { get; private set; }

        public static ServerSessionContext Current
        {
            // Null when Enter has not run for this request, or after Exit.
            get { return HttpContext.Current.Items[typeof(ServerSessionContext)] as ServerSessionContext; }
        }

        public static void Enter(SessionEnvelope envelope)
        {
            HttpContext.Current.Items[typeof(ServerSessionContext)] = new ServerSessionContext(envelope ?? new SessionEnvelope());
        }

        /// <summary>Leaves the context; gives its envelope as the answer.</summary>
        public static SessionEnvelope Exit()
        {
            var current = Current;
            HttpContext.Current.Items.Remove(typeof(ServerSessionContext));
            return current == null ? null : current.Envelope;
        }

        public IAccessUser CurrentUser
        {
            get { return m_Context.Session[SessionConstants.CurrentUser] as IAccessUser; }
        }

        public Result AddCommand(Command cmd)
        {
            // Page-dependent commands get this context before ToScript is called.
            var dependant = cmd as IPageDependantCommand;
            if (dependant != null)
                dependant.DependentPage = this;
            Envelope.Commands.Add(cmd.ToScript());
            return Result.Success;
        }

        public HttpContext GetContext()
        {
            return m_Context;
        }
    }
}
