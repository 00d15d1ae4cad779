using System;
using System.Globalization;
using System.Xml.Serialization;
using Priletor.Online.SIMC.Models.Enums;
using Priletor.Online.SIMC.Models.Interfaces;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a MailListAddress entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class MailListAddress
    {
        /// <summary>
        ///   Gets or sets the property data.
        /// </summary>
        [XmlAttribute(AttributeName = "MLRNUM")]
        public int MLRNum { get; set; }

        /// <summary>
        ///   MAILLISTADDRESS.DOCTYPE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "DOCTYPE")]
        public string DocType { get; set; }

        /// <summary>
        ///   MAILLISTADDRESS.ADDRTYPE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "ADDRTYPE")]
        public string AddrType { get; set; }

        /// <summary>
        ///   MAILLISTADDRESS.PRIMARY property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "PRIMARY")]
        public string XPrimary
        {
            // Emits "True" or "False" for PRIMARY on every write.
            get => Primary.ToString(CultureInfo.InvariantCulture);
            // Empty or absent PRIMARY reads as false. Any text other than true or false, in any
            // letter case, throws FormatException.
            set => Primary = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Excluded from serialization, so PRIMARY is read and written only as text through
        /// XPrimary.
        /// </summary>
        [XmlIgnore]
        public bool Primary { get; set; }
        /// <summary>
        ///   MAILLISTADDRESS.MLREFERENCE
        /// </summary>
        [XmlAttribute(AttributeName = "MLREFERENCE")]
        public string MlReference { get; set; }

        /// <summary>
        /// These element names are matched exactly as spelled. Changing them stops existing
        /// templates from filling MailUserFields.
        /// </summary>
        [XmlArray(ElementName = "MALILISTADDRUSERFIELDS")]
        [XmlArrayItem(ElementName = "MALILISTADDRUSERFIELD", Type = typeof(MailListAddressUserField))]
        public MailListAddressUserField[] MailUserFields { get; set; }
    }
}
