/*
 * Page with no load logic; OnInit only attaches the empty Page_Load handler before base
 * initialization runs.
 */
using System;

namespace Welririx.Core.UI.Web
{
    public class Header : System.Web.UI.Page
    {
        private void Page_Load(object sender, EventArgs e)
        {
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
