/*
 * Runs Lucene searches over per-moniker indices for the text a client types. The constructor
 * either opens the given index nodes up front and fixes the set, or leaves the set open, so that
 * Search opens each moniker's index on its first use and keeps it in a dictionary shared by all
 * callers. Search builds one BooleanQuery in which every analysed word is required: prefix matches
 * for the typed text, and exact term matches for each input value.
 */
using System.Collections.Generic;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;

namespace Welririx.Core.IndexSearch
{
    /// <summary>
    /// Searches the indices as the user types. Given index nodes, only those are searched (opened at once);
    /// without, each moniker's index is opened on its first search.
    /// </summary>
    public class SearchService
    {
        private readonly IConfigManager m_ConfigManager;
        /// <summary>
        /// True whenever a node list was passed, even an empty one; then a moniker outside that
        /// list finds nothing.
        /// </summary>
        private readonly bool m_OnlyNodes;
        private readonly Dictionary<string, IndexManager> m_Indices = new Dictionary<string, IndexManager>();

        public SearchService(IConfigManager configManager, IEnumerable<IndexNodeElement> indices, IndexBehavior behavior)
        {
            m_ConfigManager = configManager;
            m_OnlyNodes = indices != null;
            if (indices != null)
                foreach (IndexNodeElement node in indices)
                    m_Indices[node.Moniker] = Open(node.Moniker);
        }

        private IndexManager Open(string moniker)
        {
            IndexManager index = m_ConfigManager.CreateIndexManager(moniker);
            index.Open();
            return index;
        }

        /// <summary>The documents whose searched field has words starting with the typed words, and whose fields hold each input's words.</summary>
        public SearchDocuments Search(SearchCriteria criteria)
        {
            IndexManager index;
            lock (m_Indices)
            {
                // The lookup and the open share one lock, so two first searches for the same
                // moniker cannot both open its index.
                if (!m_Indices.TryGetValue(criteria.Moniker, out index))
                {
                    if (m_OnlyNodes)
                        return new SearchDocuments();
                    index = m_Indices[criteria.Moniker] = Open(criteria.Moniker);
                }
            }
            var query = new BooleanQuery();
            AddWords(query, criteria.Property, criteria.Text, true);
            foreach (KeyValuePair<string, string> input in criteria.InputValues)
                AddWords(query, input.Key, input.Value, false);
            return index.Search(query, criteria.MaxResults);
        }

        private static void AddWords(BooleanQuery query, string field, string text, bool prefix)
        {
            using (var words = IndexManager.Analyzer.GetTokenStream(field, text ?? ""))
            {
                var word = words.AddAttribute<ICharTermAttribute>();
                // A token stream must be reset before the first IncrementToken and ended after the
                // last; null text is searched as empty and adds no clauses.
                words.Reset();
                while (words.IncrementToken())
                {
                    var term = new Term(field, word.ToString());
                    query.Add(prefix ? (Query)new PrefixQuery(term) : new TermQuery(term), Occur.MUST);
                }
                words.End();
            }
        }
    }
}
