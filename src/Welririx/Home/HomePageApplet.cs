using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Home
{
    /// <summary>The home page, and the pages launched from it.</summary>
    public class HomePageApplet : VisualApplet
    {
        public const string View = "Home.aspx";

        /// <summary>Shows the home page, for the given dashboard when one is named.</summary>
        public Result InitView(object dashboardId = null)
        {
            return AddCommand(new CmdNavigateView(dashboardId == null ? View : View + "?dashboardId=" + dashboardId, Moniker, Id, null));
        }

        /// <summary>Starts the applet for the moniker with the page's parameters.</summary>
        public Result LaunchPage(string monk, string tabid, string[] appletParams)
        {
            return CallEventProc(null, monk, "InitView", null, null, Page, null, appletParams);
        }
    }
}
