using System.Xml.Serialization;
using Priletor.Online.SIMC.Models.Interfaces;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Describes a Containers entity and encapsulates the properties that describe the entity's characteristics.
    /// </summary>
    public class Containers
    {
        /// <summary>
        ///   Gets or sets the property data.
        /// </summary>
        [XmlElement(ElementName = "ASSIGNEDCONTAINER")]
        public Container[] Items { get; set; }
    }
}
