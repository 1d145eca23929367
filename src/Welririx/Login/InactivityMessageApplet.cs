using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Login
{
    /// <summary>Asks an inactive user whether to stay signed in.</summary>
    public class InactivityMessageApplet : VisualApplet
    {
        public Result InitView()
        {
            return AddCommand(new CmdShowMessageBox(CmdShowMessageBox.MessageBoxType.Question, "Inactivity",
                "Your session is about to expire because of inactivity. Do you want to stay signed in?", "StayActive", 400, 150, true, Id));
        }

        /// <summary>The answer to stay signed in: the request itself counts as the user's activity.</summary>
        public Result StayActive()
        {
            return Result.Success;
        }
    }
}
