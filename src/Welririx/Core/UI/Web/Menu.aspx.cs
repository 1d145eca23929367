/*
 * Injects the menu page's scripts and stylesheets into the page header, choosing plain or minified
 * bundles by runtime mode and adding a theme from the user's preferences or the configured
 * default. Page_Load records whether the raw URL asks for the menu.
 */
using System;
using Welririx.UI.Web;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;


namespace Welririx.Core.UI.Web
{
    public class Menu : Welririx.UI.Web.Controls.Page
    {
        protected Table MenuTbl;
        protected Welririx.UI.Web.Controls.Menu MenuCtrl;
        private void Page_Load(object sender, EventArgs e)
        {
            // The match is a case-insensitive substring test, so "ShowMenu=TRUE" anywhere in the
            // raw URL counts.
            m_HasMenu = Request.RawUrl.ToLower().Contains("showmenu=true");
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Only Debug mode gets unminified files; every other runtime mode gets the .min
            // versions.
            var debugMode = ServerApplication.SysConfig.RuntimeMode == Welririx8Config.RuntimeModes.Debug;

            if (debugMode)
            {
                AddScript("menuCombined.js");
            }
            else
            {
                AddScript("menuCombined.min.js");
            }

            if (debugMode)
            {
                AddScript("dorverenControlsCombined.js");
            }
            else
            {
                AddScript("dorverenControlsCombined.min.js");
            }

            // Each Add call inserts at position 0, so the header ends up in reverse call order:
            // theme.js, theme.css, menuCombined css, dorverenControlsCombined css, jquery.js,
            // jquery-ui.custom.js, dorverenControlsCombined js, menuCombined js; adding jquery.js
            // after jquery-ui.custom.js is what puts it first.
            AddScript("jquery-ui.custom.js");
            AddScript("jquery.js");            

            if (debugMode)
            {
                AddStyle("dorverenControlsCombined.css");
                AddStyle("menuCombined.css");
            }
            else
            {
                AddStyle("dorverenControlsCombined.min.css");
                AddStyle("menuCombined.min.css");
            }

            string theme = string.Empty;
            if (CurrentUser != null)
            {
                theme = CurrentUser.Preferences.Theme;
            }

            // If no preferences default then use the one defined at configuration
            if (string.IsNullOrWhiteSpace(theme))
            {
                var themes = ServerApplication.SysConfig.Config.RuntimeFlags.Themes;
                if (themes != null)
                {
                    var defaultTheme = themes.DefaultTheme;
                    if (!string.IsNullOrWhiteSpace(defaultTheme))
                    {
                        theme = themes.GetDefaultTheme().Package;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(theme))
            {
                AddStyle(theme + ".css");
                AddScript(theme + ".js");
            }
        }

        private void AddScript(string name)
        {
            var script = new System.Web.UI.HtmlControls.HtmlGenericControl("script");

            script.Attributes["type"] = "text/javascript";
            script.Attributes["src"] = BasePath + name;
            Page.Header.Controls.AddAt(0, script);
        }

        private void AddStyle(string name)
        {
            var style = new System.Web.UI.HtmlControls.HtmlGenericControl("link");

            style.Attributes["rel"] = "stylesheet";
            style.Attributes["href"] = BasePath + name;
            Page.Header.Controls.AddAt(0, style);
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
