/*
 * Turns server-side decisions into JavaScript calls on the client's cblock object. Each Command
 * renders as one line, cblock.name(arguments), with every argument serialized as JSON. A
 * CommandContainer collects the commands of one answer and writes them into a single script
 * element, with delayed commands after immediate ones. Subclasses either fix the name and
 * arguments in their constructor, override Arguments to build them at render time, or override
 * ToScript to write their own text. IPageDependantCommand lets Page.AddCommand hand a command the
 * page it was sent from before it renders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.UI.Web.Storage;

namespace Welririx.UI.Web.Controls
{
    /// <summary>A command for the client: one line of the page's command script, cblock.name(arguments).</summary>
    public class Command : WebControl
    {
        private readonly string m_Function;
        private readonly object[] m_Arguments;

        /// <summary>
        /// The arguments array is kept as given; a call with only a name leaves it empty, so new
        /// Command("finish") renders as cblock.finish();.
        /// </summary>
        public Command(string function, params object[] arguments)
        {
            m_Function = function;
            m_Arguments = arguments;
        }

        public bool OnPostBack { get; set; }

        /// <summary>
        /// Subclasses override this to compute the arguments when the script is built rather than
        /// when the command is made, as CmdNavigateView does with the page's path.
        /// </summary>
        protected virtual object[] Arguments { get { return m_Arguments; } }

        public virtual string ToScript()
        {
            var json = new JavaScriptSerializer();
            // Each argument becomes JSON, so strings are quoted and escaped and bools become true
            // or false: new Command("setStatus", "Saved") gives cblock.setStatus("Saved");.
            return string.Format("cblock.{0}({1});", m_Function, string.Join(", ", Arguments.Select(a => json.Serialize(a))));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine(ToScript());
        }
    }

    /// <summary>The commands of one answer, rendered as one script.</summary>
    public class CommandContainer : WebControl
    {
        /// <summary>
        /// Commands added as immediate land here in call order; m_Delayed is filled only through
        /// Add.
        /// </summary>
        public List<Command> Items = new List<Command>();
        private readonly List<Command> m_Delayed = new List<Command>();

        public bool OnPostback { get; set; }

        /// <summary>Adds a command; one that is not immediate runs after all the others.</summary>
        public Result Add(Command cmd, bool immediate = true)
        {
            (immediate ? Items : m_Delayed).Add(cmd);
            return Result.Success;
        }

        /// <summary>Runs the action with the given view as the view of the request.</summary>
        public T RunWithinView<T>(string viewId, System.Func<T> action)
        {
            // The previous view is restored in finally, so nested calls unwind correctly and an
            // exception from the action still restores the outer view.
            string previous = LocalStorage.Storage.ViewId;
            LocalStorage.Storage.ViewId = viewId;
            try
            {
                return action();
            }
            finally
            {
                LocalStorage.Storage.ViewId = previous;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteLine("<script type=\"text/javascript\">");
            // Immediate commands render first in the order they were added, then every delayed
            // one, all inside the same script element.
            foreach (var cmd in Items.Concat(m_Delayed))
                cmd.RenderControl(writer);
            writer.WriteLine("</script>");
        }
    }

    /// <summary>A command after which the window closes.</summary>
    public interface ICloseWindowCommand { }

    /// <summary>A command that needs the page it is sent from.</summary>
    public interface IPageDependantCommand
    {
        IWelririxPage DependentPage { get; set; }
    }

    public class CmdRenderScript : Command
    {
        private readonly string m_Script;
        /// <summary>
        /// The null function name is never used because ToScript is overridden; the script is
        /// written as given, with no semicolon added.
        /// </summary>
        public CmdRenderScript(string script) : base(null) { m_Script = script; }
        public override string ToScript() { return m_Script; }
    }

    /// <summary>
    /// Renders exactly like CmdRenderScript; it differs only in its type.
    /// </summary>
    public class CmdRenderViewIndependentScript : CmdRenderScript
    {
        public CmdRenderViewIndependentScript(string script) : base(script) { }
    }

    public class CmdNavigateView : Command, IPageDependantCommand
    {
        public CmdNavigateView(string view, string moniker, string appletId, string viewId) : base("navigateView")
        {
            View = view;
            Moniker = moniker;
            AppletID = appletId;
            ViewId = viewId;
        }

        public string View { get; private set; }
        public string Moniker { get; private set; }
        public string AppletID { get; private set; }
        public string ViewId { get; private set; }
        public bool IsOpenWindowOverride { get; set; }
        public IWelririxPage DependentPage { get; set; }

        public void ClearViewAndOverrides()
        {
            ViewId = null;
            IsOpenWindowOverride = false;
        }

        /// <summary>
        /// Built at render time so that DependentPage, which Page.AddCommand sets after
        /// construction, can prefix the view.
        /// </summary>
        protected override object[] Arguments
        {
            get
            {
                // The application path loses any trailing slash and gains exactly one: "/app"
                // gives "/app/", and "/" gives "/". Without a dependent page the prefix is empty.
                string path = DependentPage == null ? "" : DependentPage.GetContext().Request.ApplicationPath.TrimEnd('/') + "/";
                // A view holding "://" or starting with "/" passes unchanged; otherwise it is
                // prefixed, so "Edit.aspx" under "/app" becomes "/app/Edit.aspx". View must not be
                // null, since Contains is called on it.
                return new object[] { View.Contains("://") || View.StartsWith("/") ? View : path + View, Moniker, AppletID, ViewId, IsOpenWindowOverride };
            }
        }
    }

    public class CmdOpenWindow : Command
    {
        /// <summary>
        /// The values go both to the script's arguments and to the read-only properties, so the
        /// script always carries the constructor's values.
        /// </summary>
        public CmdOpenWindow(string url, string moniker, string appletId) : base("openWindow", url, moniker, appletId)
        {
            URL = url;
            Moniker = moniker;
            AppletID = appletId;
        }

        public string URL { get; private set; }
        public string Moniker { get; private set; }
        public string AppletID { get; private set; }
    }

    public class CmdShowErrorMessage : Command
    {
        public CmdShowErrorMessage(string title, string message) : base("showErrorMessage", title, message) { }
    }

    public class CmdShowMessageBox : Command
    {
        public enum MessageBoxType { Info, Warning, Error, Question }

        /// <summary>
        /// The box type is sent as its enum name, for example "Warning".
        /// </summary>
        public CmdShowMessageBox(MessageBoxType type, string title, string message, string callback, int width, int height, bool modal, string applet)
            : base("showMessageBox", type.ToString(), title, message, callback, width, height, modal, applet) { }
    }

    public class CmdSetStatus : Command
    {
        public CmdSetStatus(string status) : base("setStatus", status) { }
    }

    public class CmdSetControlValue : Command
    {
        public CmdSetControlValue(string id, string value) : base("setControlValue", id, value) { }
    }

    public class CmdSetFocus : Command
    {
        public CmdSetFocus(string id) : base("setFocus", id) { }
    }

    public class CmdFinish : Command
    {
        public CmdFinish() : base("finish") { }
    }

    public class CmdShowUserWarnings : Command
    {
        public CmdShowUserWarnings() : base("showUserWarnings") { }
    }

    public class CmdRunCloseDelegate : Command
    {
        public CmdRunCloseDelegate() : base("runCloseDelegate") { }
    }

    public class CmdCloseTaskView : Command, ICloseWindowCommand
    {
        public CmdCloseTaskView() : base("closeTaskView") { }
    }

    public class CmdTreeCommand : Command
    {
        public CmdTreeCommand(string function, params object[] arguments) : base(function, arguments) { }
    }

    public class CmdAddModuleSettingsCommands : CmdTreeCommand
    {
        public CmdAddModuleSettingsCommands() : base("addModuleSettingsCommands") { }
    }

    /// <summary>The tree commands of one answer, sent together.</summary>
    public class CmdMultipleTreeCommands : Command
    {
        /// <summary>
        /// Holds only tree commands; this command's own function name is never rendered.
        /// </summary>
        private readonly List<CmdTreeCommand> m_Commands = new List<CmdTreeCommand>();

        public CmdMultipleTreeCommands() : base(null) { }

        public void Add(CmdTreeCommand cmd)
        {
            m_Commands.Add(cmd);
        }

        public override string ToScript()
        {
            // Joins each tree command's script with newlines; an empty list renders as an empty
            // string.
            return string.Join("\n", m_Commands.Select(c => c.ToScript()));
        }
    }

    public class CmdDownloadAttachment : Command
    {
        public CmdDownloadAttachment() : base("downloadAttachment") { }

        public string FileName { get; set; }
        public bool ShowOpenSaveDialog { get; set; }
        public string Data { get; set; }
        public string ContentType { get; set; }

        protected override object[] Arguments
        {
            // The client receives the values in this order, FileName, ContentType,
            // ShowOpenSaveDialog, Data, which is not the order the properties are declared in.
            get { return new object[] { FileName, ContentType, ShowOpenSaveDialog, Data }; }
        }
    }
}
