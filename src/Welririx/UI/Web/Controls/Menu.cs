using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>The menu's place in the page; the client's menu script fills it.</summary>
    public class Menu : WebControl
    {
        public Menu() : base(HtmlTextWriterTag.Div) { }
    }
}
