/*
 * Holds setting models, chiefly the document-report settings read from XML. DocReportSettingsModel
 * maps a DOCREPORT_SETTINGS root whose header values are attributes and whose four option groups
 * are lists of Parameter and ParameterValue pairs. The typed views on top of it (the two dates,
 * EmailSettings and ExportToMail) are computed from the raw strings on every read, with nothing
 * cached. Only the raw strings take part in XML serialization. Holidays, sync ranges and
 * validation day windows are plain data holders.
 */
using System;
using System.Linq;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Represent a setting grouped by area.
    /// </summary>
    public class SettingModel : BaseModel
    {
        public string Key { get; set; } // unique key for each rule in every area.

        public object Value { get; set; } // value of rule.
    }

    /// <summary>
    /// Represent a doc report email settings
    /// </summary>
    public class DocReportEmailSettings
    {
        public string SenderAddress { get; set; }

        public string[] ToAddresses { get; set; }

        public string[] CcAddresses { get; set; }

        public string[] BccAddresses { get; set; }

        public string SentOnBehalf { get; set; }

        public bool ReadReceipt { get; set; }
    }

    /// <summary>
    /// Represent a single item of file setting content
    /// </summary>
    public class DocReportSettingsConfigOptionModel
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Parameter")]
        public string Parameter { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ParameterValue")]
        public string ParameterValue { get; set; }
    }

    /// <summary>
    /// Represent a file setting content
    /// </summary>
    [System.Serializable]
    [System.Xml.Serialization.XmlRoot(ElementName = "DOCREPORT_SETTINGS")]
    public class DocReportSettingsModel
    {
        public const string REPORT_FILE_CONFIG_NAME = "REPORT_FILE";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ReportType")]
        public string ReportType { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Organization")]
        public string Organization { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "CreatedBy")]
        public string CreatedBy { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ModifiedBy")]
        public string ModifiedBy { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Workstation")]
        public string Workstation { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "DataModelName")]
        public string DataModelName { get; set; }

        /// <summary>
        /// Raw attribute text. The typed CreatedDate below reads and writes through it, so this is
        /// the single store for the value.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "CreatedDate")]
        public string CreatedDateString { get; set; }

        /// <summary>
        /// The getter returns null for null text; otherwise it uses DateTime.Parse under the
        /// current culture, which throws FormatException for text that is not a date. The setter
        /// clears the text for null; otherwise ToString() writes it in the current culture's
        /// general format. The round trip is reliable only when reading and writing use cultures
        /// that agree on that format, and fractions of a second are lost because the general format
        /// stops at seconds.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DateTime? CreatedDate
        {
            get
            {
                return CreatedDateString != null ? DateTime.Parse(CreatedDateString) : default(DateTime?);

            }
            set
            {
                CreatedDateString = value?.ToString();
            }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ModifyDate")]
        public string ModifyDateString { get; set; }

        /// <summary>
        /// Follows the same parse and format rules as CreatedDate, over ModifyDateString.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DateTime? ModifyDate
        {
            get
            {
                return ModifyDateString != null ? DateTime.Parse(ModifyDateString) : default(DateTime?);

            }
            set
            {
                ModifyDateString = value?.ToString();
            }
        }

        /// <summary>
        /// Each group becomes a wrapper element holding CONFIG_OPTION children, each with Parameter
        /// and ParameterValue attributes. Options are looked up by Parameter, so order within a
        /// group matters only when a Parameter repeats, and then the first entry wins.
        /// </summary>
        [System.Xml.Serialization.XmlArray(ElementName = "GENERAL_SETTINGS")]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "CONFIG_OPTION", Type = typeof(DocReportSettingsConfigOptionModel))]
        public System.Collections.Generic.List<DocReportSettingsConfigOptionModel> GeneralSettings { get; set; }

        [System.Xml.Serialization.XmlArray(ElementName = "PREVIEW_SETTINGS")]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "CONFIG_OPTION", Type = typeof(DocReportSettingsConfigOptionModel))]
        public System.Collections.Generic.List<DocReportSettingsConfigOptionModel> PreviewSettings { get; set; }

        [System.Xml.Serialization.XmlArray(ElementName = "EXPORT_SETTINGS")]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "CONFIG_OPTION", Type = typeof(DocReportSettingsConfigOptionModel))]
        public System.Collections.Generic.List<DocReportSettingsConfigOptionModel> ExportSettings { get; set; }

        [System.Xml.Serialization.XmlArray(ElementName = "EMAIL_SETTINGS")]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "CONFIG_OPTION", Type = typeof(DocReportSettingsConfigOptionModel))]
        public System.Collections.Generic.List<DocReportSettingsConfigOptionModel> EmailSettingsRaw { get; set; }

        /// <summary>
        /// Recomputed on every read, with no caching. If EMAIL_SETTINGS was absent and the
        /// list is null, every value is left at its default.
        /// </summary>
        public DocReportEmailSettings EmailSettings 
        {
            get
            {
                // Each value comes from the first option whose Parameter matches exactly and
                // case-sensitively. The three address lists split on ';' and drop empty pieces
                // without trimming, so "p;;q;" gives ["p","q"] and "p; q" gives ["p"," q"]. A
                // missing option leaves the list null, not empty. ReadReceipt is false when the
                // option is missing, accepts "true" or "false" in any case, and throws
                // FormatException for other text such as "1".
                return new DocReportEmailSettings()
                {
                    SenderAddress = EmailSettingsRaw?.FirstOrDefault(x => x.Parameter == "SMTP_SENDEREMAIL")?.ParameterValue,
                    CcAddresses = EmailSettingsRaw?.FirstOrDefault(x => x.Parameter == "SMTP_CC")?.ParameterValue?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                    ToAddresses = EmailSettingsRaw?.FirstOrDefault(x => x.Parameter == "SMTP_TO")?.ParameterValue?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                    BccAddresses = EmailSettingsRaw?.FirstOrDefault(x => x.Parameter == "SMTP_BCC")?.ParameterValue?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                    SentOnBehalf = EmailSettingsRaw?.FirstOrDefault(x => x.Parameter == "SMTP_SENTONBEHALF")?.ParameterValue,
                    ReadReceipt = Convert.ToBoolean(EmailSettingsRaw?.FirstOrDefault(x => x.Parameter == "SMTP_READRECEIPT")?.ParameterValue, System.Globalization.CultureInfo.InvariantCulture),
                };
            }
        }

        public bool ExportToMail
        {
            get
            {
                // IS_EXPORT is parsed the same way as ReadReceipt: a missing option or a null
                // ExportSettings gives false, and other non-boolean text throws. Only after that
                // is the destination compared with "Mail" by exact, case-sensitive match, so
                // "mail" yields false.
                if (Convert.ToBoolean(ExportSettings?.FirstOrDefault(x => x.Parameter == "IS_EXPORT")?.ParameterValue, System.Globalization.CultureInfo.InvariantCulture))
                {
                    return ExportSettings?.FirstOrDefault(x => x.Parameter == "EXPORT_FILEDESTINATION")?.ParameterValue == "Mail";
                }

                return false;
            }
        }
    }

    /// <summary>
    /// Represent a holiday in organization.
    /// </summary>
    public class HolidayModel
    {
        public DateTime HolidayDate { get; set; } // holiday's date (can be recurring one)

        public string Description { get; set; } // holiday's description
    }

    /// <summary>
    /// Represent a synchronization range for samples.
    /// </summary>
    public class SyncRangeModel
    {
        public int SyncRangeDefault { get; set; }

        public int SyncRangeMaxixum { get; set; }
    }

    /// <summary>
    /// Represent a validation day range
    /// </summary>
    public class ValidationDaysModel
    {
        public int ValidDaysBack { get; set; }

        public int ValidDaysForward { get; set; }
    }
}
