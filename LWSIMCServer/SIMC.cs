using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LWSIMCServer
{
    /// <summary>
    /// A SIMC document held by an engine: LoadFromXML reads the SIMC XML text (the shape of
    /// Priletor.Online.SIMC.Models.SIMC), the engine works on SampGroup, and SaveAsXML writes the
    /// document back with the engine's changes.
    /// </summary>
    public class SIMC
    {
        private Priletor.Online.SIMC.Models.SIMC theDocument = new Priletor.Online.SIMC.Models.SIMC();

        /// <summary>
        /// The user and database arguments name where the document's samples live; reading and
        /// writing the XML text needs none of them.
        /// </summary>
        public SIMC(string userName, string databaseName, string databaseType, string connectionString)
        {
        }

        public SampleGroup SampGroup { get; set; }

        public void LoadFromXML(string xmlSIMC)
        {
            var serializer = new XmlSerializer(typeof(Priletor.Online.SIMC.Models.SIMC));
            using (var reader = new StringReader(xmlSIMC))
            {
                theDocument = (Priletor.Online.SIMC.Models.SIMC)serializer.Deserialize(reader);
            }
            SampGroup = new SampleGroup(theDocument.SampleGroup ?? new Priletor.Online.SIMC.Models.SampleGroup());
        }

        public string SaveAsXML()
        {
            theDocument.SampleGroup = SampGroup == null ? null : SampGroup.TheSampleGroup;
            var serializer = new XmlSerializer(typeof(Priletor.Online.SIMC.Models.SIMC));
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var stream = new StringWriter())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    serializer.Serialize(writer, theDocument, namespaces);
                }
                return stream.ToString();
            }
        }
    }
}
