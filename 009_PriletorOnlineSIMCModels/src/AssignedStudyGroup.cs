/*
 * Maps one study group attached to a sample to XML attributes, with the price-is-set flag carried
 * through a string proxy and an [XmlIgnore] boolean, the same pattern AssignedAnalysis uses.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    public class AssignedStudyGroup
    {
        [XmlAttribute(AttributeName = "STUDYGROUPCODE")]
        public string StudyGroupCode { get; set; }

        [XmlAttribute(AttributeName = "STUDYGROUPDESCRIPTION")]
        public string StudyGroupDescription { get; set; }

        [XmlAttribute(AttributeName = "STUDYGROUPPRICE")]
        public double StudyGroupPrice { get; set; }

        [XmlAttribute(AttributeName = "STUDYGROUPPRICEISSET")]
        public string XStudyGroupPriceIsSet
        {
            get
            {
                return this.StudyGroupPriceIsSet.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // The flag is written as True or False. Null or empty text reads as false, and any
                // text other than true or false in some casing throws FormatException.
                this.StudyGroupPriceIsSet = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool StudyGroupPriceIsSet { get; set; }

    }
}
