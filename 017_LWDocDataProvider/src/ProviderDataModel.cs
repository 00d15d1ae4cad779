/*
 * Holds one named data model's output settings, loaded from a stored XML definition, for other
 * code to read. LoadDataModelDefinition fetches the XML through GetDataModelXMLFromDatastore, then
 * copies GLOBAL_SETTINGS, SIMC_DATA_SETTINGS and EMBEDDED_QUERY entries into the properties and
 * the query collection. Until a load succeeds, every flag stays false and the model name and date
 * format stay null. The query collection is created once in the constructor and is only added to.
 */
using LWPlatform;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;
using System.Xml;
using System.Reflection;


namespace LWDocDataProvider
{
    public class ProviderDataModel
    {
        private string modelName;
        private bool inclNonRepAnls;
        private bool inclNonInvAnls;
        private bool lookupAnlListMethRef;
        private string dMDateFormat;

        private bool inclGroupHeader;
        private bool inclGroupParams;
        private bool flattenGroupParams;
        private bool inclGroupSpecInfo;
        private bool inclGroupComments;
        private bool inclGroupDocObjects;
        private bool inclGroupMailList;

        private bool inclSampHeaders;
        private bool inclSampUDFs;
        private bool flattenSampUDFs;
        private bool inclSampComments;
        private bool inclSampSpecInfo;
        private bool inclSampDocObjects;
        private bool inclSampMailList;

        private bool inclAssAnlHeaders;
        private bool inclAssAnlComments;
        private bool inclAssAnlSpecInfo;
        private bool inclAssAnlDocObjects;
        private bool inclComponentAnalytes;
        private bool inclComponentResults;
        private bool inclResultSpecifications;
        private bool inclResultParts;
        private bool inclReplicates;

        /// <summary>
        /// Created in the constructor and exposed only through a getter, so callers share this one
        /// instance and it is not null after construction.
        /// </summary>
        private DMEmbeddedSQLs embeddedSQLs;

        public string ModelName
        {
            get { return modelName; }
            set { modelName = value; }
        }
        public bool LookupAnlListMethRef
        {
            get { return lookupAnlListMethRef; }
            set { lookupAnlListMethRef = value; }
        }
        /// <summary>
        /// Only the keywords UTC, LONG and SHORT are normalised to upper case. Any other text is
        /// kept as a trimmed custom format with its case unchanged.
        /// </summary>
        public string DMDateFormat
        {
            get
            {
                return dMDateFormat;
            }
            set
            {
                // A null assignment is ignored and the previous format is kept.
                if (value != null)
                {
                    // For example, " utc " becomes "UTC", while " yyyy-MM-dd " falls to the
                    // default branch and is stored as "yyyy-MM-dd".
                    var uValue = value.Trim().ToUpperInvariant();
                  
                    switch (uValue)
                    {
                        case "UTC":
                            dMDateFormat = uValue;
                            break;
                        case "LONG":
                            dMDateFormat = uValue;
                            break;
                        case "SHORT":
                            dMDateFormat = uValue;
                            break;
                        default:
                            dMDateFormat = value.Trim();
                            break;
                    }
                }

               
            }
        }
        /// <summary>
        /// Read-only reference; entries are added during LoadDataModelDefinition rather than by
        /// replacing the collection.
        /// </summary>
        public DMEmbeddedSQLs EmbeddedSQLQueries
        {
            get { return embeddedSQLs; }
        }

        //General Group Specifications
        public bool InclGroupHeader
        {
            get { return inclGroupHeader; }
            set { inclGroupHeader = value; }
        }
        public bool InclGroupParams
        {
            get { return inclGroupParams; }
            set { inclGroupParams = value; }
        }
        public bool FlattenGroupParams
        {
            get { return flattenGroupParams; }
            set { flattenGroupParams = value; }
        }
        public bool InclGroupSpecInfo
        {
            get { return inclGroupSpecInfo; }
            set { inclGroupSpecInfo = value; }
        }
        public bool InclGroupComments
        {
            get { return inclGroupComments; }
            set { inclGroupComments = value; }
        }
        public bool InclGroupDocObjects
        {
            get { return inclGroupDocObjects; }
            set { inclGroupDocObjects = value; }
        }
        public bool InclGroupMailList
        {
            get { return inclGroupMailList; }
            set { inclGroupMailList = value; }
        }

        //General Sample Specifications
        public bool InclSampHeaders
        {
            get { return inclSampHeaders; }
            set { inclSampHeaders = value; }
        }
        public bool InclSampUDFs
        {
            get { return inclSampUDFs; }
            set { inclSampUDFs = value; }
        }
        public bool FlattenSampUDFs
        {
            get { return flattenSampUDFs; }
            set { flattenSampUDFs = value; }
        }
        public bool InclSampComments
        {
            get { return inclSampComments; }
            set { inclSampComments = value; }
        }
        public bool InclSampSpecInfo
        {
            get { return inclSampSpecInfo; }
            set { inclSampSpecInfo = value; }
        }
        public bool InclSampDocObjects
        {
            get { return inclSampDocObjects; }
            set { inclSampDocObjects = value; }
        }
        public bool InclSampMailList
        {
            get { return inclSampMailList; }
            set { inclSampMailList = value; }
        }

        // Assigned Analysis Specifications
        public bool InclAssAnlHeaders
        {
            get { return inclAssAnlHeaders; }
            set { inclAssAnlHeaders = value; }
        }
        public bool InclNonRepAnls
        {
            get { return inclNonRepAnls; }
            set { inclNonRepAnls = value; }
        }
        public bool InclNonInvAnls
        {
            get { return inclNonInvAnls; }
            set { inclNonInvAnls = value; }
        }
        public bool InclAssAnlComments
        {
            get { return inclAssAnlComments; }
            set { inclAssAnlComments = value; }
        }
        public bool InclAssAnlSpecInfo
        {
            get { return inclAssAnlSpecInfo; }
            set { inclAssAnlSpecInfo = value; }
        }
        public bool InclAssAnlDocObjects
        {
            get { return inclAssAnlDocObjects; }
            set { inclAssAnlDocObjects = value; }
        }
        public bool InclComponentAnalytes
        {
            get { return inclComponentAnalytes; }
            set { inclComponentAnalytes = value; }
        }
        public bool InclComponentResults
        {
            get { return inclComponentResults; }
            set { inclComponentResults = value; }
        }
        public bool InclResultSpecifications
        {
            get { return inclResultSpecifications; }
            set { inclResultSpecifications = value; }
        }
        public bool InclResultParts
        {
            get { return inclResultParts; }
            set { inclResultParts = value; }
        }
        public bool InclReplicates
        {
            get { return inclReplicates; }
            set { inclReplicates = value; }
        }

        /// <summary>
        /// Creates the query collection so LoadDataModelDefinition can add to it without a null
        /// check.
        /// </summary>
        public ProviderDataModel()
        {
            embeddedSQLs = new DMEmbeddedSQLs();
        }

        /// <summary>
        /// Returns 1 when a definition was found and applied, and 0 when the datastore returned
        /// nothing, which is also logged. Every flag is overwritten on success, but earlier queries
        /// are not removed, so each call adds its queries to those already held.
        /// </summary>
        public int LoadDataModelDefinition(string dataModelName)
        {
            int retVal = 0;
            string xmlDef = "";

                xmlDef = GetDataModelXMLFromDatastore(dataModelName);

                // An empty result means either no database connection or no matching row; both
                // take the logging branch.
                if (!string.IsNullOrEmpty(xmlDef))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlDef);

                    XmlNode dataModelNode = xmlDoc.DocumentElement;

                    XmlElement dataModelElement = (XmlElement)dataModelNode;
                    ModelName = dataModelElement.GetAttribute("ModelName");

                    // The XPath "//" searches the whole document, so the first GLOBAL_SETTINGS
                    // element at any depth is used. The code assumes this element and
                    // SIMC_DATA_SETTINGS both exist.
                    XmlElement globalElement = (XmlElement)dataModelElement.SelectSingleNode("//GLOBAL_SETTINGS");
                    // Goes through the property setter, so keyword normalisation applies. A
                    // missing attribute yields an empty string, which is stored as an empty custom
                    // format.
                    DMDateFormat = globalElement.GetAttribute("DateFormat");

                    XmlElement dataElement = (XmlElement)dataModelElement.SelectSingleNode("//SIMC_DATA_SETTINGS");

                    //General Group Specifications
                    InclGroupHeader = dataElement.GetAttribute("InclGroupHeader") == "true";
                    InclGroupParams = dataElement.GetAttribute("InclGroupParams") == "true";
                    FlattenGroupParams = dataElement.GetAttribute("FlattenGroupParams") == "true";
                    InclGroupSpecInfo = dataElement.GetAttribute("InclGroupSpecInfo") == "true";
                    InclGroupComments = dataElement.GetAttribute("InclGroupComments") == "true";
                    InclGroupDocObjects = dataElement.GetAttribute("InclGroupDocObjects") == "true";
                    InclGroupMailList = dataElement.GetAttribute("InclGroupMailList") == "true";


                    //General Sample Specifications
                    InclSampHeaders = dataElement.GetAttribute("InclSampHeaders") == "true";
                    InclSampUDFs = dataElement.GetAttribute("InclSampUDFs") == "true";
                    FlattenSampUDFs = dataElement.GetAttribute("FlattenSampUDFs") == "true";
                    InclSampComments = dataElement.GetAttribute("InclSampComments") == "true";
                    InclSampSpecInfo = dataElement.GetAttribute("InclSampSpecInfo") == "true";
                    InclSampDocObjects =dataElement.GetAttribute("InclSampDocObjects") == "true";
                    InclSampMailList = dataElement.GetAttribute("InclSampMailList") == "true";

                    //Assigned Analysis Specifications
                    InclAssAnlHeaders = dataElement.GetAttribute("InclAssAnlHeaders") == "true";
                    InclNonRepAnls = dataElement.GetAttribute("InclNonRepAnls") == "true";
                    InclNonInvAnls = dataElement.GetAttribute("InclNonInvAnls") == "true";
                    // LookupAnlListMethRef is read from the data settings element along with the
                    // analysis flags, although it has no matching Incl field group.
                    LookupAnlListMethRef = dataElement.GetAttribute("LookupAnlListMethRef") == "true";
                    InclAssAnlComments = dataElement.GetAttribute("InclAssAnlComments") == "true";
                    InclAssAnlSpecInfo = dataElement.GetAttribute("InclAssAnlSpecInfo") == "true"; ;
                    InclAssAnlDocObjects = dataElement.GetAttribute("InclAssAnlDocObjects") == "true";
                    InclComponentAnalytes = dataElement.GetAttribute("InclComponentAnalytes") == "true";
                    InclComponentResults = dataElement.GetAttribute("InclComponentResults") == "true";
                    InclResultSpecifications = dataElement.GetAttribute("InclResultSpecifications") == "true";
                    InclResultParts = dataElement.GetAttribute("InclResultParts") == "true"; 
                    InclReplicates = dataElement.GetAttribute("InclReplicates") == "true"; 

                    // Collects every EMBEDDED_QUERY element anywhere in the document, in document
                    // order, not only those under a particular parent.
                    XmlNodeList queryElements = dataModelElement.SelectNodes("//EMBEDDED_QUERY");
                    foreach(XmlElement queryElement in queryElements)
                    {
                        string queryName = queryElement.GetAttribute("QueryName");
                        string querySQL = queryElement.GetAttribute("QuerySQL");
                        // Only a QueryType equal to INTERNAL, ignoring case, marks the query as
                        // not external. "internal" gives false, while "EXTERNAL", any other text
                        // or a missing attribute gives true.
                        bool external = queryElement.GetAttribute("QueryType").ToUpperInvariant() == "INTERNAL" ? false : true;
                        string connect = queryElement.GetAttribute("QueryConnect");

                        // Duplicate query names are passed to the collection as they are; this
                        // loop does not check for them.
                        EmbeddedSQLQueries.Add(queryName, querySQL, external, connect);
                    }
                    retVal = 1;
                }
                else
                {
                    // Logged at AUDIT level with a PROGRAMMING log type, together with the app
                    // domain, the assembly name and version, this object's ToString and the method
                    // name. The method then returns 0.
                    string msg = "Specified data model was not valid: " + dataModelName;
                    Error.SECURITY_LEVEL securityLevel = Error.SECURITY_LEVEL.AUDIT;
                    LWPlatform.LWErrorHandler.LogErrorToDB(msg, securityLevel.ToString(),
                    Error.LOG_TYPE.PROGRAMMING.ToString(), AppDomain.CurrentDomain.FriendlyName,
                    DDPCCommonFunctions.GetAssemblyName(Assembly.GetExecutingAssembly().ToString()),
                    DDPCCommonFunctions.GetAssemblyVersion(Assembly.GetExecutingAssembly().FullName),
                    ToString(), "LoadDataModelDefinition");
                }

            return retVal;
        }
        //---------------------------------------------------
        private static string GetDataModelXMLFromDatastore(string DataModelName)
        {
            string retVal = "";

            Database dbConnect = LogonInfo.CreateDatabase();
            if (dbConnect != null)
            {
                // A null name becomes empty. Single quotes are doubled so the name stays inside
                // the SQL string literal; for example, O'Brien becomes O''BRIEN after
                // upper-casing.
                string safeName = (DataModelName ?? "").Replace("'", "''").ToUpperInvariant();
 
                // Comparing the upper-cased name with UPPER(KEY3) makes the lookup ignore case, so
                // "Default" and "DEFAULT" find the same row.
                string strQuery = "SELECT DATA FROM DATASTORE WHERE ((KEY1='DDPC_DATA_MODEL') AND (KEY2='ALL_USERS') AND (UPPER(KEY3) ='" + 
                     safeName + "'))";

                // ExecuteScalar yields the first column of the first row, so if several rows
                // match, only one is used.
                object objTemp = dbConnect.ExecuteScalar(CommandType.Text, strQuery);
                // A null result means no row matched, and the empty default is returned.
                if (objTemp != null)
                {
                    retVal = objTemp.ToString() ;
                }
            }
            return retVal;
        }

    }
}
