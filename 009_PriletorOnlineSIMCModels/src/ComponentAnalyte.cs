/*
 * Describes one analyte measured within an assigned analysis, with identifying, limit and unit
 * attributes, and nests a COMPONENTRESULTS list of ComponentResult entries.
 */
using System;
using System.Xml.Serialization;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.SIMC.Models
{
    public class ComponentAnalyte
    {
        [XmlAttribute(AttributeName = "ANALYTENAME")]
        public string AnalyteName { get; set; }

        /// <summary>
        /// AnlNum is bound as an int, so a non-numeric ANLNUM fails deserialization. The limit and
        /// unit attributes below stay strings and pass through exactly as written.
        /// </summary>
        [XmlAttribute(AttributeName = "ANLNUM")]
        public int AnlNum { get; set; }

        [XmlAttribute(AttributeName = "ANLABBR")]
        public string AnlAbbr { get; set; }

        [XmlAttribute(AttributeName = "ANLMDL")]
        public string AnlMDL { get; set; }

        [XmlAttribute(AttributeName = "CASNUMB")]
        public string CasNumb { get; set; }

        [XmlAttribute(AttributeName = "ANLPQL")]
        public string AnlPQL { get; set; }

        [XmlAttribute(AttributeName = "ANLUNIT")]
        public string AnlUnit { get; set; }

        [XmlArray(ElementName = "COMPONENTRESULTS")]
        [XmlArrayItem(ElementName = "COMPONENTRESULT", Type = typeof(ComponentResult))]
        public ComponentResult[] Results { get; set; }
    }
}
