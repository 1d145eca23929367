using System.Linq;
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

        /// <summary>Starts the applet for the moniker, or the one the AppletContainer setting names for the tab id, with the page's parameters.</summary>
        public Result LaunchPage(string monk, string tabid, string[] appletParams)
        {
            if (!string.IsNullOrEmpty(tabid))
            {
                var applet = ServerApplication.SysConfig.Config.AppletContainer.Applets.FirstOrDefault(a => a.Key == tabid);
                if (applet == null)
                    return new Result(ApplicationError.APPLET_NOT_FOUND, ResultSeverity.Error, "Unknown applet type " + tabid);
                monk = applet.Moniker;
            }
            return CallEventProc(null, monk, "InitView", null, null, Page, null, appletParams);
        }
    }
}
