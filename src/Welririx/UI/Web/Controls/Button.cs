using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>A plain button for the client's scripts: input type="button" with its text.</summary>
    public class Button : WebControl
    {
        public Button() : base(HtmlTextWriterTag.Input) { }

        public string Text { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            base.AddAttributesToRender(writer);
        }
    }
}
