/*
 * Serves map data to browsers as JSON, JSONP or TypeScript declaration text through an HTTP
 * handler. MapService reads the service, format, callback, moniker, key and fields request values.
 * It ensures a user security context through MapServices.MakeSecure, then dispatches to a
 * MapServices method for the chosen service. When a callback is given, the serialized result is
 * wrapped in it. Data requests load a business component by moniker and key and copy its
 * properties into a Bag, which JavaScriptSerializer writes as a JSON object. The d.ts format
 * instead runs TypescriptDefinitionGenerator over the matching type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.Security;
using Welririx.Core.AccessControl; 
using Welririx.Core.Data;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived.GIS;
using Welririx.Core.Business;
using Welririx.GIS;
using Welririx.UI.Web;
using System.Security.Principal;

namespace NextGen.Services
{
    /// <summary>
    /// IReadOnlySessionState gives the handler read access to the session, which MakeSecure needs
    /// in order to find the logged-in user.
    /// </summary>
    public class MapService : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            string data;
            
            var service = context.Request["service"];
            if (service == null)
            {
                throw new ApplicationException("service is a required value");
            }
            var callback = context.Request["callback"];
            // Only a non-empty callback is validated, and the pattern admits nothing but a dotted
            // script identifier into the wrapped response.
            if (!string.IsNullOrEmpty(callback) && !IsValidCallbackName(callback))
            {
                throw new ApplicationException("invalid callback value");
            }
            // An empty callback string is not null, so it gets text/javascript here while the body
            // below is written unwrapped.
            context.Response.ContentType = callback == null ? "application/json" : "text/javascript";

            var format = context.Request["format"] ?? "json";
            // A d.ts request returns TypeScript declarations as plain text, overriding the type
            // set above; it is still wrapped if a callback is given.
            if (format == "d.ts")
            {
                context.Response.ContentType = "text/plain";
            }

            var moniker = context.Request["moniker"];
            var key = context.Request["key"];
            // Defaults to empty so that ProcessDataRequest scrapes every schema column instead of
            // a named subset.
            var fields = context.Request["fields"] ?? "";

            // Runs before dispatch so that every branch sees an established user context; its
            // return value is not needed here.
            MapServices.MakeSecure(context);

            // Each service pairs a d.ts branch that produces type declarations with a default
            // branch that produces JSON.
            switch (service)
            {
                case "access":
                    switch (format)
                    {
                        case "d.ts": data = MapServices.ProcessAccessTypeRequest(); break;
                        default: data = new JavaScriptSerializer().Serialize(MapServices.ProcessAccessRequest(context.Request["accessid"])); break;
                    }
                    break;

                case "gis":
                    switch (format)
                    {
                        case "d.ts": data = MapServices.ProcessGisTypeRequest(); break;
                        default: data = new JavaScriptSerializer().Serialize(MapServices.ProcessGisRequest(moniker, key)); break;
                    }
                    break;
                    
                case "data":
                    switch (format)
                    {
                        case "d.ts": data = MapServices.ProcessMonikerTypeRequest(moniker); break;
                        default: data = new JavaScriptSerializer().Serialize(MapServices.ProcessDataRequest(moniker, key, fields)); break;
                    }
                    break;

                case "config" :
                    switch (format)
                    {
                        case "d.ts": data = MapServices.ProcessConfigTypeRequest(context.Request["config"]); break;
                        default: data = new JavaScriptSerializer().Serialize(MapServices.ProcessConfigRequest(context.Request["config"])); break;
                    }
                    break;          
                
                default:
                    throw new ApplicationException("invalid service value");
            }
                        
            // With callback "app.onData" and data {"a":1}, the body becomes app.onData({"a":1});.
            context.Response.Write(string.IsNullOrEmpty(callback) ? data : string.Format("{0}({1});", callback, data));
            // Closing the output stream ends the response body after the single write.
            context.Response.OutputStream.Close();
        }

        public bool IsReusable
        {
            // Returning false means the handler instance is not reused, so each request gets a
            // fresh one.
            get { return false; }
        }

        private static bool IsValidCallbackName(string callback)
        {
            // Accepts dotted identifier paths such as ns.handler or $cb. Rejects a leading digit,
            // brackets, parentheses and any other character, so "1cb" and "a(b)" fail.
            return Regex.IsMatch(callback, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
        }
    }

    /// <summary>
    /// JavaScriptSerializer writes each entry as a JSON property, so a Bag becomes a plain object;
    /// ProcessAccessTypeRequest generates declarations for this type.
    /// </summary>
    public class Bag : Dictionary<string, object>
    {

    }

    static class MapServices
    {
        /// <summary>
        /// Copies only the requested fields and leaves null-record values out. When a field's
        /// getter throws, its exception message is stored as the value, so one bad field does not
        /// fail the request. Callers must pass distinct names, because a repeated key makes Add
        /// throw again inside the catch.
        /// </summary>
        static Bag ScrapeData(IComponent comp, IList<string> fieldList)
        {
            var result = new Bag();
            foreach (var field in fieldList)
            {
                try
                {
                    var value = comp.GetProperty(field);
                    if (Component.IsNullRecValue(value))
                        continue;

                    result.Add(field, value);
                }
                catch (Exception ex)
                {
                    result.Add(field, ex.Message);
                }
            }
            return result;
        }

        //we include all detail records by default
        static Bag ScrapeData(IComponent comp, IList<IComponent> dupDetector)
        {
            // Walks every schema column that has a CommonID and skips empty values. Nested
            // components become nested Bags, and string columns are forced to string form.
            var result = new Bag();
            var sTable = comp.GetTheSchemaTable();
            foreach (SchemaColumn col in sTable.Columns)
            {
                if (string.IsNullOrEmpty(col.CommonID)) continue;

                var value = comp.GetProperty(col.CommonID);
                if (Component.IsEmptyValue(value))
                {
                    continue;
                }
                else
                {
                    var valueComp = value as IComponent;
                    if (valueComp != null)
                    {
                        // dupDetector is shared by every level of the recursion, so a component
                        // reached twice, even through a cycle, is emitted only at its first
                        // occurrence.
                        if (valueComp.IsNullRec || dupDetector.Contains(valueComp))
                        {
                            continue;
                        }
                        // The component is recorded before recursing, so a child that points back
                        // to it stops there.
                        dupDetector.Add(valueComp);
                        value = ScrapeData(valueComp, dupDetector);
                    }
                    else if (col.IsString)
                    {
                        // Concatenating with "" gives the value's string form, so the JSON holds a
                        // string rather than the underlying type.
                        value = value + "";
                    }
                    result.Add(col.CommonID, value);
                }
            }
            return result;
        }

        internal static Element ProcessConfigRequest(string config)
        {
            // Both missing and differently typed configuration come back null from the as-cast and
            // end in the exception below.
            var mapData = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;
            if (mapData == null) throw new InvalidProgramException("Unable to obtain the map drawer datasets configuration");
            // The keys select the whole drawer configuration or its datasets or tools element; any
            // other value, null included, is rejected.
            switch (config)
            {
                case "mapdrawer":
                    return mapData.Config;
                case "mapdrawer.datasets":
                    return mapData.Config.DatasetsElement;
                case "mapdrawer.tools":
                    return mapData.Config.DatasetToolsElement;
                default:
                    throw new ApplicationException("invalid config value");
            }
        }
        
        internal static string ProcessMonikerTypeRequest(string moniker)
        {
            var comp = ServerApplication.NewComponent(moniker, UserSecurityService.CurrentUser);
            if (comp == null) throw new InvalidProgramException("Unable to obtain the business component");
            var generator = new TypescriptDefinitionGenerator();
            // The declarations come from the runtime type of the created component, so they
            // describe the concrete class behind the moniker.
            generator.Convert(comp.GetType());
            return generator.ToString();
        }

        internal static string ProcessConfigTypeRequest(string config)
        {
            // The configuration is fetched only to confirm that it exists; the declarations come
            // from the static types below.
            var mapData = ServerApplication.ConfigContext.GetConfig("MapDrawerDatasets") as MapDrawerDatasetsConfig;
            if (mapData == null) throw new InvalidProgramException("Unable to obtain the map drawer datasets configuration");
            var generator = new TypescriptDefinitionGenerator();
            switch (config)
            {
                case "mapdrawer":
                    generator.Convert(typeof(MapDrawerConfig));
                    break;
                case "mapdrawer.datasets":
                    generator.Convert(typeof(MapDrawerDatasetsConfig));
                    break;
                case "mapdrawer.tools":
                    generator.Convert(typeof(MapDrawerToolsConfigElement));
                    break;
                default:
                    throw new ApplicationException("invalid config value");
            }
            return generator.ToString();
        }
        
        internal static Bag ProcessDataRequest(string moniker, string key, string fields)
        {
            // Everything from the first colon on is dropped, so "Parcel:7" becomes "Parcel"; a
            // null moniker fails here with a NullReferenceException.
            if (moniker.Contains(':')) 
            {
                moniker = moniker.Substring(0, moniker.IndexOf(':'));
            }
            var comp = ServerApplication.NewComponent(moniker, UserSecurityService.CurrentUser);
            comp.PrimaryKey = key;
            comp.LoadByKey();
            if (string.IsNullOrEmpty(fields))
            {
                return ScrapeData(comp, new List<IComponent>());
            }
            else
            {
                // Blank and repeated names are removed, so "a,,b,a" scrapes a and b once each,
                // which also keeps ScrapeData's Add from meeting a duplicate key.
                return ScrapeData(comp, fields.Split(',').Where(f => !string.IsNullOrWhiteSpace(f)).Distinct().ToArray());
            }
        }

        internal static string ProcessGisTypeRequest()
        {
            var generator = new TypescriptDefinitionGenerator();

            generator.Convert(typeof(MapMarker));
            
            return generator.ToString();
        }

        internal static Bag ProcessGisRequest(string moniker, string key)
        {
            // GIS components are created through MapApplication rather than ServerApplication,
            // then loaded by key the same way as in data requests.
            var comp = MapApplication.CreateComponent(moniker, UserSecurityService.CurrentUser);
            comp.PrimaryKey = key;
            comp.LoadByKey();
            
            var mapApp = new MapApplication(UserSecurityService.CurrentUser); 
            var requests = new List<MarkerRequest>();
            List<MapMarker> markers;
            // One request is made for the loaded component, and the markers come back through the
            // out parameter under the "markers" key.
            var markerRequest = new MarkerRequest {Component = comp};
            requests.Add(markerRequest);
            mapApp.GetMarkersFromRequest(requests, out markers);

            return new Bag {{"markers", markers}};
        }

        internal static string ProcessAccessTypeRequest()
        {
            var generator = new TypescriptDefinitionGenerator();

            generator.Convert(typeof(Bag));
            
            return generator.ToString();
        }

        /// <summary>
        /// For "10,20" this returns entries "10" and "20", each holding the current user's access
        /// result. A non-numeric id throws from int.Parse, a repeated id throws from Add, and a
        /// null accessid fails on Split.
        /// </summary>
        internal static Bag ProcessAccessRequest(string accessid)
        {
            var map = new Bag();
            foreach (var accessIdValue in accessid.Split(','))
            {
                map.Add(accessIdValue, UserSecurityService.CurrentUser.HasAccess(int.Parse(accessIdValue)));
            }
            return map;
        }

        internal static IAccessUser MakeSecure(HttpContext context)
        {
            // The checks run only when no user context is active; otherwise the current user is
            // returned as is.
            if (!UserSecurityService.IsCurrentUserAvailable) 
            {   
                var user = context.Session[SessionConstants.CurrentUser] as IAccessUser;
                if (user == null)
                {
                    throw new ApplicationException("User must be logged in");
                }
                // The session is validated against its session ID and the name of the process's
                // current Windows identity.
                var windowsIdentity = WindowsIdentity.GetCurrent();
                bool result;

                user.IsSessionValidForUser(context.Session.SessionID,windowsIdentity.Name, out result).Assert();
                if (!result)
                {
                    throw new ApplicationException("Invalidate session for user");
                }

                // The user must also hold this access right, or the request is refused with the
                // message below.
                if (!user.HasAccess(47303))
                {
                    throw new ApplicationException("User must have view rights for annotations tool");
                }

                // Later calls in the same request read UserSecurityService.CurrentUser from this
                // context.
                UserSecurityService.EnterUserSecurityContext(user);     
            }

            return UserSecurityService.CurrentUser;
        }
    }
}
