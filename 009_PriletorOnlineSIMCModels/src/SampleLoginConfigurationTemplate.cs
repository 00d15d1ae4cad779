using System;
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Contains the elements of the TEMPLATE xml fragment of the template xml file.
    /// </summary>
    [XmlRoot(ElementName = "Template"), Serializable]    
    public class SampleLoginConfigurationTemplate
    {
        /// <summary>
        ///   Contains the array of SampleLoginConfiguration items in the SampleLoginConfiguration fragment of the template xml file.
        /// </summary>
        [XmlArray(ElementName = "SampleLoginConfiguration")]
        [XmlArrayItem(ElementName = "CONTROL", Type = typeof(SampleLoginConfiguration))]
        public SampleLoginConfiguration[] SampleLoginConfiguration { get; set; }

        /// <summary>
        ///   Contains the array of LocationListSearchConfiguration items in the LocationListSearchConfiguration fragment of the template xml file.
        /// </summary>
        [XmlArray(ElementName = "LocationListSearchConfiguration")]
        [XmlArrayItem(ElementName = "COLUMN", Type = typeof(LocationListSearchConfiguration))]
        public LocationListSearchConfiguration[] LocationListSearchConfiguration { get; set; }

        /// <summary>
        ///   Contains the array of AnalysisSearchConfiguration items in the AnalysisSearchConfiguration fragment of the template xml file.
        /// </summary>
        [XmlArray(ElementName = "AnalysisSearchConfiguration")]
        [XmlArrayItem(ElementName = "COLUMN", Type = typeof(AnalysisSearchConfiguration))]
        public AnalysisSearchConfiguration[] AnalysisSearchConfiguration { get; set; }

        /// <summary>
        ///   Contains the array of LoggedSampleStatusConfiguration items in the LoggedSampleStatusConfiguration fragment of the template xml file.
        /// </summary>
        [XmlArray(ElementName = "LoggedSampleStatusConfiguration")]
        [XmlArrayItem(ElementName = "Field", Type = typeof(LoggedSampleStatusConfiguration))]
        public LoggedSampleStatusConfiguration[] LoggedSampleStatusConfiguration { get; set; }

        /// <summary>
        ///   Gets or sets the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlElement(ElementName = "PaperworkConfiguration")]
        public PaperworkConfiguration PaperworkConfiguration { get; set; }

        /// <summary>
        ///   Contains the array of UserProgram values in the UserPrograms fragment of the template xml file.
        /// </summary>
        [XmlArray(ElementName = "UserPrograms")]
        [XmlArrayItem(ElementName = "UserProgram", Type = typeof(UserProgram))]
        public UserProgram[] UserPrograms { get; set; }

        /// <summary>
        ///   Gets or sets the GroupConfiguration fragment of the template xml file.
        /// </summary>
        [XmlElement(ElementName = "GROUPCONFIGURATION")]
        public GroupConfiguration GroupConfiguration { get; set; }

        /// <summary>
        ///   Gets or sets the DateTimeSampleConfiguration fragment of the template xml file.
        /// </summary>
        [XmlElement(ElementName = "DATETIMESAMPLECONFIGURATION")]
        public DateTimeSampleConfiguration DateTimeSampleConfiguration { get; set; }

        /// <summary>
        ///   Gets or sets the MaximumSamples fragment of the template xml file.
        /// </summary>
        [XmlElement(ElementName = "MaximumSamples")]
        public MaximumSamples MaximumSamples { get; set; }

        /// <summary>
        ///   Gets or sets the FieldsFrozen fragment of the template xml file.
        /// </summary>
        [XmlElement(ElementName = "FieldsFrozen")]
        public FieldsFrozen FieldsFrozen { get; set; }

        /// <summary>
        ///   Gets or sets the DistanceLimit fragment of the template xml file.
        /// </summary>
        [XmlElement(ElementName = "DistanceLimit")]
        public DistanceLimit DistanceLimit { get; set; }

        /// <summary>
        ///   Gets or sets the InitialState fragment of the template xml file.
        /// </summary>
        [XmlElement(ElementName = "InitialState")]
        public InitialState InitialState { get; set; }
    }
}
