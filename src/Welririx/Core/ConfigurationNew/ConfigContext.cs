/*
 * Maps a configuration name to a wrapper around the matching section of the root config element.
 * Each call builds a new wrapper over the same section object.
 */
using System;
using Welririx.Core.ConfigurationNew.Derived.GIS;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;

namespace Welririx.Core.ConfigurationNew
{
    /// <summary>Hands out the named configurations of Welririx8.config.</summary>
    public class ConfigContext
    {
        private readonly Welririx8ConfigElement m_Root;

        public ConfigContext(Welririx8ConfigElement root)
        {
            m_Root = root;
        }

        public object GetConfig(string name)
        {
            switch (name)
            {
                case "AUTOCOMPLETE":
                    return new AutoCompleteConfig(m_Root.AutoComplete);
                case "MapDrawerDatasets":
                    return new MapDrawerDatasetsConfig(m_Root.MapDrawer);
                default:
                    // Names must match exactly, including case; an unknown name throws instead of
                    // returning null.
                    throw new ArgumentException("Unknown configuration " + name);
            }
        }
    }
}
