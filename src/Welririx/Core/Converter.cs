using System;
using System.Globalization;
using System.Web;
using System.Xml;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.Core
{
    public static class Converter
    {
        /// <summary>
        /// The value of a PARAM element, &lt;PARAM type='System.Int32'&gt;5&lt;/PARAM&gt;: a .NET type's value, or
        /// for a component moniker the component with that key, or for
        /// Welririx.UI.Web.Controls.GridState the grid state it holds. Leaves the reader after the element.
        /// </summary>
        public static object ParamTagToObject(XmlTextReader reader, IAccessUser user)
        {
            string typeName = reader.GetAttribute("type") ?? "System.String";
            if (typeName == typeof(GridState).FullName)
                return new GridState(reader.ReadInnerXml(), HttpContext.Current.Handler as CBlock);
            string text = reader.ReadElementContentAsString();
            Type type = Type.GetType(typeName);
            if (type != null)
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            IComponent component = ServerApplication.NewComponent(typeName, user);
            component.PrimaryKey = text;
            component.LoadByKey().Assert();
            return component;
        }

        public static string CastToString(object value)
        {
            return value == null ? string.Empty : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string ResultToString(Result result)
        {
            return result.ToString();
        }
    }
}
