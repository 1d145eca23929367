/*
 * Page with no load logic; InitializeComponent, run from OnInit before base initialization, sets
 * the control ID and attaches the empty Page_Load.
 */
using System;
using Welririx.UI.Web;

namespace Welririx.UI.Web
{
    public class ChoicePage : Welririx.UI.Web.Controls.Page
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
            ID = "a";
            Load += new System.EventHandler(Page_Load);
        }
    }
}
