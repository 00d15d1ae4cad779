/*
 * Maps an XML document to objects for XmlSerializer: a SIMC root with version, user and
 * container-flag attributes plus one SAMPLEGROUP child, an error record held as string attributes,
 * and a form holding a list of positioned, styled fields. The tag strings fix the XML format;
 * renaming a property alone does not change it.
 */
using Priletor.Online.SIMC.Models;
using System;
using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    /// XmlRoot names the outer element SIMC, so with default serializer settings a document whose
    /// root has another name fails to deserialize.
    /// </summary>
    [XmlRoot("SIMC")]
    [Serializable]
    public class SIMC
    {
        #region ths XmlAttributes
        [XmlAttribute("VERSION")]
        public string Version { get; set; }

        [XmlAttribute("CURRENTUSER")]
        public string CurrentUser { get; set; }

        /// <summary>
        /// A bool attribute is written as true or false, and on reading any text XmlConvert does
        /// not accept as a boolean makes deserialization fail.
        /// </summary>
        [XmlAttribute("USECONTAINERS")]
        public bool UseContainers { get; set; }
        #endregion

        #region ths XmlElementAttributes
        [XmlElement("SAMPLEGROUP")]
        public SampleGroup SampleGroup { get; set; }
        #endregion
    }

    /// <summary>
    /// Every member is a string attribute, so values such as the error time stay raw text that
    /// nothing parses or checks, and a null property is left out of the written element.
    /// </summary>
    public class SIMCException
    {
        #region XmlAttributes
        [XmlAttribute("APPLICATIONNAME")]
        public string ApplicationName { get; set; }

        [XmlAttribute("ASSEMBLYNAME")]
        public string AssemblyName { get; set; }

        [XmlAttribute("ASSEMBLYVERSION")]
        public string AssemblyVersion { get; set; }

        [XmlAttribute("CLASSNAME")]
        public string ClassName { get; set; }

        [XmlAttribute("DETAIL1")]
        public string Detail1 { get; set; }

        [XmlAttribute("DETAIL2")]
        public string Detail2 { get; set; }

        [XmlAttribute("ERRORDATETIME")]
        public string ErrorDateTime { get; set; }

        [XmlAttribute("ERRORDESCRIPTION")]
        public string ErrorDescription { get; set; }

        [XmlAttribute("LOGTYPE")]
        public string LogType { get; set; }

        [XmlAttribute("METHODNAME")]
        public string MethodName { get; set; }

        [XmlAttribute("SECURITYLEVEL")]
        public string SecurityLevel { get; set; }

        [XmlAttribute("USERID")]
        public string UserID { get; set; }

        [XmlAttribute("USERINITIALS")]
        public string UserInitials { get; set; }

        [XmlAttribute("WORKSTATIONID")]
        public string WorkStationID { get; set; }

        [XmlAttribute("LASTSQL")]
        public string LastSQL { get; set; }
        #endregion
    }

    public class SIForm
    {
        #region XmlAttributes
        [XmlAttribute("SIFORMNAME")]
        public string SIFormName { get; set; }

        [XmlAttribute("SIFORMNO")]
        public int SIFormNo { get; set; }
        #endregion

        #region XmlElements
        /// <summary>
        /// This yields one SIFIELDS wrapper holding one SIFIELD per entry, and a null array writes
        /// no SIFIELDS element.
        /// </summary>
        [XmlArray("SIFIELDS"), XmlArrayItem("SIFIELD", typeof(SIField))]
        public SIField[] TheSIFields { get; set; }
        #endregion
    }

    /// <summary>
    /// The int attributes are always written, as 0 when unset, and reading fails if their text is
    /// not a whole number.
    /// </summary>
    public class SIField
    {
        #region XmlAttributes
        [XmlAttribute("SIFLDNUM")]
        public int FieldNo { get; set; }

        [XmlAttribute("FLDPROMPT")]
        public string Label { get; set; }

        [XmlAttribute("FLDTYPE")]
        public string DataType { get; set; }

        [XmlAttribute("FLDMAXCHARS")]
        public int Width { get; set; }

        [XmlAttribute("FLDVALUE")]
        public string CurrentValue { get; set; }

        [XmlAttribute("NAME")]
        public string Name { get; set; }

        [XmlAttribute("FLDTOP")]
        public int FieldTop { get; set; }

        [XmlAttribute("FLDLEFT")]
        public int FieldLeft { get; set; }

        [XmlAttribute("FLDFONTSIZE")]
        public int FieldFontSize { get; set; }

        [XmlAttribute("FLDFONTCOLOR")]
        public int FieldFontColor { get; set; }

        [XmlAttribute("FLDREQUIRED")]
        public int FieldRequired { get; set; }

        [XmlAttribute("FLDFONTNAME")]
        public string FieldFontName { get; set; }

        [XmlAttribute("CTLLENGTH")]
        public int FieldLength { get; set; }

        [XmlAttribute("FLDOTHER")]
        public string FieldOther { get; set; }

        [XmlAttribute("TABORDER")]
        public int FieldTabIndex { get; set; }
        #endregion
    }

    /// <summary>
    /// Declares no members of its own, so it carries exactly what CustomField defines.
    /// </summary>
    public class UserField : CustomField
    {

    }

}
namespace Priletor.Online.SIMC.Models.Enums
{
    /// <summary>
    /// Imported is the default value 0, so an unset property of this type is written as IMPORTED.
    /// </summary>
    public enum DocumentObjectAssociationType
    {
        /// <summary>
        /// XmlEnum sets the text written for each member, so documents carry IMPORTED, LINKED and
        /// so on rather than the member names; any other value fails to deserialize.
        /// </summary>
        [XmlEnum("IMPORTED")]
        Imported,
        [XmlEnum("LINKED")]
        Linked,
        [XmlEnum("SPEC")]
        Spec,
        [XmlEnum("URL")]
        URL,
        [XmlEnum("ATTACH")]
        Attach
    }
}
