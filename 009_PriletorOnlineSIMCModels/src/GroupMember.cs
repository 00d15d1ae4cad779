using Priletor.Online.SIMC.Models.Enums;
using System.Xml.Serialization;
using Priletor.Online.SIMC.Models.Interfaces;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    /// Describes a GroupMember entity and encapsulates the properties that describes the entity's characteristics.
    /// </summary>
    public class GroupMember
    {
        /// <summary>
        ///   Gets or sets the property data.
        /// </summary>
        [XmlAttribute(AttributeName = "MEMBNUM")]
        public int MemberNumber { get; set; }

        /// <summary>
        ///   Gets or sets the GROUPMEMBERS.MEMBERID property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "MEMBERID")]
        public string MemberID { get; set; }

        /// <summary>
        ///   GROUPMEMBERS.MEMBERTYPE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "MEMBERTYPE")]
        public string MemberType { get; set; }
    }
}
