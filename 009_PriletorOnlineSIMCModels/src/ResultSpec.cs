using System.Xml.Serialization;
using Priletor.Online.SIMC.Models.Enums;
using Priletor.Online.SIMC.Models.Interfaces;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a ResultSpec entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class ResultSpec
    {
        /// <summary>
        ///   Gets or sets the RESULTSPECS.SPECNAME property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "SPECNAME")]
        public string SpecName { get; set; }

        /// <summary>
        ///   Gets or sets the RESULTSPECS.SPECTYPE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "SPECTYPE")]
        public string SpecType { get; set; }

        /// <summary>
        ///   Gets or sets the RESULTSPECS.RESULTPART property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "RESULTPART")]
        public string ResultPart { get; set; }

        /// <summary>
        ///   Gets or sets the RESULTSPECS.NUMVALUE1 property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "NUMVALUE1")]
        public decimal NumValue1 { get; set; }

        /// <summary>
        ///   Gets or sets the RESULTSPECS.NUMVALUE2 property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "NUMVALUE2")]
        public decimal NumValue2 { get; set; }

        /// <summary>
        ///   Gets or sets the RESULTSPECS.TEXTVALUE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "TEXTVALUE")]
        public string TextValue { get; set; }
    }
}
