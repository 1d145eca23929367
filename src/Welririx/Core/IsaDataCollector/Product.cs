using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welririx.Core.IsaDataCollector
{
    /// <summary>A product's information: its name, function, version and the assemblies it runs with.</summary>
    [XmlType(Namespace = "http://schema.dorveren.com/ICM/1")]
    public class Product
    {
        public string Name;
        public string Function;
        public string Version;
        [XmlArrayItem("Assembly")] public List<ProductAssembly> Assemblies = new List<ProductAssembly>();
    }

    /// <summary>An assembly a product runs with.</summary>
    [XmlType(Namespace = "http://schema.dorveren.com/ICM/1")]
    public class ProductAssembly
    {
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("version")] public string Version;
    }
}
