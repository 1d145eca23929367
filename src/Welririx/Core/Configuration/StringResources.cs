using System.Globalization;
using System.Resources;

namespace Welririx.Core.Configuration
{
    /// <summary>The application's localized strings (Strings.resx beside this file).</summary>
    public class StringResources
    {
        public static readonly ResourceManager Resources =
            new ResourceManager("NextGen.Welririx.Core.Configuration.Strings", typeof(StringResources).Assembly);

        /// <summary>Sets the text to the string of that key; NoDataFound, with the text unchanged, when there is none.</summary>
        public Result LoadLocalString(ref string text, CultureInfo culture, string key)
        {
            string value = Resources.GetString(key, culture);
            if (value == null)
                return Result.NoDataFound;
            text = value;
            return Result.Success;
        }
    }
}
