// Stand-in for the diagram library's XML helper: writes and reads string attributes of the
// saved node and link elements.
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Northwoods.GoXam.Model
{
    /// <summary>
    /// Makes and reads the attributes of saved model data.
    /// </summary>
    public static class XHelper
    {
        /// <summary>
        /// An attribute holding the value, or null (which XElement.Add ignores) when the value is
        /// null or equals the default, so defaults are not written.
        /// </summary>
        public static XAttribute Attribute(XName name, string value, string defaultValue)
        {
            if (value == null || value == defaultValue)
            {
                return null;
            }
            return new XAttribute(name, value);
        }

        /// <summary>
        /// An attribute holding the value, or null when the value is null.
        /// </summary>
        public static XAttribute Attribute(XName name, string value)
        {
            return Attribute(name, value, null);
        }

        /// <summary>
        /// The attribute's text, or the default when the element has no such attribute.
        /// </summary>
        public static string Read(XName name, XElement e, string defaultValue)
        {
            XAttribute attribute = e.Attribute(name);
            return attribute != null ? attribute.Value : defaultValue;
        }

        /// <summary>
        /// The attribute's text, or null when the element has no such attribute.
        /// </summary>
        public static string Read(XName name, XElement e)
        {
            return Read(name, e, null);
        }

        /// <summary>
        /// Converts saved text back to a key or port id type; null stays the type's default.
        /// </summary>
        internal static T FromString<T>(string text)
        {
            if (text == null)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The invariant text of a key or port id, or null.
        /// </summary>
        internal static string ToText(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
