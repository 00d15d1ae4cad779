/*
 * Holds a form's saved geometry, window state and screen name, and converts them to and from XML.
 * The root element is named after the application, and one child element is named after the
 * landing form, or "FORM" when none is given. Each value is stored as an attribute of that child.
 */
using System;
using System.Xml.Linq;

namespace JalvoNix
{
    public class FormContext
    {
        public int XPos { get; set; }
        public int YPos { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public string ScreenName { get; set; }
        public string FormState { get; set; }

        /// <summary>
        /// For example, application "APP" and landing form "MAIN" give &lt;APP&gt;&lt;MAIN
        /// FormHeight="600" ... /&gt;&lt;/APP&gt;. Both names become XML element names, so XElement
        /// rejects names that are not valid XML names.
        /// </summary>
        public string SaveAsXml(string applicationName, string landingFormName)
        {
            string xmlData = string.Empty;
            XElement formContextXml = new XElement(applicationName,
                    new XElement(!string.IsNullOrEmpty(landingFormName) ? landingFormName : "FORM",
                        new XAttribute("FormHeight", this.Height),
                        new XAttribute("FormWidth", this.Width),
                        new XAttribute("FormXLoc", this.XPos),
                        new XAttribute("FormYLoc", this.YPos),
                        new XAttribute("FormState", this.FormState),
                        new XAttribute("ScreenName", this.ScreenName)
                    )
                );
            if (formContextXml != null) { xmlData = formContextXml.ToString(); }
            return xmlData;
        }

        /// <summary>
        /// Parses the whole string and reads the named child of the root; the root's own name is
        /// not checked. If that child is absent, every property keeps its current value. A missing
        /// attribute gives 0 or an empty string, and a non-numeric size or position makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public void LoadFromXml(string xmlString, string landingFormName)
        {
            XElement formContextXml;
            formContextXml = XElement.Parse(xmlString).Element(!string.IsNullOrEmpty(landingFormName) ? landingFormName : "FORM");
            if (formContextXml != null)
            {
                this.Height = formContextXml.Attribute("FormHeight") != null ? Convert.ToInt32(formContextXml.Attribute("FormHeight").Value) : 0;
                this.Width = formContextXml.Attribute("FormWidth") != null ? Convert.ToInt32(formContextXml.Attribute("FormWidth").Value) : 0;
                this.XPos = formContextXml.Attribute("FormXLoc") != null ? Convert.ToInt32(formContextXml.Attribute("FormXLoc").Value) : 0;
                this.YPos = formContextXml.Attribute("FormYLoc") != null ? Convert.ToInt32(formContextXml.Attribute("FormYLoc").Value) : 0;
                this.FormState = formContextXml.Attribute("FormState") != null ? Convert.ToString(formContextXml.Attribute("FormState").Value) : string.Empty;
                this.ScreenName = formContextXml.Attribute("ScreenName") != null ? Convert.ToString(formContextXml.Attribute("ScreenName").Value) : string.Empty;
            }
        }
    }
}
