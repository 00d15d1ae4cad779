using System;
using System.Globalization;
using Priletor.Online.SIMC.Models.Enums;
using Priletor.Online.SIMC.Models.Helpers;
using Priletor.Online.SIMC.Models.Interfaces;
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a Container entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class Container
    {
        /// <summary>
        ///   Gets or sets the ASSIGNEDCONTAINER.CONTAINERCODE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "CONTAINERCODE")]
        public string ContainerCode { get; set; }

        /// <summary>
        ///   Gets or sets the ASSIGNEDCONTAINER.CONTAINERDESCRIPTION property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "CONTAINERDESCRIPTION")]
        public string ContainerDescription { get; set; }

        /// <summary>
        ///   Gets or sets the ASSIGNEDCONTAINER.CONTAINERPRICE property of the instance.
        /// </summary>
        [XmlAttribute(AttributeName = "CONTAINERPRICE")]
        public double ContainerPrice { get; set; }

        /// <summary>
        ///   Gets the ContainerPriceIsSet property.
        /// </summary>
        [XmlAttribute(AttributeName = "CONTAINERPRICEISSET")]
        public string XContainerPriceIsSet
        {
            // Written as "True" or "False", so CONTAINERPRICEISSET is emitted even when no price
            // is set.
            get => ContainerPriceIsSet.ToString(CultureInfo.InvariantCulture);
            // Empty text reads as false; other text must be true or false in any letter case, or
            // deserialization throws.
            set => ContainerPriceIsSet = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An absent CONTAINERPRICE and a price of 0 both read as 0, so only this flag tells them
        /// apart.
        /// </summary>
        [XmlIgnore]
        public bool ContainerPriceIsSet { get; set; }
    }
}
