/*
 * Comment-editing page that wires Page_Load in OnInit and disables the comment editor when the
 * query string carries a readonly key.
 */
using System;
using Welririx.Core;
using Welririx.UI.Web;


namespace Welririx.Core.UI.Web
{
    public class Comments : Welririx.UI.Web.Controls.Page
    {
        protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
        protected Welririx.UI.Web.Controls.Button button1;
        protected Welririx.UI.Web.Controls.HTMLComments CommentEdit;


        private void Page_Load(object sender, EventArgs e)
        {
            // Any value, even "readonly=false", disables the editor; only a missing key leaves it
            // enabled.
            if (Request.QueryString["readonly"] != null)
            {
                CommentEdit.Enabled = false;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
