/*
 * Maps a GROUPTYPECONFIGURATION XML element to and from an object through XmlSerializer: NAME,
 * DESCRIPTION and three ALLOW_AD_HOC_GROUP_* attributes, plus three wrapped arrays of parameter,
 * special-info and document-object prompts. The three flags are kept in public bool fields. The
 * serializer reaches them only through string properties that convert on every read and write.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Priletor.Online.Models.BatchesModels
{
    [Serializable]
    [XmlRoot(ElementName = "GROUPTYPECONFIGURATION")]
    public class LogBatchConfigModel
    {
        /// <summary>
        /// Holds the parsed flag, so code can read a bool directly while the XML side goes through
        /// AllowUnspecifiedParams.
        /// </summary>
        public bool allowUnspecifiedParams;

        public bool allowUnspecifiedDocuments;

        public bool allowUnspecifiedSpecialInfos;

        [XmlAttribute(AttributeName = "NAME")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "DESCRIPTION")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "ALLOW_AD_HOC_GROUP_PARAMETERS")]
        public string AllowUnspecifiedParams
        {
            get => allowUnspecifiedParams.ToString();
            // Convert.ToBoolean accepts "true" or "false" in any letter case and returns false for
            // null; any other text throws FormatException. The getter writes bool.ToString(), so
            // an attribute read as "true" is written back as "True".
            set => allowUnspecifiedParams = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        [XmlAttribute(AttributeName = "ALLOW_AD_HOC_GROUP_DOCUMENTS")]
        public string AllowUnspecifiedDocuments
        {
            get => allowUnspecifiedDocuments.ToString();
            set => allowUnspecifiedDocuments = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        [XmlAttribute(AttributeName = "ALLOW_AD_HOC_GROUP_SPECIALINFO")]
        public string AllowUnspecifiedSpecialInfos
        {
            get { return allowUnspecifiedSpecialInfos.ToString(); }
            set { allowUnspecifiedSpecialInfos = Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        [XmlArray(ElementName = "PGPARAMETEPROMPTS")]
        [XmlArrayItem(ElementName = "PGPARAMETERPROMPT", Type = typeof(Parametr))]
        public Parametr[] Parameters { get; set; }

        [XmlArray(ElementName = "PGSPECINFOPROMPTS")]
        [XmlArrayItem(ElementName = "PGSPECINFOPROMPT", Type = typeof(SpecInfoPrompt))]
        public SpecInfoPrompt[] SpecInfoPrompts { get; set; }

        [XmlArray(ElementName = "PGDOCOBJPROMPTS")]
        [XmlArrayItem(ElementName = "PGDOCOBJPROMPT", Type = typeof(DocObjectPrompt))]
        public DocObjectPrompt[] DocObjectPrompts { get; set; }
    }
}
