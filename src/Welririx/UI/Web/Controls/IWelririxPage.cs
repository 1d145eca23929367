using System.Web;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls
{
    /// <summary>What an applet sees of the page that runs it: the user, the request and the commands sent back.</summary>
    public interface IWelririxPage
    {
        IAccessUser CurrentUser { get; }
        Result AddCommand(Command cmd);
        HttpContext GetContext();
    }
}
