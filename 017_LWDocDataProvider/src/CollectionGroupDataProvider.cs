/*
 * Builds the report XML for a collection group, or for an explicit list of sample numbers, and
 * wraps it together with the report schema. BuildDocumentData makes a COLLECTION_GROUP element
 * that holds the group's name, description and owner. It then copies under it the children of the
 * first SAMPLES element the SIMC server returns. The result is serialized and reparsed without its
 * XML declaration. GenerateSchemaDefinition then reads and compiles CollectionGroupReport.xsd from
 * the data folder and returns an LWREPORTING root that holds the schema followed by the data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using LWSIMCServer;
using LWPlatform;
using Error = LWPlatform.Error;

namespace LWDocDataProvider
{
    public class CollectionGroupDataProvider
    {
        #region Members

        /// <summary>
        /// SIMC client built from the constructor's arguments; both the group lookup and the sample
        /// XML fetch in BuildDocumentData go through it.
        /// </summary>
        private readonly SIMC simc;

        private const String schemaFileName = "CollectionGroupReport.xsd";
        /// <summary>
        /// Per-instance lock around the schema file read, so it only serializes reads made through
        /// the same provider object.
        /// </summary>
        private Object syncLock = new object();

        #endregion

        #region Constructor

        public CollectionGroupDataProvider(String userName, String dbName, String dbType, String connString)
        {
            simc = new SIMC(userName, dbName, dbType, connString);
        }

        #endregion

        #region Collection Group Report Methods

        /// <summary>
        /// At least one of collectionGroupId and sampleNumbers must be non-null. When sampleNumbers
        /// is null the samples come from the group looked up by id, so the id is needed then. For
        /// example, id null with samples ["A","B"] gives empty group attributes and samples from
        /// GetSamplesXml.
        /// </summary>
        public String BuildDocumentData(Int64? collectionGroupId, List<String> sampleNumbers = null)
        {
            String xmlData = "";

            try
            {
                // A null sample number list means the report is built on all collection group samples
                if (collectionGroupId == null && sampleNumbers == null) throw new Exception("No data to generate report");

                // Get Collection Group information
                CollectionGroup collGroup = null;
                // With no id, collGroup stays null and every group attribute below is written as
                // an empty string.
                if (collectionGroupId != null)
                    collGroup = simc.GetCollectionGroupById((Int64)collectionGroupId);

                // Build collection group Xml document
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement collGroupEle = xmlDoc.CreateElement("COLLECTION_GROUP");
                xmlDoc.AppendChild(collGroupEle);

                // Build collection group information
                collGroupEle.SetAttribute("CollectionGroupName", collGroup != null ? collGroup.Name : string.Empty);
                collGroupEle.SetAttribute("CollectionGroupDescription",
                    collGroup != null ? collGroup.Description : string.Empty);
                // Owner is empty when there is no group, "Public" when the group has no owner, and
                // otherwise the owner's full name.
                collGroupEle.SetAttribute("CollectionGroupOwner",
                    collGroup == null ? string.Empty : collGroup.Owner == null ? "Public" : collGroup.Owner.FullName);

                // Get sample XML from SIMC server
                string sampleXml = sampleNumbers == null
                    ? simc.GetCollectionGroupXml(collGroup.Name, true)
                    : simc.GetSamplesXml(sampleNumbers.ToArray());

                // Get all sample nodes
                XmlDocument samplesXmlDoc = new XmlDocument();
                // LoadXml throws XmlException on malformed server output, and that exception
                // reaches the caller through the rethrow below.
                samplesXmlDoc.LoadXml(sampleXml);
                XmlNodeList nodeList = samplesXmlDoc.GetElementsByTagName("SAMPLES");
                // Only the first SAMPLES element is used; if there is none, COLLECTION_GROUP is
                // returned with attributes but no sample children.
                XmlNode samplesNode = nodeList != null && nodeList.Count > 0 ? nodeList[0] : null;

                if (samplesNode != null)
                {
                    foreach (XmlNode node in samplesNode.ChildNodes)
                    {
                        // ImportNode makes a deep copy owned by xmlDoc, because
                        // XmlNode.AppendChild rejects a node created by a different document.
                        collGroupEle.AppendChild(xmlDoc.ImportNode(node, true));
                    }
                }

                // Build final Xml document
                using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
                {
                    // Saving through a StringWriter writes an XML declaration, which
                    // StripOffEncoding cuts off so the parsed text starts at COLLECTION_GROUP.
                    xmlDoc.Save(sw);
                    xmlData = sw.ToString();
                    xmlData = StripOffEncoding(xmlData);
                    XElement xElement = XElement.Parse(xmlData);
                    // Returns null when the schema file cannot be found.
                    XElement docDef = GenerateSchemaDefinition(xElement);
                    xmlData = docDef.ToString();
                    return xmlData;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Cuts everything up to and including the first "?&gt;" when the text starts exactly with
        /// "&lt;?xml". For example "&lt;?xml version=\"1.0\"?&gt;&lt;A/&gt;" becomes "&lt;A/&gt;".
        /// Text with leading whitespace or without a declaration is returned unchanged.
        /// </summary>
        private static string StripOffEncoding(string strXML)
        {
            string xmlData = strXML;

            if (strXML.StartsWith("<?xml", StringComparison.Ordinal))
            {
                int idx = strXML.IndexOf("?>", StringComparison.Ordinal);

                if (idx > 0)
                {
                    xmlData = strXML.Substring(idx + ("?>").Length);
                }
            }

            return xmlData;
        }

        /// <summary>
        /// Turns every schema read or compile event, warnings included, into a thrown exception, so
        /// any problem in the schema aborts report generation.
        /// </summary>
        private void schemaSet_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            throw e.Exception;
        }

        private XElement GenerateSchemaDefinition(XElement ele)
        {
            XElement docDefEle = null;
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.ValidationEventHandler += schemaSet_ValidationEventHandler;

            // Create schema object
            XmlSchema xmlSchema = null;
            string dataSchemaPath = Path.Combine(LogonInfo.DataPath, schemaFileName);
            string exeSchemaPath = Path.Combine(LogonInfo.ExePath, schemaFileName);
            // The data folder copy is preferred; it is seeded from the executable folder only when
            // the data folder lacks the file.
            if (!File.Exists(dataSchemaPath) && File.Exists(exeSchemaPath))
            {
                File.Copy(exeSchemaPath, dataSchemaPath);
            }

            // Reached when neither folder holds the schema; the error is logged at admin level and
            // null is returned instead of throwing.
            if (!File.Exists(dataSchemaPath))
            {
                //Log exception to Error UI
                LWPlatform.LWErrorHandler.LogErrorToDB(string.Format("Missing {0} file in DATA root folder!", schemaFileName), Error.SECURITY_LEVEL.ADMIN.ToString(), Error.LOG_TYPE.BOTH.ToString(), AppDomain.CurrentDomain.FriendlyName, DDPCCommonFunctions.GetAssemblyName(System.Reflection.Assembly.GetExecutingAssembly().ToString()), DDPCCommonFunctions.GetAssemblyVersion(System.Reflection.Assembly.GetExecutingAssembly().FullName), this.ToString(), "GenerateSchemaDefinition");
                return null;
            }
            lock (syncLock)
            {
                using (FileStream xsdFile = new FileStream(dataSchemaPath, FileMode.Open))
                {
                    // Schema read errors are routed to the handler above, which throws, so a bad
                    // file raises rather than returning a partial schema.
                    xmlSchema = XmlSchema.Read(XmlReader.Create(xsdFile), schemaSet_ValidationEventHandler);
                    xsdFile.Close();
                }
            }
            if (xmlSchema == null) return null;
            schemaSet.Add(xmlSchema);
            schemaSet.Compile();
            // After compiling, the last schema the set reports is the one serialized into the
            // output.
            XmlSchema updatedSchema = schemaSet.Schemas().Cast<XmlSchema>().Last();
            XmlNamespaceManager xns = new XmlNamespaceManager(new NameTable());
            // Registering the xs prefix makes the written schema use xs: for XML Schema names.
            xns.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                updatedSchema.Write(sw, xns);
            }
            docDefEle = XElement.Parse(sb.ToString());

            // Build schema definition and related data
            XElement root = new XElement("LWREPORTING");
            // The order is fixed: the schema definition comes first and the collection group data
            // second under LWREPORTING.
            root.Add(docDefEle);
            root.Add(ele);
            return root;
        }

        #endregion
    }
}
