using System;

namespace Welririx.Core.Configuration
{
    /// <summary>The application's localized strings.</summary>
    public class StringResources
    {
        private readonly string m_WebPath;

        public StringResources(string webPath)
        {
            m_WebPath = webPath;
        }

        public Result LoadLocalString(ref string text, object culture, string key)
        {
            throw new NotSupportedException("Localized strings: issue 5");
        }
    }
}
