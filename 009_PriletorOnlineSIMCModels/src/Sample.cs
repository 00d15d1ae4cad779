/*
 * Maps one sample record to and from XML through XmlSerializer. Every scalar is stored as an
 * attribute, and each child collection is a wrapper element holding repeated items. Strings,
 * integers and doubles bind directly. Dates, flags and optional numbers go through string or Int32
 * proxy properties, whose accessors convert to and from an XmlIgnore'd typed property using the
 * invariant culture. Other code uses the typed properties while the serializer touches only the
 * proxies, so the two sides of each pair must stay in step. Three encodings sit side by side:
 * dates with a fallback, nullable values written as empty text, and flags as "True"/"False" text
 * or as -1/0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml.Serialization;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    /// XmlSerializer creates the instance through the implicit parameterless constructor and then
    /// calls the setter of each attribute it finds. Any property whose attribute is absent keeps
    /// its default value.
    /// </summary>
    public class Sample
    {
        #region Properties

        [XmlAttribute(AttributeName = "SAMPNO")]
        public String SampNo { get; set; }

        [XmlAttribute(AttributeName = "LOCCODE")]
        public String LocCode { get; set; }

        [XmlAttribute(AttributeName = "SSTATUS")]
        public String SStatus { get; set; }

        [XmlAttribute(AttributeName = "LOCDESCR")]
        public String LocDescr { get; set; }

        [XmlAttribute(AttributeName = "PROJECT")]
        public String Project { get; set; }

        [XmlAttribute(AttributeName = "REPNAME")]
        public String RepName { get; set; }

        [XmlAttribute(AttributeName = "INVNAME")]
        public String InvName { get; set; }

        [XmlAttribute(AttributeName = "LOGBATCH")]
        public String LogBatch { get; set; }

        [XmlAttribute(AttributeName = "LOGUSER")]
        public String LogUser { get; set; }

        [XmlAttribute(AttributeName = "SUBDATE")]
        public string XSubDate
        {
            // Writes the invariant culture's general format: month/day/year with a 24-hour time.
            // The text therefore does not change with the server's regional settings.
            get { return SubDate.ToString(CultureInfo.InvariantCulture); }
            // Null, empty or unparseable text never throws; it sets SubDate to LegacyDefaultDate
            // instead. A missing SUBDATE attribute is different, because the setter is never
            // called and SubDate stays DateTime.MinValue. AllowWhiteSpaces lets padded text still
            // parse.
            set { SubDate = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : ConfigurationConstants.LegacyDefaultDate; }
        }
        /// <summary>
        /// XmlIgnore keeps this DateTime out of the XML, so SUBDATE comes only from the string
        /// proxy above. Without it, the serializer would add a second, element-form copy of the
        /// date.
        /// </summary>
        [XmlIgnore]
        public DateTime SubDate { get; set; }

        [XmlAttribute(AttributeName = "REPADD1")]
        public String RepAdd1 { get; set; }

        [XmlAttribute(AttributeName = "REPADD2")]
        public String RepAdd2 { get; set; }

        [XmlAttribute(AttributeName = "REPADD3")]
        public String RepAdd3 { get; set; }

        [XmlAttribute(AttributeName = "REPADD4")]
        public String RepAdd4 { get; set; }

        [XmlAttribute(AttributeName = "REPADD5")]
        public String RepAdd5 { get; set; }

        [XmlAttribute(AttributeName = "INVADD1")]
        public String InvAdd1 { get; set; }

        [XmlAttribute(AttributeName = "INVADD2")]
        public String InvAdd2 { get; set; }

        [XmlAttribute(AttributeName = "INVADD3")]
        public String InvAdd3 { get; set; }

        [XmlAttribute(AttributeName = "INVADD4")]
        public String InvAdd4 { get; set; }

        [XmlAttribute(AttributeName = "INVADD5")]
        public String InvAdd5 { get; set; }

        [XmlAttribute(AttributeName = "COLDATE")]
        public String XColDate
        {
            get { return ColDate.ToString(CultureInfo.InvariantCulture); }
            // Same parse-or-fallback rule as SUBDATE, so an unreadable COLDATE becomes
            // LegacyDefaultDate rather than failing the whole document.
            set { ColDate = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : ConfigurationConstants.LegacyDefaultDate; }
        }
        [XmlIgnore]
        public DateTime ColDate { get; set; }

        [XmlAttribute(AttributeName = "DUEDATE")]
        public String XDueDate
        {
            get { return DueDate.ToString(CultureInfo.InvariantCulture); }
            // DUEDATE and RDUEDATE are read independently. Nothing in this class derives either
            // one from the other or from HoldDays and RHoldDays.
            set { DueDate = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : ConfigurationConstants.LegacyDefaultDate; }
        }
        [XmlIgnore]
        public DateTime DueDate { get; set; }

        [XmlAttribute(AttributeName = "RDUEDATE")]
        public String XRDueDate
        {
            get { return RDueDate.ToString(CultureInfo.InvariantCulture); }
            set { RDueDate = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : ConfigurationConstants.LegacyDefaultDate; }
        }
        [XmlIgnore]
        public DateTime RDueDate { get; set; }

        [XmlAttribute(AttributeName = "INVDATE")]
        public String XInvDate
        {
            get { return InvDate.ToString(CultureInfo.InvariantCulture); }
            set { InvDate = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : ConfigurationConstants.LegacyDefaultDate; }
        }
        [XmlIgnore]
        public DateTime InvDate { get; set; }

        [XmlAttribute(AttributeName = "EXPDATE")]
        public String XExpDate
        {
            get { return ExpDate.ToString(CultureInfo.InvariantCulture); }
            set { ExpDate = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : ConfigurationConstants.LegacyDefaultDate; }
        }
        [XmlIgnore]
        public DateTime ExpDate { get; set; }

        [XmlAttribute(AttributeName = "REPDATE")]
        public String XRepDate
        {
            get { return RepDate.ToString(CultureInfo.InvariantCulture); }
            set { RepDate = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : ConfigurationConstants.LegacyDefaultDate; }
        }
        [XmlIgnore]
        public DateTime RepDate { get; set; }

        [XmlAttribute(AttributeName = "SAMPCOL")]
        public String SampCol { get; set; }

        [XmlAttribute(AttributeName = "PRICELIST")]
        public String PriceList { get; set; }

        [XmlAttribute(AttributeName = "PONUMBER")]
        public String PONumber { get; set; }

        /// <summary>
        /// Bound directly, so XmlSerializer parses it with XML schema rules, using '.' as the
        /// decimal separator. An empty or non-numeric BILLRATE makes deserialization throw instead
        /// of falling back.
        /// </summary>
        [XmlAttribute(AttributeName = "BILLRATE")]
        public Double BillRate { get; set; }

        [XmlAttribute(AttributeName = "SIFORM")]
        public String SIForm { get; set; }

        /// <summary>
        /// Same strictness as BILLRATE: an empty INVNO fails the read, because only the proxied
        /// attributes tolerate empty text.
        /// </summary>
        [XmlAttribute(AttributeName = "INVNO")]
        public Int32 InvNo { get; set; }

        [XmlAttribute(AttributeName = "OWNER")]
        public String Owner { get; set; }

        [XmlAttribute(AttributeName = "DOVAL")]
        public string XDoVal
        {
            get { return DoVal.ToString(CultureInfo.InvariantCulture); }
            // Null or empty text gives false. Any other text must be "True" or "False" in any
            // letter case, so values such as "1" or "yes" throw FormatException. The getter writes
            // "True" or "False".
            set { DoVal = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }  
        [XmlIgnore]
        public Boolean DoVal { get; set; }

        [XmlAttribute(AttributeName = "VALUSER")]
        public String ValUser { get; set; }

        [XmlAttribute(AttributeName = "VALDATE")]
        public String XValDate
        {
            get { return ValDate.ToString(CultureInfo.InvariantCulture); }
            // VALDATE uses the fallback rule, unlike the nullable times further down, so empty
            // text reads back as LegacyDefaultDate rather than as an absent value.
            set { ValDate = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var dt) ? dt : ConfigurationConstants.LegacyDefaultDate; }
        }
        [XmlIgnore]
        public DateTime ValDate { get; set; }

        [XmlAttribute(AttributeName = "DOSPEC")]
        public string XDoSpec
        {
            get { return DoSpec.ToString(CultureInfo.InvariantCulture); }
            // Same text-flag encoding as DOVAL: empty means false and anything other than
            // "True"/"False" throws.
            set { DoSpec = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }
        [XmlIgnore]
        public Boolean DoSpec { get; set; }

        [XmlAttribute(AttributeName = "DOINV")]
        public string XDoInv
        {
            get { return DoInv.ToString(CultureInfo.InvariantCulture); }
            set { DoInv = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }
        [XmlIgnore]
        public Boolean DoInv { get; set; }

        [XmlAttribute(AttributeName = "REPCOPIES")]
        public Int32 RepCopies { get; set; }

        [XmlAttribute(AttributeName = "DCOPY")]
        public string XDCopy
        {
            get { return DCopy.ToString(CultureInfo.InvariantCulture); }
            set { DCopy = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }
        [XmlIgnore]
        public Boolean DCopy { get; set; }

        [XmlAttribute(AttributeName = "DUEOPT")]
        public String DueOpt { get; set; }

        [XmlAttribute(AttributeName = "HOLDDAYS")]
        public Int32 HoldDays { get; set; }

        [XmlAttribute(AttributeName = "RHOLDDAYS")]
        public Int32 RHoldDays { get; set; }

        [XmlAttribute(AttributeName = "PRICEBYSAMPLE")]
        public string XPriceBySample
        {
            get { return PriceBySample.ToString(CultureInfo.InvariantCulture); }
            // PRICEBYSAMPLE and SAMPLEPRICEISSET follow the DOVAL encoding. SamplePrice itself is
            // a plain Double, always written and strictly parsed.
            set { PriceBySample = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }
        [XmlIgnore]
        public Boolean PriceBySample { get; set; }

        [XmlAttribute(AttributeName = "SAMPLEPRICE")]
        public Double SamplePrice { get; set; }

        [XmlAttribute(AttributeName = "SAMPLEPRICEISSET")]
        public string XSamplePriceIsSet
        {
            get { return SamplePriceIsSet.ToString(CultureInfo.InvariantCulture); }
            set { SamplePriceIsSet = !String.IsNullOrEmpty(value) && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        }
        [XmlIgnore]
        public Boolean SamplePriceIsSet { get; set; }

        [XmlAttribute(AttributeName = "READOWNER")]
        public String ReadOwner { get; set; }

        [XmlAttribute(AttributeName = "PSLOGDEPT")]
        public String ProcessSchedulerLoginDept { get; set; }

        [XmlAttribute(AttributeName = "ISADDTOPS")]
        public string XIsAddToPS
        {
            // Null is written as an empty attribute value, for example ISADDTOPS="", and the
            // setter maps that empty text back to null. This lets unset, true and false all
            // survive a round trip.
            get { return IsAddToPS != null ? IsAddToPS.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            // The cast to Boolean? gives both branches of the conditional the same nullable type.
            set { IsAddToPS = !String.IsNullOrEmpty(value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : (Boolean?)null; }
        }
        [XmlIgnore]
        public Boolean? IsAddToPS { get; set; }

        [XmlAttribute(AttributeName = "NUMBEROFLABELS")]
        public Int32 NumberOfLabels { get; set; }

        [XmlAttribute(AttributeName = "SAMPLENOTCOLLECTEDREASON")]
        public String SampleNotCollectedReason { get; set; }

        [XmlAttribute(AttributeName = "PSINITIALSTATUS")]
        public String PSInitialStatus { get; set; }

        [XmlAttribute(AttributeName = "SAMPLECURRENTSTATE")]
        public String CurrentState { get; set; }

        [XmlAttribute(AttributeName = "LATITUDEREAL")]
        public string XLatitudeReal
        {
            // Invariant formatting keeps '.' as the decimal separator on any server culture, so
            // 51.5 is written as "51.5".
            get { return LatitudeReal != null ? LatitudeReal.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            // Empty text short-circuits to null before ToNullableDouble is called; non-empty text
            // is converted by that extension.
            set { LatitudeReal = !String.IsNullOrEmpty(value) ? value.ToNullableDouble() : (Double?)null; }
        }
        [XmlIgnore]
        public Double? LatitudeReal { get; set; }

        [XmlAttribute(AttributeName = "LONGITUDEREAL")]
        public string XLongitudeReal
        {
            get { return LongitudeReal != null ? LongitudeReal.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            set { LongitudeReal = !String.IsNullOrEmpty(value) ? value.ToNullableDouble() : (Double?)null; }
        }
        [XmlIgnore]
        public Double? LongitudeReal { get; set; }

        [XmlAttribute(AttributeName = "LATITUDEEXPECTED")]
        public string XLatitudeExpected
        {
            get { return LatitudeExpected != null ? LatitudeExpected.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            // Same null-as-empty rule as LATITUDEREAL. Real and expected coordinates are stored
            // separately and never compared here.
            set { LatitudeExpected = !String.IsNullOrEmpty(value) ? value.ToNullableDouble() : (Double?)null; }
        }
        [XmlIgnore]
        public Double? LatitudeExpected { get; set; }

        [XmlAttribute(AttributeName = "LONGITUDEEXPECTED")]
        public string XLongitudeExpected
        {
            get { return LongitudeExpected != null ? LongitudeExpected.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            set { LongitudeExpected = !String.IsNullOrEmpty(value) ? value.ToNullableDouble() : (Double?)null; }
        }
        [XmlIgnore]
        public Double? LongitudeExpected { get; set; }

        [XmlAttribute(AttributeName = "COLDUEDATE")]
        public string XColDueDate
        {
            get { return ColDueDate != null ? ColDueDate.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            // Unlike the fallback dates above, an empty COLDUEDATE becomes null rather than
            // LegacyDefaultDate. Non-empty text goes to ToNullableDateTime, so a value survives a
            // round trip only if that extension reads the invariant format the getter writes.
            set { ColDueDate = !String.IsNullOrEmpty(value) ? value.ToNullableDateTime() : (DateTime?)null; }
        }
        [XmlIgnore]
        public DateTime? ColDueDate { get; set; }

        [XmlAttribute(AttributeName = "ADDRESS")]
        public String Address { get; set; }

        [XmlAttribute(AttributeName = "SAMPLECOLLECTIONSTATUS")]
        public String SampleCollectionStatus { get; set; }

        [XmlAttribute(AttributeName = "REPORT")]
        public String Report { get; set; }

        [XmlAttribute(AttributeName = "ADDRESSREAL")]
        public String AddressReal { get; set; }

        [XmlAttribute(AttributeName = "SIGNUSER")]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
        [XmlIgnore]
        public Int32 SignUser { get; set; }

        [XmlAttribute(AttributeName = "SIGNDATE")]
        [XmlIgnore]
        public string XSignDate
        {
            get { return SignDate != null ? SignDate.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            set { SignDate = !String.IsNullOrEmpty(value) ? value.ToNullableDateTime() : (DateTime?)null; }
        }
        [XmlIgnore]
        public DateTime? SignDate { get; set; }

        [XmlAttribute(AttributeName = "SIGNREASON")]
        public String SignReason { get; set; }

        /// <summary>
        /// A null array writes no COMMENTS element, and an absent element leaves the property null.
        /// Readers must therefore handle null as well as an empty array.
        /// </summary>
        [XmlArrayItem(typeof(Comment), ElementName = "COMMENT")]
        [XmlArray(ElementName = "COMMENTS")]
        public Comment[] TheComments { get; set; }

        /// <summary>
        /// Inside typeof and the array type, SIForm names the item type, not the String property
        /// SIForm declared above.
        /// </summary>
        [XmlArrayItem(typeof(SIForm), ElementName = "SIFORM")]
        [XmlArray(ElementName = "SIFORMS")]
        public SIForm[] SampleSIForms { get; set; }

        [XmlArrayItem(typeof(UserField), ElementName = "USERFIELD")]
        [XmlArray(ElementName = "USERFIELDS")]
        public UserField[] SampleUserFields { get; set; }

        /// <summary>
        /// The child element name picks the type created: ASSIGNEDANALYSIS, ASSIGNEDSTUDYGROUPS or
        /// ASSIGNEDCONTAINERS. On writing, every item must have one of those three runtime types or
        /// the serializer throws. Readers must type-test each item because the array is typed as
        /// Object.
        /// </summary>
        [XmlArrayItem(typeof(AssignedAnalysis), ElementName = "ASSIGNEDANALYSIS")]
        [XmlArrayItem(typeof(AssignedStudyGroups), ElementName = "ASSIGNEDSTUDYGROUPS")]
        [XmlArrayItem(typeof(Containers), ElementName = "ASSIGNEDCONTAINERS")]
        [XmlArray(ElementName = "ASSIGNEDANALYSES")]
        public Object[] Analyses { get; set; }

        [XmlArrayItem(typeof(MailListAddress), ElementName = "MAILLISTADDRESS")]
        [XmlArray(ElementName = "MAILLISTADDRESSES")]
        public MailListAddress[] AddressList { get; set; }

        /// <summary>
        /// Errors for this sample travel inside it as ERROR items, separate from the ERRORS list
        /// that SampleGroup holds for the whole batch.
        /// </summary>
        [XmlArrayItem(typeof(SIMCException), ElementName = "ERROR")]
        [XmlArray(ElementName = "ERRORS")]
        public SIMCException[] Exceptions { get; set; }

        [XmlArrayItem(typeof(DocumentObject), ElementName = "DOCUMENTOBJECT")]
        [XmlArray(ElementName = "DOCUMENTOBJECTS")]
        public DocumentObject[] DocObjects { get; set; }

        [XmlAttribute(AttributeName = "SPRIORITY")]
        public Int32 SPriority { get; set; }

        /// <summary>
        /// REQTIME and the optional times after it share the nullable rule: null writes an empty
        /// attribute, and empty text reads back as null.
        /// </summary>
        [XmlAttribute(AttributeName = "REQTIME")]
        public string XReqTime
        {
            get { return ReqTime != null ? ReqTime.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            set { ReqTime = !String.IsNullOrEmpty(value) ? value.ToNullableDateTime() : (DateTime?)null; }
        }
        [XmlIgnore]
        public DateTime? ReqTime { get; set; }

        [XmlAttribute(AttributeName = "CUSTOMER")]
        public String Customer { get; set; }

        [XmlAttribute(AttributeName = "DEPARTMENT")]
        public String Department { get; set; }

        [XmlAttribute(AttributeName = "COLOKTIME")]
        public string XColokTime
        {
            get { return ColokTime != null ? ColokTime.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            set { ColokTime = !String.IsNullOrEmpty(value) ? value.ToNullableDateTime() : (DateTime?)null; }
        }
        [XmlIgnore]
        public DateTime? ColokTime { get; set; }

        [XmlAttribute(AttributeName = "LABRELEASETIME")]
        public string XLabReleaseTime
        {
            get { return LabReleaseTime != null ? LabReleaseTime.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            set { LabReleaseTime = !String.IsNullOrEmpty(value) ? value.ToNullableDateTime() : (DateTime?)null; }
        }
        [XmlIgnore]
        public DateTime? LabReleaseTime { get; set; }

        [XmlAttribute(AttributeName = "PRODUCTOKTIME")]
        public string XProductOkTime
        {
            get { return ProductOkTime != null ? ProductOkTime.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            set { ProductOkTime = !String.IsNullOrEmpty(value) ? value.ToNullableDateTime() : (DateTime?)null; }
        }
        [XmlIgnore]
        public DateTime? ProductOkTime { get; set; }

        [XmlAttribute(AttributeName = "PARENTID")]
        public String ParentId { get; set; }

        [XmlAttribute(AttributeName = "PAUSED")]
        public Int32 XPaused
        {
            // PAUSED is numeric, with true written as -1 and false as 0, unlike the "True"/"False"
            // text used for DOVAL.
            get { return Paused ? -1 : 0; }
            // Any nonzero value reads as true, so 1 and -1 both set Paused. Non-numeric or empty
            // text fails the read because the proxy is an Int32.
            set { Paused = value != 0;}
        }
        [XmlIgnore]
        public Boolean Paused { get; set; }

        [XmlAttribute(AttributeName = "SHIPTIME")]
        public string XShipTime
        {
            get { return ShipTime != null ? ShipTime.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            set { ShipTime = !String.IsNullOrEmpty(value) ? value.ToNullableDateTime() : (DateTime?)null; }
        }
        [XmlIgnore]
        public DateTime? ShipTime { get; set; }

        [XmlAttribute(AttributeName = "DISABLED")]
        public Int32 XDisabled
        {
            // Same -1/0 encoding as PAUSED, and any nonzero input sets Disabled.
            get { return Disabled ? -1 : 0; }
            set { Disabled = value != 0;}
        }
        [XmlIgnore]
        public Boolean Disabled { get; set; }

        [XmlAttribute(AttributeName = "OKTOCOLLECT")]
        public Int32 XOkToCollect
        {
            // Same -1/0 encoding as PAUSED, and any nonzero input sets OkToCollect.
            get { return OkToCollect ? -1 : 0; }
            set { OkToCollect = value != 0;}
        }
        [XmlIgnore]
        public Boolean OkToCollect { get; set; }

        [XmlAttribute(AttributeName = "ORIGINALTIME")]
        public string XOriginalTime
        {
            get { return OriginalTime != null ? OriginalTime.Value.ToString(CultureInfo.InvariantCulture) : String.Empty; }
            // Same nullable-time rule as REQTIME: null is written as empty text, and empty text
            // reads back as null.
            set { OriginalTime = !String.IsNullOrEmpty(value) ? value.ToNullableDateTime() : (DateTime?)null; }
        }
        [XmlIgnore]
        public DateTime? OriginalTime { get; set; }



        #endregion Properties
    }
}
