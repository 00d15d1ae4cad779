using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Contains the xml elements of the UserPrograms xml fragment of the template xml file.
    /// </summary>
    public class UserProgram
    {
        /// <summary>
        ///   Gets or sets the Path xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "Path")]
        public string Path { get; set; }

        /// <summary>
        ///   Gets or sets the RunStyle xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "RunStyle")]
        public string RunStyle { get; set; }

        /// <summary>
        ///   Gets or sets the RunType xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "RunType")]
        public string RunType { get; set; }

        /// <summary>
        ///   Gets or sets the Password xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "Password")]
        public string Password { get; set; }

        /// <summary>
        ///   Gets or sets the CommandLine xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "CommandLine")]
        public string CommandLine { get; set; }

        /// <summary>
        ///   Gets or sets the AllowWaitToComplete xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowWaitToComplete")]
        public string AllowWaitToComplete { get; set; }

        /// <summary>
        ///   Gets or sets the AllowSendDB xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowSendDB")]
        public string AllowSendDB { get; set; }

        /// <summary>
        ///   Gets or sets the AllowSendSampleID xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowSendSampleID")]
        public string AllowSendSampleID { get; set; }

        /// <summary>
        ///   Gets or sets the AllowSendSampleList xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowSendSampleList")]
        public string AllowSendSampleList { get; set; }

        /// <summary>
        ///   Gets or sets the AllowSendLogBatch xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowSendLogBatch")]
        public string AllowSendLogBatch { get; set; }

        /// <summary>
        ///   Gets or sets the AllowSendInitials xml attribute of the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowSendInitials")]
        public string AllowSendInitials { get; set; }
    }
}
