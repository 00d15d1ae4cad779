using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Contains elements of the PaperworkConfiguration xml fragment of the template xml file.
    /// </summary>
    public class PaperworkConfiguration
    {
        /// <summary>
        ///   Gets or sets the Receipt xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "Receipt")]
        public string Receipt { get; set; }

        /// <summary>
        ///   Gets or sets the RoutingSheet xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "RoutingSheet")]
        public string RoutingSheet { get; set; }

        /// <summary>
        ///   Gets or sets the Worksheet xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "Worksheet")]
        public string Worksheet { get; set; }

        /// <summary>
        ///   Gets or sets the ReportTemplate xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "ReportTemplate")]
        public string ReportTemplate { get; set; }

        /// <summary>
        ///   Gets or sets the NoLabelPrinting xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "NoLabelPrinting")]
        public string XNoLabelPrinting
        {
            // Always yields "True" or "False", so the NoLabelPrinting attribute is written on
            // every serialization, even when the flag is false.
            get { return NoLabelPrinting.ToString(CultureInfo.InvariantCulture); }
            // Empty text reads as false. Other text must be true or false, in any letter case and
            // with surrounding whitespace allowed. Anything else, such as "1" or "yes", throws
            // FormatException during deserialization.
            set { NoLabelPrinting = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of NoLabelPrinting.
        /// </summary>
        [XmlIgnore]
        public bool NoLabelPrinting { get; set; }

        /// <summary>
        ///   Gets or sets the StandardLabel xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "StandardLabel")]
        public string XStandardLabel
        {
            // Round-trips as "True" or "False", which the setter below reads back unchanged.
            get { return StandardLabel.ToString(CultureInfo.InvariantCulture); }
            // An empty StandardLabel attribute leaves the flag false instead of failing to parse.
            set { StandardLabel = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of StandardLabel.
        /// </summary>
        [XmlIgnore]
        public bool StandardLabel { get; set; }

        /// <summary>
        ///   Gets or sets the CustomLabelProgram xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "CustomLabelProgram")]
        public string XCustomLabelProgram
        {
            // Emits the flag even when false, so the attribute is always present in written
            // templates.
            get { return CustomLabelProgram.ToString(CultureInfo.InvariantCulture); }
            // Empty text gives false; unrecognised text throws FormatException.
            set { CustomLabelProgram = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of CustomLabelProgram.
        /// </summary>
        [XmlIgnore]
        public bool CustomLabelProgram { get; set; }

        /// <summary>
        ///   Gets or sets the BartenderLabel xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "BartenderLabel")]
        public string XBartenderLabel
        {
            // Writes "True" or "False" in invariant form, matching what the setter accepts.
            get { return BartenderLabel.ToString(CultureInfo.InvariantCulture); }
            // Empty BartenderLabel text gives false; any value other than true or false throws.
            set { BartenderLabel = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of BartenderLabel.
        /// </summary>
        [XmlIgnore]
        public bool BartenderLabel { get; set; }

        /// <summary>
        ///   Gets or sets the LabelName xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "LabelName")]
        public string LabelName { get; set; }

        /// <summary>
        ///   Gets or sets the LabelFormat xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "LabelFormat")]
        public string LabelFormat { get; set; }

        /// <summary>
        ///   Gets or sets the AllowLabelIntranetPrinting xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "AllowLabelIntranetPrinting")]
        public string XAllowLabelIntranetPrinting
        {
            // Always present in output as "True" or "False".
            get { return AllowLabelIntranetPrinting.ToString(CultureInfo.InvariantCulture); }
            // Empty text gives false; other values must parse as a boolean or deserialization
            // fails.
            set { AllowLabelIntranetPrinting = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of AllowLabelIntranetPrinting.
        /// </summary>
        [XmlIgnore]
        public bool AllowLabelIntranetPrinting { get; set; }

        /// <summary>
        ///   Gets or sets the CustomLabelProgramPath xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "CustomLabelProgramPath")]
        public string CustomLabelProgramPath { get; set; }

        /// <summary>
        ///   Gets or sets the PrintCopies xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "PrintCopies")]
        public int PrintCopies { get; set; }

        /// <summary>
        ///   Gets or sets the ReportPath xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "ReportPath")]
        public string ReportPath { get; set; }

        /// <summary>
        ///   Gets or sets the CollectionCreatedPrintReportAuto xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "CollectionCreatedPrintReportAuto")]
        public string XCollectionCreatedPrintReportAuto
        {
            // Always writes "True" or "False", so a round trip never produces the empty value the
            // setter below cannot read.
            get { return CollectionCreatedPrintReportAuto.ToString(CultureInfo.InvariantCulture); }
            // This setter has no empty-string check. An empty attribute throws FormatException,
            // which XmlSerializer reports as InvalidOperationException. An absent attribute never
            // reaches the setter and leaves the flag false.
            set { CollectionCreatedPrintReportAuto = Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of CollectionCreatedPrintReportAuto.
        /// </summary>
        [XmlIgnore]
        public bool CollectionCreatedPrintReportAuto { get; set; }

        /// <summary>
        ///   Gets or sets the CollectionCreatedPrintReportOption xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "CollectionCreatedPrintReportOption")]
        public string XCollectionCreatedPrintReportOption
        {
            // Written as "True" or "False" on every serialization.
            get { return CollectionCreatedPrintReportOption.ToString(CultureInfo.InvariantCulture); }
            // An empty attribute throws here rather than reading as false; an absent one leaves
            // false.
            set { CollectionCreatedPrintReportOption = Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of CollectionCreatedPrintReportOption.
        /// </summary>
        [XmlIgnore]
        public bool CollectionCreatedPrintReportOption { get; set; }

        /// <summary>
        ///   Gets or sets the DataReviewPrintReportAuto xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "DataReviewPrintReportAuto")]
        public string XDataReviewPrintReportAuto
        {
            // Emits "True" or "False", which the setter below parses back.
            get { return DataReviewPrintReportAuto.ToString(CultureInfo.InvariantCulture); }
            // Text must be true or false, in any letter case; empty or other text throws
            // FormatException.
            set { DataReviewPrintReportAuto = Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of DataReviewPrintReportAuto.
        /// </summary>
        [XmlIgnore]
        public bool DataReviewPrintReportAuto { get; set; }

        /// <summary>
        ///   Gets or sets the DataReviewPrintReportOption xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "DataReviewPrintReportOption")]
        public string XDataReviewPrintReportOption
        {
            // Always written, even when false.
            get { return DataReviewPrintReportOption.ToString(CultureInfo.InvariantCulture); }
            // Empty text throws here, unlike the label flags above.
            set { DataReviewPrintReportOption = Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of DataReviewPrintReportOption.
        /// </summary>
        [XmlIgnore]
        public bool DataReviewPrintReportOption { get; set; }

        /// <summary>
        ///   Gets or sets the ElectronicSignature xml attribute of the PaperworkConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "ElectronicSignature")]
        public string XElectronicSignature
        {
            // Written as "True" or "False" for every template.
            get { return ElectronicSignature.ToString(CultureInfo.InvariantCulture); }
            // ElectronicSignature must be true or false when present; empty text throws, and an
            // absent attribute leaves false.
            set { ElectronicSignature = Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }

        /// <summary>
        ///   Model property that follows the result of evaluating the underlying string value of ElectronicSignature.
        /// </summary>
        [XmlIgnore]
        public bool ElectronicSignature { get; set; }
    }
}
