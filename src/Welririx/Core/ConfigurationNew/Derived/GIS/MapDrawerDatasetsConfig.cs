/*
 * Defines the MapDrawer section of the config as XML-serializable classes. Each dataset ties a
 * moniker to its latitude, longitude and label columns, and each tool is named by an attribute.
 * MapDrawerDatasetsConfig wraps the deserialized section so ConfigContext can hand it out.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welririx.Core.ConfigurationNew.Derived.GIS
{
    /// <summary>The MapDrawerDatasets configuration: the map client's datasets and drawing tools.</summary>
    public class MapDrawerDatasetsConfig
    {
        public MapDrawerDatasetsConfig(MapDrawerConfig config)
        {
            Config = config;
        }

        public MapDrawerConfig Config { get; private set; }
    }

    public class MapDrawerConfig : Element
    {
        /// <summary>
        /// These fields are initialized, so a file without Datasets or Tools elements leaves empty
        /// lists instead of null.
        /// </summary>
        [XmlElement("Datasets")] public MapDrawerDatasetsElement DatasetsElement = new MapDrawerDatasetsElement();
        [XmlElement("Tools")] public MapDrawerToolsConfigElement DatasetToolsElement = new MapDrawerToolsConfigElement();
    }

    public class MapDrawerDatasetsElement : Element
    {
        /// <summary>
        /// XmlElement on a list maps repeated Dataset elements directly, without a wrapping list
        /// element.
        /// </summary>
        [XmlElement("Dataset")] public List<DatasetElement> Datasets = new List<DatasetElement>();
    }

    /// <summary>A dataset: the columns of a component moniker's records that place them on the map.</summary>
    public class DatasetElement
    {
        [XmlAttribute("moniker")] public string Moniker;
        [XmlAttribute("latitude")] public string Latitude;
        [XmlAttribute("longitude")] public string Longitude;
        [XmlAttribute("label")] public string Label;
    }

    public class MapDrawerToolsConfigElement : Element
    {
        [XmlElement("Tool")] public List<ToolElement> Tools = new List<ToolElement>();
    }

    public class ToolElement
    {
        [XmlAttribute("name")] public string Name;
    }
}
