/*
 * Turns component requests into map markers. For each requested component that holds data, every
 * MapDrawerDatasets entry whose moniker matches reads the latitude, longitude and optional label
 * properties that entry names, and adds a marker. One component can therefore give several markers
 * or none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.GIS;

namespace Welririx.GIS
{
    /// <summary>Places components on the map by the coordinates their datasets (MapDrawerDatasets configuration) name.</summary>
    public class MapApplication
    {
        public MapApplication(IAccessUser user)
        {
        }

        public static IComponent CreateComponent(string moniker, IAccessUser user)
        {
            return ServerApplication.NewComponent(moniker, user);
        }

        /// <summary>The markers of each requested component that a dataset of its moniker places.</summary>
        public Result GetMarkersFromRequest(List<MarkerRequest> requests, out List<MapMarker> markers)
        {
            var config = (MapDrawerDatasetsConfig)ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets");
            markers = new List<MapMarker>();
            // Requests for null records are skipped before any dataset is looked up.
            foreach (var request in requests.Where(r => !r.Component.IsNullRec))
            {
                foreach (var dataset in config.Config.DatasetsElement.Datasets.Where(d => d.Moniker == request.Component.Moniker))
                {
                    object latitude = request.Component.GetProperty(dataset.Latitude);
                    object longitude = request.Component.GetProperty(dataset.Longitude);
                    // A dataset with an empty coordinate adds no marker, rather than a marker at
                    // zero.
                    if (Component.IsEmptyValue(latitude) || Component.IsEmptyValue(longitude))
                        continue;
                    // Invariant culture reads "51.5" the same way on every server; a value that is
                    // not a number throws instead of being skipped.
                    markers.Add(new MapMarker
                    {
                        Latitude = Convert.ToDouble(latitude, CultureInfo.InvariantCulture),
                        Longitude = Convert.ToDouble(longitude, CultureInfo.InvariantCulture),
                        Label = dataset.Label == null ? null : Converter.CastToString(request.Component.GetProperty(dataset.Label))
                    });
                }
            }
            // Success is returned whenever no exception is thrown, even when no markers were
            // found.
            return Result.Success;
        }
    }

    /// <summary>A component whose markers are asked for.</summary>
    public class MarkerRequest
    {
        public IComponent Component { get; set; }
    }

    /// <summary>A point on the map and its label.</summary>
    public class MapMarker
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Label { get; set; }
    }
}
