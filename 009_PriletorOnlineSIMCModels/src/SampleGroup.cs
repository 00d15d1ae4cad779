/*
 * Carries a batch for XmlSerializer: GROUPS holding GROUP items, SAMPLES holding Sample records
 * and ERRORS holding SIMCException items. A null array is not written, and an absent wrapper
 * leaves it null.
 */
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    public class SampleGroup
    {
        #region Properties

        [XmlArrayItem(typeof(Group), ElementName = "GROUP")]
        [XmlArray(ElementName = "GROUPS")]
        public Group[] Groups { get; set; }

        [XmlArrayItem(typeof(Sample), ElementName = "SAMPLE")]
        [XmlArray(ElementName = "SAMPLES")]
        public Sample[] Samples { get; set; }

        [XmlArrayItem(typeof(SIMCException), ElementName = "ERROR")]
        [XmlArray(ElementName = "ERRORS")]
        public SIMCException[] Exceptions { get; set; }

        #endregion
    }
}
