/*
 * Helpers for XML text: a reader over a string that refuses DTDs and resolves nothing external,
 * and escaping in which & is replaced first so that entities added later are not escaped twice.
 */
using System.IO;
using System.Xml;

namespace Welririx.Core
{
    public static class XmlUtils
    {
        /// <summary>A reader over the XML text, with no DTD processing.</summary>
        public static XmlTextReader ReadXml(string xml)
        {
            return new XmlTextReader(new StringReader(xml)) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        }

        public static string XmlEscapeString(string s)
        {
            return (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
                .Replace("'", "&apos;").Replace("\r", "&#xd;").Replace("\n", "&#xa;");
        }
    }
}
