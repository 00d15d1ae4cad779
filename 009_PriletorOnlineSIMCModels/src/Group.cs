using System;
using Priletor.Online.SIMC.Models.Interfaces;
using Priletor.Online.SIMC.Models.Message;
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a Group entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class Group
    {
        /// <summary>
        ///   Gets or sets the GROUPS.GROUPID property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "GROUPID")]
        public string GroupID { get; set; }

        /// <summary>
        ///   Gets or sets the GROUPS.GROUPTITLE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "GROUPTITLE")]
        public string GroupTitle { get; set; }

        /// <summary>
        ///   Gets or sets the GROUPS.GROUPTYPE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "GROUPTYPE")]
        public string GroupType { get; set; }

        /// <summary>
        ///   Gets or sets the GROUPS.CREATEDBY property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "CREATEDBY")]
        public string CreatedBy { get; set; }

        /// <summary>
        ///   Gets or sets the GROUPS.CREATEDATE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "CREATEDATE")]
        public DateTime CreateDate { get; set; }

        /// <summary>
        ///   Gets or sets the array of GroupParam entities associated with the instance.
        /// </summary>
        [XmlArray(ElementName = "GROUPPARAMS")]
        [XmlArrayItem(ElementName = "GROUPPARAM", Type = typeof(GroupParam))]
        public GroupParam[] TheGroupParams { get; set; }

        /// <summary>
        ///   Gets or sets the array of GroupMember entities associated with the instance.
        /// </summary>
        [XmlArray(ElementName = "GROUPMEMBERS")]
        [XmlArrayItem(ElementName = "GROUPMEMBER", Type = typeof(GroupMember))]
        public GroupMember[] TheGroupMembers { get; set; }

        /// <summary>
        ///   Gets or sets the array of DocumentObject entities associated with the instance.
        /// </summary>
        [XmlArray(ElementName = "DOCUMENTOBJECTS")]
        [XmlArrayItem(ElementName = "DOCUMENTOBJECT",Type = typeof(DocumentObject))]
        public DocumentObject[] TheDocumentObjects { get; set; }

        /// <summary>
        ///   Gets or sets the array of SIForm entities associated with the instance.
        /// </summary>
        [XmlArray(ElementName = "SIFORMS")]
        [XmlArrayItem(ElementName = "SIFORM", Type = typeof(SIForm))]
        public SIForm[] GroupSIForms { get; set; }

        /// <summary>
        ///   Gets or sets the array of Comment entities associated with the instance.
        /// </summary>
        [XmlArray(ElementName = "COMMENTS")]
        [XmlArrayItem(ElementName = "COMMENT", Type = typeof(Comment))]
        public Comment[] TheComments { get; set; }

        /// <summary>
        ///   Gets or sets the array of MailListAddress entities associated with the instance.
        /// </summary>
        [XmlArray(ElementName = "MAILLISTADDRESSES")]
        [XmlArrayItem(ElementName = "MAILLISTADDRESS", Type = typeof(MailListAddress))]
        public MailListAddress[] TheMailListAddresses { get; set; }
    }
}
