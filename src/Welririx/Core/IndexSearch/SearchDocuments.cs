using System.Collections.Generic;

namespace Welririx.Core.IndexSearch
{
    /// <summary>The documents a search found, best first.</summary>
    public class SearchDocuments : List<SearchDocument>
    {
    }

    /// <summary>One document found: the component's key and its indexed field values.</summary>
    public class SearchDocument
    {
        public string Key { get; set; }
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();
    }
}
