/*
 * Turns the exceptionManagement XML node into an ExceptionManagementSettings object. It reads one
 * optional mode attribute on the section, then one PublisherSettings for each child publisher
 * element, in document order.
 */
using System;
using System.Configuration;
using System.Xml;

namespace JalvoNix
{
	/// <summary>
	/// Reads the exceptionManagement section of the application's .config file (012 ConfigFile
	/// writes it): the mode attribute and one publisher element per publisher.
	/// </summary>
	public class ExceptionManagerSectionHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, object configContext, XmlNode section)
		{
			ExceptionManagementSettings settings = new ExceptionManagementSettings();
			// A missing section yields a freshly constructed settings object without reading
			// anything.
			if (section == null)
			{
				return settings;
			}
			XmlAttribute mode = section.Attributes["mode"];
			// Only "off", in any letter case, changes the mode. Any other value, or no attribute,
			// keeps the default.
			if (mode != null && string.Equals(mode.Value, "off", StringComparison.OrdinalIgnoreCase))
			{
				settings.Mode = ExceptionManagementMode.Off;
			}
			foreach (XmlNode node in section.SelectNodes("publisher"))
			{
				PublisherSettings publisher = new PublisherSettings();
				foreach (XmlAttribute attribute in node.Attributes)
				{
					switch (attribute.Name)
					{
						case "mode":
							publisher.Mode = string.Equals(attribute.Value, "off", StringComparison.OrdinalIgnoreCase) ? PublisherMode.Off : PublisherMode.On;
							break;
						case "exceptionFormat":
							// Any exceptionFormat other than "xml" selects the plain exception
							// format.
							publisher.ExceptionFormat = string.Equals(attribute.Value, "xml", StringComparison.OrdinalIgnoreCase) ? PublisherFormat.Xml : PublisherFormat.Exception;
							break;
						case "assembly":
							publisher.AssemblyName = attribute.Value;
							break;
						case "type":
							publisher.TypeName = attribute.Value;
							break;
						case "include":
							publisher.IncludeTypes = attribute.Value;
							break;
						case "exclude":
							publisher.ExcludeTypes = attribute.Value;
							break;
						default:
							// Attributes not named above go to AddOtherAttributes, so
							// publisher-specific settings need no change here.
							publisher.AddOtherAttributes(attribute.Name, attribute.Value);
							break;
					}
				}
				settings.AddPublisher(publisher);
			}
			return settings;
		}
	}
}
