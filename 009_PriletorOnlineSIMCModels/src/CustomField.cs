using System.Xml.Serialization;
using Priletor.Online.SIMC.Models.Interfaces;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a CustomField entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class CustomField
    {
        /// <summary>
        ///   Gets or sets the NAME property of the CustomField.
        /// </summary>
        [XmlAttribute(AttributeName = "NAME")]
        public string Name { get; set; }

        /// <summary>
        ///   Gets or sets the ABBREVIATION property of the CustomField.
        /// </summary>
        [XmlAttribute(AttributeName = "ABBREVIATION")]
        public string Abbreviation { get; set; }

        /// <summary>
        ///   Gets or sets the DATATYPE property of the CustomField.
        /// </summary>
        [XmlAttribute(AttributeName = "DATATYPE")]
        public string DataType { get; set; }

        /// <summary>
        ///   Gets or sets the WIDTH property of the CustomField.
        /// </summary>
        [XmlAttribute(AttributeName = "WIDTH")]
        public int Width { get; set; }

        /// <summary>
        ///   Gets or sets the CURRENTVALUE property of the CustomField.
        /// </summary>
        [XmlAttribute(AttributeName = "CURRENTVALUE")]
        public string CurrentValue { get; set; }
    }
}
