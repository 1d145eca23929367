/*
 * XML-serializable record for one server URL entry, whose values map to the url, matchAll and
 * token attributes of its element.
 */
using System.Xml.Serialization;

namespace NextGen
{
    public class ServerUrl
    {
        private string url;
        private bool matchAll;
        private string token;

        [XmlAttribute("url")]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        [XmlAttribute("matchAll")]
        public bool MatchAll
        {
            get { return matchAll; }
            set { matchAll = value; }
        }

        [XmlAttribute("token")]
        public string Token
        {
            get { return token; }
            set { token = value; }
        }
    }
}
