/*
 * Answers the index search settings for one user from an AUTOCOMPLETE configuration: the enabled
 * index nodes, the search behavior, and an IndexManager per moniker whose index directory is
 * path/App_Data/Index/moniker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.ConfigurationNew.Derived.Monikers;

namespace Welririx.Core.IndexSearch
{
    /// <summary>The AUTOCOMPLETE settings of Welririx8.config for one user; the indices lie in App_Data/Index below the path.</summary>
    public class Welririx8ConfigManager : IConfigManager
    {
        private readonly string m_Path;
        private readonly AutoCompleteConfig m_Config;
        private readonly IAccessUser m_User;

        public Welririx8ConfigManager(string path, AutoCompleteConfig config, IAccessUser user)
        {
            m_Path = path;
            m_Config = config;
            m_User = user;
        }

        public IList<IndexNodeElement> GetEnabledIndexNodes()
        {
            // Returns a new list on each call, so callers may change the list without changing the
            // configuration's nodes.
            return m_Config.Config.IndexNodes.Where(n => n.Enabled).ToList();
        }

        public IndexBehavior GetBehavior()
        {
            return m_Config.Config.Behavior;
        }

        /// <summary>The index of the moniker's table: the fields its index node names, else the moniker's identifier column.</summary>
        public IndexManager CreateIndexManager(string moniker)
        {
            MonikerElement component = ServerApplication.MonkConfig.Find(moniker);
            if (component == null)
                throw new ArgumentException("Unknown component moniker " + moniker);
            // The first node with this moniker is used whether or not it is enabled; a node
            // without fields falls back as if there were none.
            IndexNodeElement node = m_Config.Config.IndexNodes.FirstOrDefault(n => n.Moniker == moniker);
            // Example: fields "Name,Code" gives the columns Name and Code; with no node and no
            // IdColumn, only the moniker's Key is indexed.
            string fields = node != null && node.Fields != null ? node.Fields : component.IdColumn ?? component.Key;
            return new IndexManager(Path.Combine(m_Path, "App_Data", "Index", moniker), component, fields.Split(','), m_User);
        }
    }
}
