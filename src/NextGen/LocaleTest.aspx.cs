/*
 * Writes a script block into the page that sets window.locale to the current culture's display
 * name, window.provider to an HTML list of configured provider names, and window.user to the
 * JavaScript-encoded name of the current Windows identity.
 */
using System;
using System.Security.Principal;
using System.Web;
using Welririx.UI.Web.Controls;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using System.Globalization;
using System.Resources;
using System.Security.Permissions;


namespace NextGen
{
	/// <summary>
	/// Summary description for LocaleTest.
	/// </summary>
	public class LocaleTest : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Literal literal;

		protected void Page_Load(object sender, System.EventArgs e)
		{
            Welririx.Core.ConfigurationNew.Derived.Welririx8.ProvidersConfigElement providers = ServerApplication.SysConfig.Config.Providers;
            string debugTxt = "";
            if (providers == null)
            {
                debugTxt = "No Providers Defined.";
            }
            else
            {
                debugTxt = "Providers:";
                bool hasProviders = false;
                // With providers A and B this builds "Providers:<br />&nbsp;&nbsp; A, <br
                // />&nbsp;&nbsp; B"; the comma goes before every name except the first.
                foreach (var provider in providers.Providers)
                {
                    if (hasProviders)
                    {
                        debugTxt += ", ";
                    }
                    hasProviders = true;
                    debugTxt += string.Format("<br />&nbsp;&nbsp; {0}", provider.Name);
                }
                // A providers element with an empty list produces the same text as a missing one.
                if (!hasProviders)
                {
                    debugTxt = "No Providers Defined.";
                }
            }

            //Escape the user name for the script, XA returns an exception about invalid chars 
            //if it has not been escaped.
            //if user is null then is an error, returns an empty string instead
            {
                var name = WindowsIdentity.GetCurrent().Name;
                // A blank or whitespace-only name becomes the empty string before encoding.
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = string.Empty;
                }

                this.literal.Text = string.Format("<script>window.locale = '{0}'; window.provider ='{1}'; window.user ='{2}';</script>",
                    CultureInfo.CurrentCulture.DisplayName, debugTxt, HttpUtility.JavaScriptStringEncode(name));
            }
		}
	}
}
