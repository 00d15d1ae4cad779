/*
 * Extends XElement to add a named attribute empty, then set its value; Add throws if the name
 * already exists.
 */
using System.Xml.Linq;

namespace Priletor.Online.DirectQuery.Extensions
{
    public static class XmlElementExtensions
    {
        public static void AddAttributeAndSetValue(this System.Xml.Linq.XElement element, string attributeName, object attributeValue)
        {
            element.Add(new XAttribute(attributeName, string.Empty));
            element.SetAttributeValue(attributeName, attributeValue);
        }
    }
}
