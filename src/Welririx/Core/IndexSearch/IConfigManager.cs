using System.Collections.Generic;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;

namespace Welririx.Core.IndexSearch
{
    /// <summary>How the indices are searched.</summary>
    public enum IndexBehavior
    {
        Lucene
    }

    /// <summary>The index search settings: which index nodes are searched, how, and where each index lies.</summary>
    public interface IConfigManager
    {
        IList<IndexNodeElement> GetEnabledIndexNodes();
        IndexBehavior GetBehavior();
        IndexManager CreateIndexManager(string moniker);
    }
}
