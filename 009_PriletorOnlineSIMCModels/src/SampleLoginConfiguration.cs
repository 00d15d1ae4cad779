using System.Xml.Serialization;

namespace Priletor.Online.SIMC.Models
{
    /// <summary>
    ///   Contains the xml elements of the SampleLoginConfiguration fragment of the template xml file.
    /// </summary>
    public class SampleLoginConfiguration
    {
        /// <summary>
        ///   Gets or sets the TableName xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "TableName")]
        public string TableName { get; set; }

        /// <summary>
        ///   Gets or sets the FieldName xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "FieldName")]
        public string FieldName { get; set; }

        /// <summary>
        ///   Gets or sets the FieldWidth xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary>
        [XmlAttribute(AttributeName = "FieldWidth")]
        public string FieldWidth { get; set; }

        /// <summary>
        ///   Gets or sets the Alias xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary> 
        [XmlAttribute(AttributeName = "Alias")]
        public string Alias { get; set; }

        /// <summary>
        ///   Gets or sets the PickList xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary> 
        [XmlAttribute(AttributeName = "PickList")]
        public string SelectPickListValue { get; set; }

        /// <summary>
        ///   Gets or sets the ReadOnly xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary> 
        [XmlAttribute(AttributeName = "ReadOnly")]
        public bool PropReadOnly { get; set; }

        /// <summary>
        ///   Gets or sets the Mandatory xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary> 
        [XmlAttribute(AttributeName = "Mandatory")]
        public bool Mandatory { get; set; }

        /// <summary>
        ///   Gets or sets the Upper xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary> 
        [XmlAttribute(AttributeName = "Upper")]
        public bool PropUpper { get; set; }

        /// <summary>
        ///   Gets or sets the FieldType xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary> 
        [XmlAttribute(AttributeName = "FieldType")]
        public string FieldType { get; set; }

        /// <summary>
        ///   Gets or sets the FieldSize xml attribute of the SampleLoginConfiguration fragment of the template xml file.
        /// </summary> 
        [XmlAttribute(AttributeName = "FieldSize")]
        public int FieldSize { get; set; }
    }
}
