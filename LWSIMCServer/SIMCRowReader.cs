using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace LWSIMCServer
{
    /// <summary>
    /// Fills a SIMC document object from a database row: each column sets the property whose XML
    /// attribute has the column's name (or the name the alias list gives it). Where the attribute
    /// is carried by an X-prefixed text property, the typed property beside it is set instead.
    /// Columns without such an attribute are left out; a NULL date is SIMC.minDate, other NULL
    /// values leave the property unset.
    /// </summary>
    internal static class SIMCRowReader
    {
        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> theAttributeMaps = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        public static T Read<T>(DataRow row, IDictionary<string, string> aliases) where T : new()
        {
            T item = new T();
            Dictionary<string, PropertyInfo> attributeMap = GetAttributeMap(typeof(T));
            foreach (DataColumn column in row.Table.Columns)
            {
                string name = column.ColumnName.ToUpperInvariant();
                string alias;
                if (aliases != null && aliases.TryGetValue(name, out alias))
                {
                    name = alias;
                }
                PropertyInfo property;
                if (!attributeMap.TryGetValue(name, out property))
                {
                    continue;
                }
                if (row[column] != DBNull.Value)
                {
                    property.SetValue(item, ConvertValue(row[column], property.PropertyType), null);
                }
                else if (property.PropertyType == typeof(DateTime))
                {
                    property.SetValue(item, SIMC.minDate, null);
                }
            }
            return item;
        }

        private static Dictionary<string, PropertyInfo> GetAttributeMap(Type type)
        {
            lock (theAttributeMaps)
            {
                Dictionary<string, PropertyInfo> attributeMap;
                if (!theAttributeMaps.TryGetValue(type, out attributeMap))
                {
                    attributeMap = new Dictionary<string, PropertyInfo>();
                    foreach (PropertyInfo property in type.GetProperties())
                    {
                        XmlAttributeAttribute attribute = property.GetCustomAttributes(typeof(XmlAttributeAttribute), true).Cast<XmlAttributeAttribute>().FirstOrDefault();
                        if (attribute == null || string.IsNullOrEmpty(attribute.AttributeName))
                        {
                            continue;
                        }
                        PropertyInfo typedProperty = property.Name.StartsWith("X", StringComparison.Ordinal) ? type.GetProperty(property.Name.Substring(1)) : null;
                        PropertyInfo target = typedProperty ?? property;
                        if (target.CanWrite)
                        {
                            attributeMap[attribute.AttributeName] = target;
                        }
                    }
                    theAttributeMaps.Add(type, attributeMap);
                }
                return attributeMap;
            }
        }

        private static object ConvertValue(object value, Type propertyType)
        {
            Type type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (type == typeof(string))
            {
                // Fixed-width (CHAR) columns come padded with spaces.
                return Convert.ToString(value, CultureInfo.InvariantCulture).TrimEnd();
            }
            if (type == typeof(bool))
            {
                // Flags are stored as numbers (-1 or 1 for true, 0 for false) or as bit columns.
                return value is bool ? (bool)value : Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
