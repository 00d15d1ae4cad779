using System.Xml.Serialization;
using Priletor.Online.SIMC.Models.Enums;
using Priletor.Online.SIMC.Models.Interfaces;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a ReplicateResult entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class ReplicateResult 
    {
        /// <summary>
        ///   Gets or sets the RESULTS.REPL_RESULT property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "REPL_RESULT")]
        public string Repl_Result { get; set; }

        /// <summary>
        ///   Gets or sets the RESULTS.REPL_RESULT2 property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "REPL_RESULT2")]
        public string Repl_Result2 { get; set; }

        /// <summary>
        ///   Gets or sets the RESULTS.REPL_RESULTPART property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "REPL_RESULTPART")]
        public string Repl_ResultPart { get; set; } 

        /// <summary>
        ///   Gets or sets the RESULTS.REPL_REPLNUMBER property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "REPL_REPLNUMBER")]
        public int ReplicateNumber { get; set; }

        /// <summary>
        ///    Gets or sets the RESULTS.RESULTCHECKSUM property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "RESULTCHECKSUM")]
        public string ResultChecksum { get; set; }

        /// <summary>
        ///   Gets or sets the RESULTS.CHECKSUMVERSION property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "CHECKSUMVERSION")]
        public int ChecksumVersionNumber { get; set; }
    }
}
