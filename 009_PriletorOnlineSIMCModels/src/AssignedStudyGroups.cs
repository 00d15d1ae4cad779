/*
 * Holds repeated ASSIGNEDSTUDYGROUP elements that sit directly under the container element, with
 * no extra wrapper.
 */
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    public class AssignedStudyGroups
    {
        [XmlElement(ElementName = "ASSIGNEDSTUDYGROUP")]
        public AssignedStudyGroup[] Items { get; set; }
    }
}
