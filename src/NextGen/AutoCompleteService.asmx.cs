/*
 * Serves JSON autocomplete searches to page scripts through a SearchService shared by every
 * instance that maps to the same data path. The constructor works out the path, then looks it up
 * in a static cache under a lock and builds and stores a service only on a miss. Search merges
 * JSON-encoded input pairs into the criteria and passes them to that service.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web.Script.Serialization;

using System.Web.Script.Services;
using System.Web.Services;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.Core.IndexSearch;
using Welririx.Core.Security;

namespace NextGen
{
    /// <summary>
    ///     Summary description for AutoCompleteService
    /// </summary>
    [WebService(Namespace = "http://welririx.com/Schemas/Welririx8/AutoCompleteService.xsd")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ScriptService]
    [ToolboxItem(false)]
    public class AutoCompleteService : WebService
    {
        // one search service for each provider's path: the indices of a provider's data
        private static readonly Dictionary<string, SearchService> _services = new Dictionary<string, SearchService>();
        /// <summary>
        /// Filled in the constructor from the cache or from the newly built service; Search relies
        /// on construction having succeeded.
        /// </summary>
        private readonly SearchService _service;

        public AutoCompleteService()
        {
            try
            {
                var config = (AutoCompleteConfig) ServerApplication.ConfigContext.GetConfig("AUTOCOMPLETE");
                var user = UserSecurityService.CurrentUser;

                // use WelririxData in the single data provider environment
                var providers = ServerApplication.SysConfig.GetProviderNames();
                var path = ServerApplication.Path;
                // With one provider the application path is used as is; with two or more, each
                // user's provider gets its own subfolder and its own cached service, e.g. provider
                // "East" maps to Path.Combine(appPath, "East").
                if (providers.Count > 1)
                {
                    path = Path.Combine(ServerApplication.Path, user.ProviderName);
                }
                // Holding the lock across lookup and insert means concurrent first requests for
                // one path build only one service.
                lock (_services)
                {
                    // On a hit the constructor returns early, with _service already set by
                    // TryGetValue.
                    if (_services.TryGetValue(path, out _service))
                        return;
                    IConfigManager configService = new Welririx8ConfigManager(path, config, user);

                    // create the search service
                    if (ServerApplication.SysConfig.RuntimeMode == Welririx8Config.RuntimeModes.Release)
                    {
                        // preload all configured indices
                        var indices = configService.GetEnabledIndexNodes();

                        // Release mode preloads the enabled indices with the configured behavior;
                        // any other mode instead creates the access-item index if it is missing
                        // and uses Lucene search only.
                        _service = new SearchService(configService, indices, configService.GetBehavior());
                    }
                    else
                    {
                        var manager = configService.CreateIndexManager("Welririx.Core.AccessItem");
                        if(!manager.Exists())
                        {
                            //Create if the index does not exist
                            manager.Create();
                        }
                        // just do Lucene database search
                        _service = new SearchService(configService, null, IndexBehavior.Lucene);
                    }
                    _services[path] = _service;
                }
            }
            catch (System.Exception e)
            {
                ServerApplication.LogEntry("AutoComplete", new Result(-1, ResultSeverity.Critical, e));
                // Rethrowing after logging means no instance comes into use with _service unset.
                throw;
            }
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, UseHttpGet = false)]
        public SearchDocuments Search(string inputs, SearchCriteria criteria)
        {
            // process the input values
            JavaScriptSerializer j = new JavaScriptSerializer();
            // inputs must be a JSON object of string values, such as {"city":"Rome"}.
            IDictionary<string, string> inputPairs = j.Deserialize<IDictionary<string, string>>(inputs);
            foreach (KeyValuePair<string, string> pair in inputPairs)
            {
                criteria.InputValues.Add(pair);
            }
            return _service.Search(criteria);
        }
    }
}
