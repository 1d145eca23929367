/*
 * Splits dotted moniker names into a family and a simple name. Also holds the moniker table read
 * from the config, which gives each component moniker its table, key, identifier column and
 * applet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Welririx.Core.ConfigurationNew.Derived.Monikers
{
    /// <summary>A moniker such as Welririx.Core.AccessItem: family Core, simple moniker AccessItem.</summary>
    public class Moniker
    {
        public Moniker(string name)
        {
            MonikerName = name;
        }

        public string MonikerName { get; private set; }

        /// <summary>
        /// The name is split again on each access. A null name is treated as empty, which gives one
        /// empty part.
        /// </summary>
        private string[] Parts { get { return (MonikerName ?? "").Split('.'); } }

        /// <summary>
        /// The family is the next-to-last part: for Welririx.Core.AccessItem it is Core. A name
        /// without dots has an empty family.
        /// </summary>
        public MonikerFamily Family { get { return new MonikerFamily(Parts.Length > 1 ? Parts[Parts.Length - 2] : ""); } }

        /// <summary>
        /// The last part, or the whole name when there are no dots.
        /// </summary>
        public string SimpleMoniker { get { return Parts[Parts.Length - 1]; } }
    }

    public class MonikerFamily
    {
        public MonikerFamily(string name)
        {
            FamilyName = name;
        }

        public string FamilyName { get; private set; }
    }

    /// <summary>The moniker table of Welririx8.config: each component moniker's table and key.</summary>
    public class MonikersConfig
    {
        [XmlElement("Moniker")] public List<MonikerElement> Monikers = new List<MonikerElement>();

        public MonikerElement Find(string moniker)
        {
            // Matches exactly and case-sensitively. If names repeat, the first in file order wins;
            // if none match, the result is null.
            return Monikers.FirstOrDefault(m => m.Name == moniker);
        }

        /// <summary>The component moniker associated with the applet moniker, or null.</summary>
        public Moniker GetComponentForAssociation(string appletMoniker)
        {
            // Searches by the applet attribute. When several entries name the same applet, the
            // first in file order is used.
            var element = Monikers.FirstOrDefault(m => m.Applet == appletMoniker);
            return element == null ? null : new Moniker(element.Name);
        }
    }

    public class MonikerElement
    {
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("table")] public string Table;
        [XmlAttribute("key")] public string Key;
        [XmlAttribute("idColumn")] public string IdColumn;
        [XmlAttribute("applet")] public string Applet;
    }
}
