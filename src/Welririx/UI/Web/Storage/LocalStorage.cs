/*
 * Keeps values that last for one request in a hashtable. The hashtable is stored in the current
 * HttpContext's Items under one fixed key and is reached through a single shared instance.
 */
using System.Collections;
using System.Web;

namespace Welririx.UI.Web.Storage
{
    /// <summary>Values that live for one request (such as the view the request works on).</summary>
    public class LocalStorage
    {
        private const string ContextKey = "Welririx.LocalStorage";
        private static readonly LocalStorage s_Storage = new LocalStorage();

        public static LocalStorage Storage { get { return s_Storage; } }

        private static Hashtable Values
        {
            get
            {
                var items = HttpContext.Current.Items;
                // The hashtable is created on first use in each request. HttpContext.Current must
                // be set, so it is only usable inside a request.
                if (items[ContextKey] == null)
                    items[ContextKey] = new Hashtable();
                return (Hashtable)items[ContextKey];
            }
        }

        public void ApplicationStart() { }
        public void ApplicationEnd() { }
        /// <summary>
        /// RequestStart empties any values already there, and RequestEnd drops the whole entry from
        /// Items.
        /// </summary>
        public void RequestStart() { Values.Clear(); }
        public void RequestEnd() { if (HttpContext.Current != null) HttpContext.Current.Items.Remove(ContextKey); }

        public string ViewId
        {
            // Gives null until something is set during this request.
            get { return (string)Values["ViewId"]; }
            set { Values["ViewId"] = value; }
        }
    }
}
