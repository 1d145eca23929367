using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>The comments editor: a textarea, disabled when the control is not enabled.</summary>
    public class HTMLComments : WebControl
    {
        public HTMLComments() : base(HtmlTextWriterTag.Textarea) { }
    }
}
