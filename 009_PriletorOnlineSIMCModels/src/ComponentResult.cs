/*
 * Holds one result recorded for a component analyte: raw and reported values, detection limits,
 * violation details, timing, replicate number and checksum fields, all as XML attributes. Date
 * attributes go through X-prefixed string proxies that format and parse with the invariant
 * culture, while the typed DateTime values are marked [XmlIgnore]. Each result can carry its own
 * specifications, replicate results and comments as wrapped child lists.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.SIMC.Models
{
    public class ComponentResult
    {
        /// <summary>
        /// Results, limits and raw values are kept as text, so qualifiers and non-numeric entries
        /// survive unchanged. Only VIOLTYPE, RLTNUM, REPLNUM, CHECKSUMVERSION and DILFACTOR are
        /// parsed as numbers.
        /// </summary>
        [XmlAttribute(AttributeName = "RESULT")]
        public string Result { get; set; }

        [XmlAttribute(AttributeName = "RESULT2")]
        public string Result2 { get; set; }

        [XmlAttribute(AttributeName = "QUALIFY")]
        public string Qualify { get; set; }

        [XmlAttribute(AttributeName = "MDL")]
        public string MDL { get; set; }

        [XmlAttribute(AttributeName = "VIOLTYPE")]
        public int VIOLType { get; set; }

        [XmlAttribute(AttributeName = "VIOLVALUE")]
        public string VIOLValue { get; set; }

        /// <summary>
        /// The date proxies in this class parse without a null or empty guard, so a VIOLDATE
        /// written as an empty string throws FormatException during deserialization. An absent
        /// attribute leaves VIOLDate at DateTime.MinValue, which the getter then writes back as the
        /// formatted minimum value.
        /// </summary>
        [XmlAttribute(AttributeName = "VIOLDATE")]
        public string XVIOLDate
        {
            get
            {
                return this.VIOLDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.VIOLDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public DateTime VIOLDate { get; set; }

        [XmlAttribute(AttributeName = "VIOLUSER")]
        public string VIOLUser { get; set; }

        [XmlAttribute(AttributeName = "RLTNUM")]
        public int RLTNumber { get; set; }

        [XmlAttribute(AttributeName = "RMODDATE")]
        public string XRModDate
        {
            get
            {
                return this.RModDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.RModDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public DateTime RModDate { get; set; }

        [XmlAttribute(AttributeName = "RMODUSER")]
        public string RModUser { get; set; }

        /// <summary>
        /// DILFACTOR uses XML number form, so 2.5 is accepted and 2,5 is not, whatever the machine
        /// culture.
        /// </summary>
        [XmlAttribute(AttributeName ="DILFACTOR")]
        public double DILFactor { get; set; }

        [XmlAttribute(AttributeName ="RAWRESULT")]
        public string RawResult { get; set; }

        [XmlAttribute(AttributeName = "STARTDATE")]
        public string XStartDate
        {
            get
            {
                return this.StartDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.StartDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public DateTime StartDate { get; set; }

        [XmlAttribute(AttributeName = "ENDDATE")]
        public string XEndDate
        {
            get
            {
                return this.EndDate.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                this.EndDate = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        [XmlIgnore]
        public DateTime EndDate { get; set; }

        [XmlAttribute(AttributeName = "ANALYST")]
        public string Analyst { get; set; }

        [XmlAttribute(AttributeName = "PQL")]
        public string PQL { get; set; }

        [XmlAttribute(AttributeName = "RAWMDL")]
        public string RawMDL { get; set; }

        [XmlAttribute(AttributeName = "RAWPQL")]
        public string RawPQL { get; set; }

        [XmlAttribute(AttributeName = "RLTUNIT")]
        public string RLTUnit { get; set; }

        [XmlAttribute(AttributeName = "RLTSOURCE")]
        public string RLTSource { get; set; }

        [XmlAttribute(AttributeName = "RESULTPART")]
        public string ResultPart { get; set; }

        [XmlAttribute(AttributeName = "REPLNUM")]
        public int ReplNum { get; set; }

        /// <summary>
        /// The checksum is carried as opaque text next to ChecksumVersion; nothing in this class
        /// computes or checks it.
        /// </summary>
        [XmlAttribute(AttributeName = "RESULTCHECKSUM")]
        public string ResultChecksum { get; set; }

        [XmlAttribute(AttributeName = "CHECKSUMVERSION")]
        public int ChecksumVersion { get; set; }

        [XmlAttribute(AttributeName = "AREF")]
        public string ARef { get; set; }

        /// <summary>
        /// A missing RESULTSPECS, REPLICATERESULTS or COMMENTS wrapper leaves the matching array
        /// null after deserialization.
        /// </summary>
        [XmlArray(ElementName = "RESULTSPECS")]
        [XmlArrayItem(ElementName = "RESULTSPEC", Type = typeof(ResultSpec))]
        public ResultSpec[] ResultSpecs { get; set; }

        [XmlArray(ElementName = "REPLICATERESULTS")]
        [XmlArrayItem(ElementName = "REPLICATERESULT", Type = typeof(ReplicateResult))]
        public ReplicateResult[] ReplicateResults { get; set; }

        [XmlArray(ElementName = "COMMENTS")]
        [XmlArrayItem(ElementName = "COMMENT", Type = typeof(Comment))]
        public Comment[] Comments { get; set; }

    }
}
