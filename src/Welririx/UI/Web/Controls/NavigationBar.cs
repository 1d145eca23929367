using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>The navigation bar's place in the page; the client's scripts fill it.</summary>
    public class NavigationBar : WebControl
    {
        public NavigationBar() : base(HtmlTextWriterTag.Div) { }
    }
}
