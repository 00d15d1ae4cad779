/*
 * Defines the XML shape of one analysis assigned to a sample, as read and written by
 * XmlSerializer. Scalar fields become upper-case attributes, and comments, SI forms, component
 * analytes and document objects become wrapped child lists. Dates and flags are not bound
 * directly. Each has an [XmlIgnore] typed property plus a string proxy prefixed X that carries the
 * attribute and converts with the invariant culture. Component analytes in turn hold
 * ComponentResult entries, so one AssignedAnalysis carries an analysis down to its individual
 * results.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    /// XmlSerializer fills instances through the implicit parameterless constructor and the public
    /// setters. If a constructor with parameters is added, a parameterless one must be kept.
    /// </summary>
    public class AssignedAnalysis
    {
        [XmlAttribute(AttributeName = "ANALYSISCODE")]
        public string AnalysisCode { get; set; }

        [XmlAttribute(AttributeName = "ANALYSISNAME")]
        public string AnalysisName { get; set; }

        [XmlAttribute(AttributeName = "ASSIGNEDANALYST")]
        public string AssignedAnalyst { get; set; }

        [XmlAttribute(AttributeName = "ASSIGNEDINSTR")]
        public string AssignedInstr { get; set; }

        [XmlAttribute(AttributeName = "SIFORM")]
        public string SIForm { get; set; }

        /// <summary>
        /// Price is read and written in XML number form, so a decimal point is expected whatever
        /// the machine culture; text such as 12,50 fails to deserialize.
        /// </summary>
        [XmlAttribute(AttributeName = "PRICE")]
        public double Price { get; set; }

        [XmlAttribute(AttributeName = "DEPT")]
        public string Dept { get; set; }

        /// <summary>
        /// This proxy carries DueDate in the DUEDATE attribute. The getter uses the invariant
        /// general format MM/dd/yyyy HH:mm:ss, so a due time of 2:05 PM comes out as 14:05:00.
        /// Milliseconds and DateTimeKind are lost on a round trip.
        /// </summary>
        [XmlAttribute(AttributeName = "DUEDATE")]
        public string XDueDate
        {
            get
            {
                return this.DueDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // DateTime.Parse throws on null or unreadable text, which aborts deserialization
                // of the whole document. An absent DUEDATE attribute never reaches this setter and
                // leaves DueDate at DateTime.MinValue.
                this.DueDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// [XmlIgnore] stops the typed value from also being emitted as its own child element next
        /// to the DUEDATE attribute.
        /// </summary>
        [XmlIgnore]
        public DateTime DueDate { get; set; }

        [XmlAttribute(AttributeName = "HOLDDAYS")]
        public int HoldDays { get; set; }

        [XmlAttribute(AttributeName = "RHOLDDAYS")]
        public int RHoldDays { get; set; }

        [XmlAttribute(AttributeName = "PAMLIMITS")]
        public string XPAMLimits
        {
            get
            {
                // Boolean text is written capitalised, True or False.
                return this.PAMLimits.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // Null or empty text gives false without calling Convert.ToBoolean. Other text
                // must read true or false in any letter case, with surrounding white space
                // allowed, or a FormatException is thrown, so 1 or yes are rejected.
                this.PAMLimits = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool PAMLimits { get; set; }

        [XmlAttribute(AttributeName = "STATUS")]
        public int Status { get; set; }

        [XmlAttribute(AttributeName = "QABATCHED")]
        public string XQABatched
        {
            get
            {
                return this.QABatched.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.QABatched = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool QABatched { get; set; }

        [XmlAttribute(AttributeName = "VALIDATOR")]
        public string Validator { get; set; }

        [XmlAttribute(AttributeName = "ANALYST")]
        public string Analyst { get; set; }

        /// <summary>
        /// VALDATE uses the same invariant round trip as DUEDATE. An attribute that is present but
        /// empty throws instead of leaving ValDate unset.
        /// </summary>
        [XmlAttribute(AttributeName = "VALDATE")]
        public string XValDate
        {
            get
            {
                return this.ValDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.ValDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public DateTime ValDate { get; set; }

        [XmlAttribute(AttributeName = "ANLNUMBER")]
        public int AnlNumber { get; set; }

        [XmlAttribute(AttributeName = "PRICEISSET")]
        public string XPriceIsSet
        {
            get
            {
                return this.PriceIsSet.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.PriceIsSet = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool PriceIsSet { get; set; }

        [XmlAttribute(AttributeName = "QUAL_TYPE")]
        public string Qual_Type { get; set; }

        [XmlAttribute(AttributeName = "RDUEDATE")]
        public string XRDueDate
        {
            get
            {
                return this.RDueDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.RDueDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public DateTime RDueDate { get; set; }

        [XmlAttribute(AttributeName = "RLT_TYPE")]
        public string Rlt_Type { get; set; }

        [XmlAttribute(AttributeName = "RLT2_TYPE")]
        public string Rlt2_Type { get; set; }

        [XmlAttribute(AttributeName = "RLTSOURCE")]
        public string RltSource { get; set; }

        [XmlAttribute(AttributeName = "STUDYGROUPCODE")]
        public string StudyGroupCode { get; set; }

        [XmlAttribute(AttributeName = "CONTAINERCODE")]
        public string ContainerCode { get; set; }

        [XmlAttribute(AttributeName ="AMDL")]
        public string AMDL { get; set; }

        [XmlAttribute(AttributeName = "NONREP")]
        public string XIsNonReportable
        {
            get
            {
                // Unlike PAMLIMITS, the text here is lowercased, so NONREP is written as true or
                // false. NONINV, ADDCOMPS and REPALL do the same, while the setters read either
                // casing.
                return this.IsNonReportable.ToString(CultureInfo.InvariantCulture).ToLower();
            }
            set
            {
                this.IsNonReportable = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool IsNonReportable { get; set; }

        [XmlAttribute(AttributeName = "NONINV")]
        public string XIsNonInvoiceable
        {
            get
            {
                return this.IsNonInvoiceable.ToString(CultureInfo.InvariantCulture).ToLower();
            }
            set
            {
                this.IsNonInvoiceable = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool IsNonInvoiceable { get; set; }

        [XmlAttribute(AttributeName = "ISCALCTRIGGER")]
        public string XIsCalcTrigger
        {
            get
            {
                return this.IsCalcTrigger.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.IsCalcTrigger = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool IsCalcTrigger { get; set; }

        [XmlAttribute(AttributeName = "ISCALCTARGET")]
        public string XIsCalcTarget
        {
            get
            {
                return this.IsCalcTarget.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.IsCalcTarget = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool IsCalcTarget { get; set; }

        [XmlAttribute(AttributeName = "ISXLCALCTRIGGER")]
        public string XIsXLCalcTrigger
        {
            get
            {
                return this.IsXLCalcTrigger.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.IsXLCalcTrigger = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool IsXLCalcTrigger { get; set; }

        [XmlAttribute(AttributeName = "ISXLCALCTARGET")]
        public string XIsXLCalcTarget
        {
            get
            {
                return this.IsXLCalcTarget.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.IsXLCalcTarget = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool IsXLCalcTarget { get; set; }

        [XmlAttribute(AttributeName = "XLCALCULATIONCODE")]
        public string XLCalculationCode { get; set; }

        [XmlAttribute(AttributeName = "CALCULATIONFUNCTION")]
        public string CalculationFunction { get; set; }

        [XmlAttribute(AttributeName = "AMODDATE")]
        public string XModDate
        {
            get
            {
                return this.ModDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.ModDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public DateTime ModDate { get; set; }

        [XmlAttribute(AttributeName = "AMODUSER")]
        public string ModUser { get; set; }

        [XmlAttribute(AttributeName = "ADDCOMPS")]
        public string XAddComponentAnalyte_AddHoc
        {
            get
            {
                return this.AddComponentAnalyte_AddHoc.ToString(CultureInfo.InvariantCulture).ToLower();
            }
            set
            {
                this.AddComponentAnalyte_AddHoc = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool AddComponentAnalyte_AddHoc { get; set; }

        [XmlAttribute(AttributeName = "REPALL")]
        public string XReportAllComponents
        {
            get
            {
                return this.ReportAllComponents.ToString(CultureInfo.InvariantCulture).ToLower();
            }
            set
            {
                this.ReportAllComponents = !string.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public bool ReportAllComponents { get; set; }

        [XmlAttribute(AttributeName = "ASDATE")]
        public string XASDate
        {
            get
            {
                return this.ASDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // Only a null assignment takes the fallback; an empty string still goes to
                // DateTime.Parse and throws. XmlSerializer does not call this setter for a missing
                // ASDATE attribute, so in that case ASDate keeps DateTime.MinValue rather than the
                // fallback.
                if (value != null)
                {
                    this.ASDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    // The fallback is one day before ConfigurationConstants.MinValidDate, which
                    // places the value just below that bound.
                    this.ASDate = ConfigurationConstants.MinValidDate.AddDays(-1);
                }
            }
        }

        [XmlIgnore]
        public DateTime ASDate { get; set; }

        [XmlAttribute(AttributeName = "AEDATE")]
        public string XAEDate
        {
            get
            {
                return this.AEDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // AEDATE follows the same null fallback and empty-string behaviour as ASDATE.
                if (value != null)
                {
                    this.AEDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    this.AEDate = ConfigurationConstants.MinValidDate.AddDays(-1);
                }
            }

        }

        [XmlIgnore]
        public DateTime AEDate { get; set; }

        [XmlAttribute(AttributeName = "APRD")]
        public string XPrepDate
        {
            get
            {
                // An unset PrepDate is written as an empty APRD attribute instead of a formatted
                // DateTime.MinValue. When read back, the setter turns that empty text into null
                // again.
                if (!this.PrepDate.HasValue) { return String.Empty; }
                return this.PrepDate.Value.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // Null or empty text, or text that ToNullableDateTime cannot turn into a value,
                // stores null. Otherwise the conversion runs a second time on the same text to get
                // the stored value.
                this.PrepDate = !string.IsNullOrEmpty(value) && value.ToNullableDateTime().HasValue ? value.ToNullableDateTime() : null;
            }

        }

        /// <summary>
        /// Being nullable, PrepDate can record that no preparation date exists, unlike the other
        /// dates, which fall back to DateTime.MinValue.
        /// </summary>
        [XmlIgnore]
        public DateTime? PrepDate { get; set; }

        [XmlAttribute(AttributeName = "AOWNER")]
        public string AnlOwner { get; set; }

        [XmlAttribute(AttributeName = "AREADOWNER")]
        public string AnlReadOwner { get; set; }

        [XmlAttribute(AttributeName ="NOOFREPLICATES")]
        public int NumberOfReplicates { get; set; }

        [XmlAttribute(AttributeName ="REPLICATEMETHOD")]
        public string ReplicateMethod { get; set; }

        [XmlAttribute(AttributeName ="AREF")]
        public string ARef { get; set; }

        [XmlAttribute(AttributeName = "SELECTREPLICATEFROM")]
        public string SelectReplicateFrom { get; set; }

        [XmlAttribute(AttributeName ="CONTAINERHEADERACODE")]
        public string ContainerHeaderACode { get; set; }

        [XmlAttribute(AttributeName ="CONTAINERSIZE")]
        public string ContainerSize { get; set; }

        [XmlAttribute(AttributeName ="CONTAINERTYPE")]
        public string ContainerType { get; set; }

        [XmlAttribute(AttributeName ="PRESERVATIVE")]
        public string Preservative { get; set; }

        /// <summary>
        /// XmlArray wraps the items, so each Comment is a COMMENT element inside one COMMENTS
        /// element. A missing wrapper leaves the array null after deserialization, while an empty
        /// wrapper gives an empty array, so callers iterating it need a null check.
        /// </summary>
        [XmlArray(ElementName = "COMMENTS")]
        [XmlArrayItem(ElementName = "COMMENT", Type = typeof(Comment))]
        public Comment[] TheComments { get; set; }

        [XmlArray(ElementName = "SIFORMS")]
        [XmlArrayItem(ElementName = "SIFORM", Type = typeof(SIForm))]
        public SIForm[] AnlSIForms { get; set; }

        /// <summary>
        /// Each ComponentAnalyte carries its own COMPONENTRESULTS list, so results sit two levels
        /// below the analysis.
        /// </summary>
        [XmlArray(ElementName = "COMPONENTANALYTES")]
        [XmlArrayItem(ElementName = "COMPONENTANALYTE", Type = typeof(ComponentAnalyte))]
        public ComponentAnalyte[] Analytes { get; set; }

        [XmlArray(ElementName = "DOCUMENTOBJECTS")]
        [XmlArrayItem(ElementName = "DOCUMENTOBJECT", Type = typeof(DocumentObject))]
        public DocumentObject[] DocObjects { get; set; }
    }
}
