/*
 * Defines small configuration records bound to XML attributes: search column descriptions, sample
 * date and time settings, group configuration flags, and single-value counts or names. Boolean
 * settings follow the proxy pattern of a string attribute backed by an [XmlIgnore] Boolean. Unlike
 * the analysis models, these setters pass the text straight to Convert.ToBoolean with no empty
 * check. Attribute names differ in casing between classes, and XML matching is case-sensitive, so
 * Count, State or Name must appear exactly as spelled.
 */
using System;
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    /// AnalysisSearchConfiguration and LocationListSearchConfiguration share the same three
    /// attributes but are separate types, so one cannot be passed where the other is expected.
    /// </summary>
    public class AnalysisSearchConfiguration
    {

        [XmlAttribute(AttributeName = "NAME")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "DATATYPE")]
        public string DataType { get; set; }

        [XmlAttribute(AttributeName = "COLUMNHEADER")]
        public string ColumnHeader { get; set; }
    }

    public class DateTimeSampleConfiguration
        {
        [XmlAttribute(AttributeName = "COLLECT_DATE")]
        public string ColDate { get; set; }

        [XmlAttribute(AttributeName = "COLLECT_TIME")]
        public string ColTime { get; set; }

        [XmlAttribute(AttributeName = "SUBMIT_DATE")]
        public string SubDate { get; set; }

        [XmlAttribute(AttributeName = "SUBMIT_TIME")]
        public string SubTime { get; set; }

        [XmlAttribute(AttributeName = "USE_CLOCK_SUBMIT_TIME")]
        public string XUseClockSubTime
        {
            get
            {
                // The value is written as True or False with no culture argument. Boolean
                // formatting does not vary by culture, so the output matches the invariant form.
                return this.UseClockSubTime.ToString();
            }
            set
            {
                // An empty USE_CLOCK_SUBMIT_TIME attribute throws FormatException here, and so do
                // the other two flags in this class.
                this.UseClockSubTime = Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public Boolean UseClockSubTime { get; set; }

        [XmlAttribute(AttributeName = "USE_STORED_COLLECTION_TIMES")]
        public string XUseStoredColTime
        {
            get
            {
                return this.UseStoredColTime.ToString();
            }
            set
            {
                this.UseStoredColTime = Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public Boolean UseStoredColTime { get; set; }

        [XmlAttribute(AttributeName = "USE_NULL_DATE_ZERO")]
        public string XUseNullDateZero
        {
            get
            {
                return this.UseNullDateZero.ToString();
            }
            set
            {
                this.UseNullDateZero = Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public Boolean UseNullDateZero { get; set; }
    }

    public class DistanceLimit
    {
        /// <summary>
        /// DistanceLimit, FieldsFrozen and MaximumSamples each carry a single Int32 Count. A
        /// missing Count leaves zero, and a non-numeric value fails deserialization.
        /// </summary>
        [XmlAttribute(AttributeName = "Count")]
        public Int32 Count { get; set; }
    }

    public class FieldsFrozen
    {
        [XmlAttribute(AttributeName = "Count")]
        public Int32 Count { get; set; }
    }

    public class GroupConfiguration
    {
        [XmlAttribute(AttributeName = "ALLOWGROUPCONFIGURATION")]
        public string XAllowGroupConfiguration
        {
            get
            {
                // CurrentCulture is passed, but Boolean conversion ignores the provider, so True
                // and False are read and written the same on every machine.
                return Convert.ToString(this.AllowGroupConfiguration, System.Globalization.CultureInfo.CurrentCulture);
            }
            set
            {
                this.AllowGroupConfiguration = Convert.ToBoolean(value, System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        [XmlIgnore]
        public Boolean AllowGroupConfiguration { get; set; }

        [XmlAttribute(AttributeName = "NEWCONFIGURATION")]
        public string XNewConfiguration
        {
            get
            {
                // This getter writes upper-case TRUE or FALSE. The setter still reads that back,
                // because Convert.ToBoolean ignores letter case.
                if (!this.NewConfiguration) return "FALSE";
                return "TRUE";
            }
            set { this.NewConfiguration = Convert.ToBoolean(value, System.Globalization.CultureInfo.CurrentCulture); }
        }

        [XmlIgnore]
        public Boolean NewConfiguration { get; set; }

        [XmlAttribute(AttributeName = "GROUPTYPE")]
        public string GroupType { get; set; }

        [XmlAttribute(AttributeName = "GROUPNAME")]
        public string GroupName { get; set; }

    }

    public class InitialState
    {
        [XmlAttribute(AttributeName = "State")]
        public string State { get; set; }
    }

    public class LocationListSearchConfiguration 
    {
        [XmlAttribute(AttributeName = "NAME")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "DATATYPE")]
        public string DataType { get; set; }

        [XmlAttribute(AttributeName = "COLUMNHEADER")]
        public string ColumnHeader { get; set; }
    }

    public class LoggedSampleStatusConfiguration
    {
        [XmlAttribute(AttributeName = "Name")]
        public String Name { get; set; }
    }

    public class MaximumSamples
    {
        [XmlAttribute(AttributeName = "Count")]
        public Int32 Count { get; set; }
    }
}
