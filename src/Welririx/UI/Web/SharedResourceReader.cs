using System.Globalization;
using Welririx.Core.Configuration;

namespace Welririx.UI.Web
{
    /// <summary>Reads the application's shared strings, formatted with the given values.</summary>
    public static class SharedResourceReader
    {
        public static string GetString(string key, params object[] args)
        {
            string text = StringResources.Resources.GetString(key) ?? key;
            return string.Format(CultureInfo.CurrentCulture, text, args);
        }
    }
}
