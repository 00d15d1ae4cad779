using System.Xml.Serialization;
using Priletor.Online.SIMC.Models.Interfaces;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a GroupParam entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class GroupParam
    {
        /// <summary>
        ///   Gets or sets the GROUPPARAMS.PARAMNUMB property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "PARAMNUMB")]
        public int ParamNumber { get; set; }

        /// <summary>
        ///   Gets or sets the GROUPPARAMS.PARAMNAME property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "PARAMNAME")]
        public string ParamName { get; set; }

        /// <summary>
        ///   Gets or sets the GROUPPARAMS.PARAMTYPE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "PARAMTYPE")]
        public string ParamType { get; set; }

        /// <summary>
        ///   Gets or sets the GROUPPARAMS.PARAMVALUE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "PARAMVALUE")]
        public string ParamValue { get; set; }

    }
}
