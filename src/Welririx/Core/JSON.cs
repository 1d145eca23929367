using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Welririx.Core
{
    /// <summary>A JSON object built by chained Add calls; ToString gives its JSON text.</summary>
    public class JSONObject : Dictionary<string, object>
    {
        public new JSONObject Add(string key, object value)
        {
            this[key] = value;
            return this;
        }

        public override string ToString()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }

    public class JSONArray : List<object>
    {
    }
}
