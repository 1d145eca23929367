using System.Xml.Serialization;

namespace Welririx.Core.ConfigurationNew.Derived.IndexSearch
{
    /// <summary>The AUTOCOMPLETE configuration: where the client sends its searches and how many it gets.</summary>
    public class AutoCompleteConfig
    {
        public AutoCompleteConfig(AutoCompleteConfigElement config)
        {
            Config = config;
        }

        public AutoCompleteConfigElement Config { get; private set; }
    }

    public class AutoCompleteConfigElement
    {
        [XmlAttribute("serviceUrl")] public string ServiceUrl = "AutoCompleteService.asmx/Search";
        [XmlAttribute("minChars")] public int MinChars = 2;
        [XmlAttribute("maxResults")] public int MaxResults = 10;
    }
}
