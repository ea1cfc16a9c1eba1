/*
 * Turns a list into one unindented XML string: a root element, one child per item named after T,
 * and inside it one element per public property of T.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ClassHelper.SqlHelpers
{
    public static class XmlHelper
    {
        public static string SerializeToXmlString<T>(this List<T> values)
        {
            var properties = typeof(T).GetProperties();
            var root = new XElement("root", values.Select(item => new XElement(typeof(T).Name,
                properties.Select(q => new { q.Name, Value = q.GetValue(item) })
                    .Where(q => q.Value != null)
                    .Select(q => new XElement(q.Name, q.Value)))));
            return root.ToString(SaveOptions.DisableFormatting);
        }
    }
}
