using System.Collections.Generic;

namespace Welririx.Core.IndexSearch
{
    /// <summary>A search the client sends: the text typed into one field (property) of a moniker's index, and the other inputs' values.</summary>
    public class SearchCriteria
    {
        private readonly List<KeyValuePair<string, string>> m_InputValues = new List<KeyValuePair<string, string>>();

        public string Moniker { get; set; }
        public string Property { get; set; }
        public string Text { get; set; }
        public int MaxResults { get; set; } = 10;

        /// <summary>Field name and value pairs each found document matches.</summary>
        public ICollection<KeyValuePair<string, string>> InputValues { get { return m_InputValues; } }
    }
}
