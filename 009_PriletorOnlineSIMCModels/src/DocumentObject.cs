using System.Xml.Serialization;
using Priletor.Online.SIMC.Models.Enums;
using Priletor.Online.SIMC.Models.Interfaces;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a Document entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class DocumentObject
    {
        /// <summary>
        ///   Gets or sets the DOCUMENTOBJECTS.DOCUMENTDESCRIPTION property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "DOCUMENTDESCRIPTION")]
        public string DocumentDescription { get; set; }

        /// <summary>
        ///   Gets or sets the DOCUMENTOBJECTS.ORIGINALFILESPECIFICATION property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "ORIGINALFILESPECIFICATION")]
        public string OriginalFileSpecification { get; set; }

        /// <summary>
        ///   Gets or sets the DOCUMENTOBJECTS.DOCUMENTNUMBER property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "DOCUMENTNUMBER")]
        public int DocumentNumber { get; set; }

        /// <summary>
        ///   Gets or sets the DOCUMENTOBJECTS.DOCOBJECTASSOCIATIONTYPE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "DOCOBJECTASSOCIATIONTYPE")]
        public DocumentObjectAssociationType DocObjectAssociationType { get; set; }

        /// <summary>
        ///   Gets or sets the DOCUMENTOBJECTS.SAMPLENO property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "SAMPLENO")]
        public string SampleNo { get; set; }

        /// <summary>
        ///   Gets or sets the DOCUMENTOBJECTS.ACODE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "ACODE")]
        public string ACode { get; set; }

        /// <summary>
        ///   Gets or sets the DOCUMENTOBJECTS.GROUPID property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "GROUPID")]
        public string GroupID { get; set; }

        /// <summary>
        ///   Gets or sets the DOCUMENTOBJECTS.OBJTYPE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "OBJTYPE")]
        public string ObjectType { get; set; }
    }
}
