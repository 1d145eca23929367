using System.Collections.Generic;
using System.Xml.Serialization;
using Welririx.Core.IndexSearch;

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
        [XmlAttribute("behavior")] public IndexBehavior Behavior = IndexBehavior.Lucene;
        [XmlElement("IndexNode")] public List<IndexNodeElement> IndexNodes = new List<IndexNodeElement>();
    }

    /// <summary>An index of one component moniker's table: whether it is searched, and the columns it holds.</summary>
    public class IndexNodeElement
    {
        [XmlAttribute("moniker")] public string Moniker;
        [XmlAttribute("enabled")] public bool Enabled = true;
        [XmlAttribute("fields")] public string Fields;
    }
}
