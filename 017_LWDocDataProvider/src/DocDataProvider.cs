/*
 * Turns sample data loaded through LWSIMCServer.SIMC into an XML report document paired with an
 * XSD schema. Initialize resolves a sample specifier, loads the samples into a SIMC object and
 * keeps its XML in an XmlDocument. GetDocumentData then applies optional filters, loads a
 * ProviderDataModel definition by name and calls BuildDocumentData, which copies only the sections
 * the model's flags select and runs any embedded SQL queries. GenerateSchemaDefinition then
 * extends the LWReporting.xsd schema with flattened user fields and query elements, and wraps
 * schema and data under one LWREPORTING root. Initialize must come first, otherwise
 * GetDocumentData returns -2.
 */
namespace LWDocDataProvider
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Text;
    using System.Xml;
    using System.IO;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Data.OleDb;
    using System.Reflection;

    /// <summary>
    /// Holds state across calls: the SIMC XML from the last Initialize, the data model loaded by
    /// the last successful GetDocumentData, and the analysis lookup lists built with it. The
    /// filters last only one GetDocumentData call. One instance is meant to be initialized once and
    /// then asked for documents repeatedly, possibly with different model names or filters.
    /// </summary>
    public class DocDataProvider
    {
        /// <summary>
        /// Looked up first in LWPlatform.LogonInfo.DataPath. If it is missing there,
        /// GenerateSchemaDefinition copies it from ExePath before reading it.
        /// </summary>
        const string schemaFileName = "LWReporting.xsd";

        private string hostApplicationName;
        /// <summary>
        /// Created by Initialize for each non-NO_SIMC sample list, after ResolveSampleList has
        /// found at least one entry. It is used only to load the samples and serialize them.
        /// </summary>
        private LWSIMCServer.SIMC theSIMC;
        private string theSIMCXMLStr;
        /// <summary>
        /// Parsed copy of theSIMCXMLStr and the only source that BuildDocumentData and
        /// GetAttributeValuesFromSIMC read. A fresh empty document replaces it on every Initialize,
        /// so an earlier load is discarded even when the new one finds no samples.
        /// </summary>
        private XmlDocument theSIMCXMLDoc;

        /// <summary>
        /// Maps each distinct analysis code to its AREF column from ANL_LIST. The lists are rebuilt
        /// only when a data model with both InclAssAnlHeaders and LookupAnlListMethRef loads.
        /// LookupAnlListMethRefsAndUnits then copies the values into METHODREFERENCE.
        /// </summary>
        private SortedList<string, string> theSIMCAnlEntryList;
        /// <summary>
        /// Same keys as theSIMCAnlEntryList, holding the AUNIT column. It feeds DEFAULTUNITS on
        /// each output ASSIGNEDANALYSIS element.
        /// </summary>
        private SortedList<string, string> theSIMCAnlUnitsList;

        /// <summary>
        /// Result of the last GetDocumentData call. Each call first resets it to empty, so a failed
        /// or refused call leaves no stale document. On success it holds the LWREPORTING wrapper,
        /// or only the data when the schema file could not be read.
        /// </summary>
        private string docDataXML = string.Empty;
        public string DocDataXML
        {
            get
            {
                return this.docDataXML;
            }
            set
            {
                this.docDataXML = value;
            }
        }

        public string HostApplicationName
        {
            get { return hostApplicationName; }
            set { hostApplicationName = value; }
        }

        /// <summary>
        /// Trimmed, upper-cased copy of the sample list. Only the NO_SIMC test reads it. A null
        /// argument to Initialize leaves the value from the previous call in place.
        /// </summary>
        private string theSampListSpecifier;

        private string curUserName;
        private string curDBName;
        private string curDBType;
        private string curDBConnString;
        /// <summary>
        /// Becomes true after Initialize loads samples, or when the specifier is NO_SIMC, and false
        /// when no samples are found. Both GetDocumentData overloads depend on it.
        /// </summary>
        private bool bIsInitialized;
        public bool IsInitialized
        {
            get { return bIsInitialized; }
        }

        /// <summary>
        /// Refreshed on every Initialize from the machine's current UTC offset, in the form
        /// "+02:00" or "-05:00".
        /// </summary>
        private string timeZoneOffset;

        // document data model definition
        private string curDataModelName;
        /// <summary>
        /// Replaced only when LoadDataModelDefinition returns 1. A failed load therefore keeps the
        /// previous model and name.
        /// </summary>
        private ProviderDataModel theDataModel;

        // filters
        private string sampleFilter;
        /// <summary>
        /// These three filter fields each hold one upper-cased value from GetDocumentData, or an
        /// empty string. Empty means no filtering at that level. ClearFilters resets them before
        /// GetDocumentData returns normally, so a filter never carries into the next call.
        /// </summary>
        private string analysisFilter;
        private string departmentFilter;

        // schema collection generation
        private List<XmlSchemaAttribute> userFieldsSchemaAttributeCollection = new List<XmlSchemaAttribute>();
        /// <summary>
        /// Once set, it stays true for the life of the instance. The flattened user-field
        /// attributes added to the schema therefore come from the first sample that had any user
        /// fields.
        /// </summary>
        private bool isUserFieldsSchemaAttributeCollectionGenerated = false;
        /// <summary>
        /// Instance-level lock around reading the schema file. It only serializes readers that
        /// share this DocDataProvider object, not separate instances.
        /// </summary>
        private Object syncLock = new Object();
        /// <summary>
        /// One schema element per embedded query that returned rows in the current build.
        /// CreateXMLOfEmbeddedQueries fills it and GenerateSchemaDefinition appends it to the
        /// schema sequence.
        /// </summary>
        private List<XmlSchemaElement> embeddedQueryElements = new List<XmlSchemaElement>();

        #region "CONSTRUCTOR"
        /// <summary>
        /// Only stores the connection details and resets state. No database work happens here, so
        /// Initialize must be called before any document can be built.
        /// </summary>
        public DocDataProvider(string userName, string dbName, string dbType, string connString)
        {
            // constructor
            this.curUserName = userName;
            this.curDBName = dbName;
            this.curDBType = dbType;
            this.curDBConnString = connString;
            this.bIsInitialized = false;
            this.theSampListSpecifier = "";
            this.curDataModelName = "";
            this.theSIMC = null;
            this.theDataModel = null;
            this.ClearFilters();
        }
        #endregion

        #region "SIMC INITALIZATION"

        /// <summary>
        /// Loads the samples that the specifier names and returns a status text. "NO_SIMC" returns
        /// "NO_SIMC_DATA" with no load. A list that resolves to nothing returns "NO_SAMPS_FOUND".
        /// Otherwise it returns "INITIALIZED SAMPLES: n", where n is taken from the loaded SIMC.
        /// For example, "LB=B7" matching three samples gives "INITIALIZED SAMPLES: 3".
        /// </summary>
        public string Initialize(string sampList, bool saveSIMCXMLToFile)
        {
            string rtnStr = "";
            
            this.theSIMCXMLStr = "";
            // Clearing the model name forces the next GetDocumentData to reload its model
            // definition. The analysis lookup lists are rebuilt as part of that reload, so they
            // match the new samples.
            this.curDataModelName = "";
            this.timeZoneOffset = GetTimeZoneOffset();
            // Create the new XML document.
            theSIMCXMLDoc = new XmlDocument();
            // The trimmed, upper-cased copy is used only for the NO_SIMC test. ResolveSampleList
            // receives the raw argument and upper-cases it itself.
            if (sampList != null)
                theSampListSpecifier = sampList.Trim().ToUpperInvariant();

            if (theSampListSpecifier == "NO_SIMC")
            {
                bIsInitialized = true;
                rtnStr = "NO_SIMC_DATA";
            }
            else
            {
                // Null comes back for an unknown designator before '=', for a persisted group that
                // does not exist, or for a log batch with no samples. All three end in
                // NO_SAMPS_FOUND.
                string[] samples = this.ResolveSampleList(sampList);
                if (samples != null)
                {
                    theSIMC = new LWSIMCServer.SIMC(curUserName, curDBName, curDBType, curDBConnString);

                    // ResolveSampleList turns "PG=ABC" into the single entry "PG:ABC". Removing
                    // the first three characters gives "ABC", which is loaded as a group. Any
                    // other array is a plain list of sample numbers.
                    if (samples[0].StartsWith("PG:", StringComparison.Ordinal))
                    {
                        this.theSIMC.LoadGroupsInformation(samples[0].Substring(3));
                    }
                    else
                    {
                        this.theSIMC.LoadFromDatabase(samples);
                    }

                    // The count comes from the loaded SIMC rather than from the samples array. For
                    // a persisted group, that array holds just the one "PG:" entry.
                    int sampCount = this.theSIMC.SampGroup.Samps.Count;
                    this.theSIMCXMLStr = this.theSIMC.SaveAsXML();

                    if (saveSIMCXMLToFile)
                    {
                        // The name carries a timestamp to the second and the writer does not
                        // append. Two saves within the same second therefore overwrite each
                        // other's file.
                        string path = LWPlatform.LogonInfo.UserPath + @"\SIMCFile_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".xml";
                        StreamWriter sw = null;
                        try
                        {
                            sw = new StreamWriter(path, false);
                            sw.Write(this.theSIMCXMLStr);
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            sw.Close();
                        }
                    }


                    // Load the XML string into XmlDocument.
                    this.theSIMCXMLDoc.LoadXml(this.theSIMCXMLStr);

                    bIsInitialized = true;
                    rtnStr = "INITIALIZED SAMPLES: " + sampCount.ToString(CultureInfo.InvariantCulture).Trim();
                }
                else
                {
                    bIsInitialized = false;
                    rtnStr = "NO_SAMPS_FOUND";
                }
                
            }

            return rtnStr;
        }
        #endregion

        /// <summary>
        /// Case-insensitive item names SAMPLE, ANALYSIS, DEPARTMENT and COMPONENT map to one
        /// element and attribute pair each. Any other name, or null, matches no case and returns
        /// null. The result starts with a label entry, so for example ANALYSIS returns
        /// {"ASSIGNEDANALYSIS.ANALYSISCODEValues:", "PH", "TSS"}.
        /// </summary>
        public string[] GetListOfLoadedItems(string itemSpecifier)
        {
            string[] rtn = null;

            if (itemSpecifier != null)
                itemSpecifier = itemSpecifier.Trim().ToUpperInvariant();
            switch (itemSpecifier)
            {
                case "SAMPLE":
                    rtn = GetAttributeValuesFromSIMC("SAMPLE", "SAMPNO");
                    break;

                case "ANALYSIS":
                    rtn = GetAttributeValuesFromSIMC("ASSIGNEDANALYSIS", "ANALYSISCODE");
                    break;

                case "DEPARTMENT":
                    rtn = GetAttributeValuesFromSIMC("ASSIGNEDANALYSIS", "DEPT");
                    break;

                case "COMPONENT":
                    rtn = GetAttributeValuesFromSIMC("COMPONENTANALYTE", "ANALYTENAME");
                    break;
            }
            return rtn;
        }

        /// <summary>
        /// Each entry has the form "DESIGNATOR=value" and is upper-cased before parsing.
        /// "sample=s1" therefore sets the sample filter to "S1". Entries with no '=', a leading
        /// '=', an empty value or an unknown designator are ignored. A later entry for the same
        /// designator overrides an earlier one. The work is then handed to the two-argument
        /// overload, which clears the filters afterwards.
        /// </summary>
        public int GetDocumentData(string DataModelName, string[] dataFilters, bool saveDocDataXMLToFile)
        {
            docDataXML = "";

            // go thru the array of filters
            if (dataFilters != null)
            {
                for (int i = 0; i < dataFilters.Length; i++)
                {
                    string filterDesignator;
                    string filterValue;
                    string curFilter = dataFilters[i].Trim().ToUpperInvariant();
                    if (!string.IsNullOrEmpty(curFilter))
                    {
                        // Requiring a position above zero rejects entries such as "=S1" that have
                        // no designator.
                        int eqPos = curFilter.IndexOf("=", StringComparison.Ordinal);
                        if (eqPos > 0)
                        {
                            filterDesignator = curFilter.Substring(0, eqPos).Trim();
                            filterValue = curFilter.Substring(eqPos+1).Trim();
                            if (!string.IsNullOrEmpty(filterValue))
                            {
                                switch (filterDesignator)
                                {
                                    case "SAMPLE":
                                        this.sampleFilter = filterValue;
                                        break;
                                    case "ANALYSIS":
                                        this.analysisFilter = filterValue;
                                        break;
                                    case "DEPARTMENT":
                                        this.departmentFilter = filterValue;
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            return this.GetDocumentData(DataModelName, saveDocDataXMLToFile);
        }

        /// <summary>
        /// Returns 1 when a document was built, -2 when Initialize has not succeeded, and 0 or -1
        /// when the named model failed to load. An unrecognised load result also leaves 0. Model
        /// names are compared after trimming and upper-casing, so "qc " and "QC" refer to the same
        /// model.
        /// </summary>
        public int GetDocumentData(string DataModelName, bool saveDocDataXMLToFile)
        {
            int rtn = 0;
            this.docDataXML = "";
            if (!bIsInitialized)
            {
                rtn = -2;
                this.ClearFilters();
                return rtn;
            }
            if (DataModelName != null)
                DataModelName = DataModelName.Trim().ToUpperInvariant();
            // The data model definition is reloaded when the upper-cased name changes or after
            // Initialize. Repeated calls with the same name reuse the loaded model and the cached
            // analysis lists.
            if (DataModelName != curDataModelName)
            {
                ProviderDataModel newDataModel = new ProviderDataModel();
                if (newDataModel != null)
                {
                    int defResult = newDataModel.LoadDataModelDefinition(DataModelName);
                    switch (defResult)
                    {
                        case 1:
                            theDataModel = newDataModel;
                            curDataModelName = DataModelName;
                            // The database lookups for method references and units run once per
                            // model load, not on every document build. Later calls with the same
                            // name reuse the lists.
                            if (theDataModel.InclAssAnlHeaders && theDataModel.LookupAnlListMethRef)
                            {
                                this.BuildSIMCAnlEntryList();
                            }
                            break;
                            
                        // When loading fails, curDataModelName and theDataModel keep the previous
                        // model, and the comparison below skips building.
                        case 0:
                            rtn = 0;
                            break;

                        case -1:
                            rtn = -1;
                            break;
                    }
                }
            }

            if (DataModelName == curDataModelName)
            {
                // The data string is re-parsed so that GenerateSchemaDefinition can place it next
                // to the schema. When the schema file is missing, that method returns null and the
                // bare data document is kept as the result.
                this.docDataXML = this.BuildDocumentData();

                // build the schema
                XElement ele = XElement.Parse(this.docDataXML);
                XElement resultEle = this.GenerateSchemaDefinition(ele);
                if (resultEle != null)
                    this.docDataXML = resultEle.ToString();

                if (saveDocDataXMLToFile)
                {
					// The saved file name includes the model name and a timestamp to the second.
					// Repeated saves of the same model within one second overwrite the same file.
					string path = LWPlatform.LogonInfo.UserPath + @"\DataModel_" + curDataModelName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".xml";
                    StreamWriter sw = null;
                    try
                    {
                        sw = new StreamWriter(path, false);
                        sw.Write(this.docDataXML);
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        sw.Close();
                    }
                }

                rtn = 1;
            }

            // Filters are cleared here and on the uninitialized path. A caller must pass them
            // again to every filtered call.
            this.ClearFilters();
            return rtn;
        }

        /// <summary>
        /// Assembles DOCUMENT_DATA_MODEL from the SIMC XML and returns it as a string with its XML
        /// declaration removed. Every optional section is controlled by one flag on theDataModel.
        /// The nested helpers append their elements to the sample group or sample element they are
        /// given.
        /// </summary>
        private string BuildDocumentData()
        {
            string rtnStr = "";
            try
            {
                XmlNode simcDataRoot = this.theSIMCXMLDoc.DocumentElement;

                // create the document target
                XmlDocument oDMDoc = new XmlDocument();

                // create the root node
                XmlElement oDMRoot = oDMDoc.CreateElement("DOCUMENT_DATA_MODEL");
                oDMRoot.SetAttribute("ModelName", this.curDataModelName);
                oDMRoot.SetAttribute("DatabaseName", LWPlatform.LogonInfo.DatabaseName);
                oDMRoot.SetAttribute("Organization", LWPlatform.LogonInfo.CompanyName);
                // The current time is written out as invariant text and then parsed back. This
                // lets it go through the same UTC conversion as dates read from the SIMC XML.
                oDMRoot.SetAttribute("CreateDate", GetDMDateTimeInXMLCompFormat(System.DateTime.Now.ToString(CultureInfo.InvariantCulture)));
                oDMRoot.SetAttribute("CreatedBy", LWPlatform.LogonInfo.UserInitials);
                oDMRoot.SetAttribute("User", LWPlatform.LogonInfo.UserName);
                oDMRoot.SetAttribute("Workstation", LWPlatform.LogonInfo.WorkStationName);

                // All group and sample content hangs under this flag. With it off, the root
                // carries only its attributes and any embedded query results.
                if (this.theDataModel.InclGroupHeader)
                {
                    XmlElement oDMSampleGroup = oDMDoc.CreateElement("SAMPLE_GROUP");
                    // XPath expressions starting with "//" search from the document root rather
                    // than from the node they are called on. These three lookups, and the later
                    // SAMPLE query, therefore find matches anywhere in the SIMC XML.
                    XmlNode simcSampGroup = simcDataRoot.SelectSingleNode("//SAMPLEGROUP");
                    XmlNode SIMCGroups = simcSampGroup.SelectSingleNode("//GROUPS");
                    XmlNode SIMCSamples = simcSampGroup.SelectSingleNode("//SAMPLES");
                    XmlElement SIMCGroup = (XmlElement)SIMCGroups.SelectSingleNode("//GROUP");
                    string groupID = "";
                    // Samples loaded by number rather than from a persisted group have no GROUP
                    // element. They get a synthetic "ADHOC_" id with the current timestamp and the
                    // current user as creator.
                    if (SIMCGroup == null)
                    {
                        // ADHOC samples
                        groupID = "ADHOC_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                        oDMSampleGroup.SetAttribute("GroupID", groupID);
                        oDMSampleGroup.SetAttribute("GroupTitle", "");
                        oDMSampleGroup.SetAttribute("GroupType", "ADHOC");
                        oDMSampleGroup.SetAttribute("CreatedBy", LWPlatform.LogonInfo.UserInitials);
                        oDMSampleGroup.SetAttribute("CreateDate", GetDMDateTimeInXMLCompFormat(System.DateTime.Now.ToString(CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        // "TRUE" SIMC group
                        groupID = SIMCGroup.GetAttribute("GROUPID");
                        oDMSampleGroup.SetAttribute("GroupID", groupID);
                        oDMSampleGroup.SetAttribute("GroupTitle", SIMCGroup.GetAttribute("GROUPTITLE"));
                        oDMSampleGroup.SetAttribute("GroupType", SIMCGroup.GetAttribute("GROUPTYPE"));
                        oDMSampleGroup.SetAttribute("CreatedBy", SIMCGroup.GetAttribute("CREATEDBY"));
                        oDMSampleGroup.SetAttribute("CreateDate", GetDMDateTimeInXMLCompFormat(SIMCGroup.GetAttribute("CREATEDATE")));
                        // group_params
                        if (this.theDataModel.InclGroupParams)
                        {
                            this.InclGroupParamsDoc(SIMCGroup, oDMSampleGroup, oDMDoc, groupID);
                        }
                        // group_comments
                        if (this.theDataModel.InclGroupComments)
                        {
                            InclGroupCommentsDoc(SIMCGroup, oDMSampleGroup, oDMDoc, groupID);
                        }
                        // group_specinfo
                        if (this.theDataModel.InclGroupSpecInfo)
                        {
                            this.InclGroupSpecInfoDoc(SIMCGroup, oDMSampleGroup, oDMDoc, groupID);
                        }
                        // group_docobjects
                        if (this.theDataModel.InclGroupDocObjects)
                        {
                        }
                        // group_maillist
                        if (this.theDataModel.InclGroupMailList)
                        {
                            InclGroupMailListDoc(SIMCGroup, oDMSampleGroup, oDMDoc, groupID);
                        }
                    }
                    // Sample headers are nested inside SAMPLE_GROUP. They are only produced when
                    // the group header is also included.
                    if (this.theDataModel.InclSampHeaders)
                    {
                        //examine the SIMCSamples node to get the sample headers
                        XmlNodeList oSampleNodeList = SIMCSamples.SelectNodes("//SAMPLE");
                        foreach (XmlElement simcSampElement in oSampleNodeList)
                        {
                            XmlElement oDMSampleHeader = oDMDoc.CreateElement("SAMPLE");
                            string sampID = simcSampElement.GetAttribute("SAMPNO");
                            // A sample that fails the filter is skipped entirely, including its
                            // analyses, mail list and other child sections.
                            if (this.SampleIsQualified(sampID))
                            {
                                oDMSampleHeader.SetAttribute("GroupID", groupID);
                                oDMSampleHeader.SetAttribute("SAMPNO", sampID);
                                oDMSampleHeader.SetAttribute("LOCCODE", simcSampElement.GetAttribute("LOCCODE"));
                                oDMSampleHeader.SetAttribute("SSTATUS", simcSampElement.GetAttribute("SSTATUS"));
                                oDMSampleHeader.SetAttribute("LOCDESCR", simcSampElement.GetAttribute("LOCDESCR"));
                                oDMSampleHeader.SetAttribute("PROJECT", simcSampElement.GetAttribute("PROJECT"));
                                oDMSampleHeader.SetAttribute("REPNAME", simcSampElement.GetAttribute("REPNAME"));
                                oDMSampleHeader.SetAttribute("INVNAME", simcSampElement.GetAttribute("INVNAME"));
                                oDMSampleHeader.SetAttribute("LOGBATCH", simcSampElement.GetAttribute("LOGBATCH"));
                                oDMSampleHeader.SetAttribute("LOGUSER", simcSampElement.GetAttribute("LOGUSER"));
                                oDMSampleHeader.SetAttribute("LOGUSER", simcSampElement.GetAttribute("LOGUSER"));
                                // Every date attribute goes through GetDMDateTimeInXMLCompFormat.
                                // An empty source value becomes the SIMC minimum date rather than
                                // an empty attribute, and a non-empty value that cannot be parsed
                                // throws.
                                oDMSampleHeader.SetAttribute("SUBDATE", GetDMDateTimeInXMLCompFormat(simcSampElement.GetAttribute("SUBDATE")));
                                oDMSampleHeader.SetAttribute("REPADD1", simcSampElement.GetAttribute("REPADD1"));
                                oDMSampleHeader.SetAttribute("REPADD2", simcSampElement.GetAttribute("REPADD2"));
                                oDMSampleHeader.SetAttribute("REPADD3", simcSampElement.GetAttribute("REPADD3"));
                                oDMSampleHeader.SetAttribute("REPADD4", simcSampElement.GetAttribute("REPADD4"));
                                oDMSampleHeader.SetAttribute("REPADD5", simcSampElement.GetAttribute("REPADD5"));
                                oDMSampleHeader.SetAttribute("INVADD1", simcSampElement.GetAttribute("INVADD1"));
                                oDMSampleHeader.SetAttribute("INVADD2", simcSampElement.GetAttribute("INVADD2"));
                                oDMSampleHeader.SetAttribute("INVADD3", simcSampElement.GetAttribute("INVADD3"));
                                oDMSampleHeader.SetAttribute("INVADD4", simcSampElement.GetAttribute("INVADD4"));
                                oDMSampleHeader.SetAttribute("INVADD5", simcSampElement.GetAttribute("INVADD5"));
                                oDMSampleHeader.SetAttribute("COLDATE", GetDMDateTimeInXMLCompFormat(simcSampElement.GetAttribute("COLDATE")));
                                oDMSampleHeader.SetAttribute("DUEDATE", GetDMDateTimeInXMLCompFormat(simcSampElement.GetAttribute("DUEDATE")));
                                oDMSampleHeader.SetAttribute("RDUEDATE", GetDMDateTimeInXMLCompFormat(simcSampElement.GetAttribute("RDUEDATE")));
                                oDMSampleHeader.SetAttribute("INVDATE", GetDMDateTimeInXMLCompFormat(simcSampElement.GetAttribute("INVDATE")));
                                oDMSampleHeader.SetAttribute("EXPDATE", GetDMDateTimeInXMLCompFormat(simcSampElement.GetAttribute("EXPDATE")));
                                oDMSampleHeader.SetAttribute("REPDATE", GetDMDateTimeInXMLCompFormat(simcSampElement.GetAttribute("REPDATE")));
                                oDMSampleHeader.SetAttribute("SAMPCOL", simcSampElement.GetAttribute("SAMPCOL"));
                                oDMSampleHeader.SetAttribute("PRICELIST", simcSampElement.GetAttribute("PRICELIST"));
                                oDMSampleHeader.SetAttribute("PONUMBER", simcSampElement.GetAttribute("PONUMBER"));
                                oDMSampleHeader.SetAttribute("BILLRATE", simcSampElement.GetAttribute("BILLRATE"));
                                oDMSampleHeader.SetAttribute("SIFORM", simcSampElement.GetAttribute("SIFORM"));
                                oDMSampleHeader.SetAttribute("INVNO", simcSampElement.GetAttribute("INVNO"));
                                oDMSampleHeader.SetAttribute("OWNER", simcSampElement.GetAttribute("OWNER"));
                                // Flag attributes are normalised to "true" or "false". Only the
                                // text TRUE, in any letter case, becomes "true".
                                oDMSampleHeader.SetAttribute("DOVAL", GetDMStringForBoolValue(simcSampElement.GetAttribute("DOVAL")));
                                oDMSampleHeader.SetAttribute("VALUSER", simcSampElement.GetAttribute("VALUSER"));
                                oDMSampleHeader.SetAttribute("VALDATE", GetDMDateTimeInXMLCompFormat(simcSampElement.GetAttribute("VALDATE")));
                                oDMSampleHeader.SetAttribute("DOSPEC", GetDMStringForBoolValue(simcSampElement.GetAttribute("DOSPEC")));
                                oDMSampleHeader.SetAttribute("DOINV", GetDMStringForBoolValue(simcSampElement.GetAttribute("DOINV")));
                                oDMSampleHeader.SetAttribute("REPCOPIES", simcSampElement.GetAttribute("REPCOPIES"));
                                oDMSampleHeader.SetAttribute("DCOPY", GetDMStringForBoolValue(simcSampElement.GetAttribute("DCOPY")));
                                oDMSampleHeader.SetAttribute("DUEOPT", simcSampElement.GetAttribute("DUEOPT"));
                                oDMSampleHeader.SetAttribute("HOLDDAYS", simcSampElement.GetAttribute("HOLDDAYS"));
                                oDMSampleHeader.SetAttribute("PRICEBYSAMPLE", GetDMStringForBoolValue(simcSampElement.GetAttribute("PRICEBYSAMPLE")));
                                oDMSampleHeader.SetAttribute("SAMPLEPRICE", simcSampElement.GetAttribute("SAMPLEPRICE"));
                                oDMSampleHeader.SetAttribute("SAMPLEPRICEISSET", GetDMStringForBoolValue(simcSampElement.GetAttribute("SAMPLEPRICEISSET")));
                                oDMSampleHeader.SetAttribute("READOWNER", simcSampElement.GetAttribute("READOWNER"));

                                // comments
                                if (this.theDataModel.InclSampComments)
                                {
                                    SampComments(oDMSampleHeader, simcSampElement);
                                }
                                if (this.theDataModel.InclSampUDFs)
                                {
                                    SampUDFs(oDMSampleHeader, simcSampElement, oDMDoc, groupID, sampID);
                                }
                                if (this.theDataModel.InclSampSpecInfo)
                                {
                                    this.SampSpecInfo(oDMSampleHeader, simcSampElement, oDMDoc, groupID, sampID);
                                }
                                // Assigned analyses are written with empty METHODREFERENCE and
                                // DEFAULTUNITS placeholders. LookupAnlListMethRefsAndUnits fills
                                // them later over the whole output.
                                if (this.theDataModel.InclAssAnlHeaders)
                                {
                                    this.AssAnlHeaders(oDMSampleHeader, simcSampElement, oDMDoc, groupID, sampID);
                                }
                                if (this.theDataModel.InclSampMailList)
                                {
                                    this.SampMailList(oDMSampleHeader, simcSampElement, oDMDoc, groupID, sampID);
                                }
                                if (this.theDataModel.InclSampDocObjects)
                                {
                                }
                                // The header is appended only after all its child sections are
                                // attached. A filtered-out sample therefore leaves nothing behind.
                                oDMSampleGroup.AppendChild(oDMSampleHeader);
                            }
                        }
                    }

                    oDMRoot.AppendChild(oDMSampleGroup);
                }

                // Clearing before the queries run keeps schema elements from an earlier build out
                // of this document's schema.
                this.embeddedQueryElements.Clear();
                if (theDataModel.EmbeddedSQLQueries.Count > 0)
                {
                    RunEmbeddedQueries(oDMDoc, oDMRoot);
                }

                // The method-reference lookup runs after the root is attached to the document. Its
                // //ASSIGNEDANALYSIS query then covers every assigned analysis in the output.
                oDMDoc.AppendChild(oDMRoot);

                if (this.theDataModel.InclAssAnlHeaders && this.theDataModel.LookupAnlListMethRef)
                {
                    this.LookupAnlListMethRefsAndUnits(oDMRoot);
                }

                // write it out as string
                using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
                {
                    oDMDoc.Save(sw);
                    rtnStr = sw.ToString();
                    rtnStr = StripOffEncoding(rtnStr);
                }
            }
            catch (Exception ex)
            {
                rtnStr = "Error: " + ex.Message;
                throw;
            }

            return rtnStr;
        }

        /// <summary>
        /// Flattened mode makes each group parameter an attribute of SAMPLE_GROUP named after
        /// PARAMNAME, so two parameters with the same name leave only the last value. Otherwise
        /// each parameter becomes a GROUP_PARAM child whose converted value is stored in its
        /// COMMENT attribute.
        /// </summary>
        private void InclGroupParamsDoc(XmlElement simcGroup, XmlElement oDMSampleGroup, XmlDocument oDMDoc, string groupID)
        {
            try
            {
                XmlNodeList groupParams = simcGroup.GetElementsByTagName("GROUPPARAM");
                if (this.theDataModel.FlattenGroupParams)
                {
                    foreach (XmlElement groupParam in groupParams)
                    {
                        string columnName = groupParam.GetAttribute("PARAMNAME");
                        string columnType = groupParam.GetAttribute("PARAMTYPE");
                        string columnValue = groupParam.GetAttribute("PARAMVALUE");

                        // PARAMNAME is used directly as an attribute name. It must therefore be a
                        // valid XML name, or SetAttribute throws.
                        oDMSampleGroup.SetAttribute(columnName, GetDMGroupParamValue(columnValue, columnType));
                    }
                }
                else
                {
                    foreach (XmlElement groupParam in groupParams)
                    {
                        string columnType = groupParam.GetAttribute("PARAMTYPE");
                        string columnValue = groupParam.GetAttribute("PARAMVALUE");

                        XmlElement oDMGroupParam = oDMDoc.CreateElement("GROUP_PARAM");
                        oDMGroupParam.SetAttribute("GroupID", groupID);
                        oDMGroupParam.SetAttribute("Name", groupParam.GetAttribute("PARAMNAME"));
                        oDMGroupParam.SetAttribute("COMMENT", GetDMGroupParamValue(columnValue, columnType));
                        oDMSampleGroup.AppendChild(oDMGroupParam);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Expects the group to have a direct COMMENTS child. Every COMMENT element beneath it
        /// becomes a GROUPCOMMENT element with its number and value.
        /// </summary>
        private static void InclGroupCommentsDoc(XmlElement simcGroup, XmlElement oDMSampleGroup, XmlDocument oDMDoc, string groupID)
        {
            try
            {
                XmlElement groupComments = (XmlElement)simcGroup.SelectSingleNode("COMMENTS");
                XmlNodeList comments = groupComments.GetElementsByTagName("COMMENT");
                foreach (XmlElement groupComment in comments)
                {
                    XmlElement oDMGroupComment = oDMDoc.CreateElement("GROUPCOMMENT");
                    oDMGroupComment.SetAttribute("GroupID", groupID);
                    oDMGroupComment.SetAttribute("COMMENTNUMB", groupComment.GetAttribute("COMMENTNUMB"));
                    oDMGroupComment.SetAttribute("VALUE", groupComment.GetAttribute("VALUE"));
                    oDMSampleGroup.AppendChild(oDMGroupComment);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fields are placed into arrays by their SIFLDNUM so they are emitted in field-number
        /// order whatever their document order. Each number must lie between 0 and the field count
        /// minus 1. For example, a form with fields numbered 1 then 0 emits field 0 first.
        /// </summary>
        private void InclGroupSpecInfoDoc(XmlElement simcGroup, XmlElement oDMSampleGroup, XmlDocument oDMDoc, string groupID)
        {
            try
            {
                XmlElement siForms = (XmlElement)simcGroup.SelectSingleNode("SIFORMS");
                // NOTE: Changed in 6.2.0.0 to search all the forms
                XmlNodeList simcSIForm = siForms.GetElementsByTagName("SIFORM");
                foreach (XmlElement SIForm in simcSIForm)
                {
                    // retrieve
                    string SIFormName = SIForm.GetAttribute("SIFORMNAME");
                    XmlNodeList SIFields = SIForm.GetElementsByTagName("SIFIELD");
                    int sifCount = SIFields.Count;
                    if (sifCount > 0)
                    {
                        string[] SIFieldName = new string[sifCount];
                        string[] SIFieldPrompt = new string[sifCount];
                        string[] SIFieldValue = new string[sifCount];
                        foreach (XmlElement SIField in SIFields)
                        {
                            int fldPtr = Int32.Parse(SIField.GetAttribute("SIFLDNUM"), CultureInfo.InvariantCulture);
                            SIFieldName[fldPtr] = SIField.GetAttribute("NAME");
                            SIFieldPrompt[fldPtr] = SIField.GetAttribute("FLDPROMPT");
                            string fldType = SIField.GetAttribute("FLDTYPE");
                            string fldValue = GetDMSIValue(SIField.GetAttribute("FLDVALUE"), fldType);
                            SIFieldValue[fldPtr] = fldValue;
                        }

                        //populate DMsampleheader with SIMCSamp values
                        for (int fld = 0; fld < sifCount; fld++)
                        {
                            //put the specinfo flds in XMLDoc
                            XmlElement oDMGroupSIField = oDMDoc.CreateElement("GROUP_SIFIELD");
                            oDMGroupSIField.SetAttribute("GroupID", groupID);
                            oDMGroupSIField.SetAttribute("FormName", SIFormName);
                            oDMGroupSIField.SetAttribute("FieldNumb", fld.ToString(CultureInfo.InvariantCulture));
                            oDMGroupSIField.SetAttribute("FieldName", SIFieldName[fld]);
                            oDMGroupSIField.SetAttribute("Prompt", SIFieldPrompt[fld]);
                            oDMGroupSIField.SetAttribute("Value", SIFieldValue[fld]);
                            oDMSampleGroup.AppendChild(oDMGroupSIField);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Each group mailing address becomes a GROUPMAILLISTADDRESS element. The address's user
        /// fields are flattened onto it as attributes named by their NAME, with values converted by
        /// their upper-cased DATATYPE.
        /// </summary>
        private void InclGroupMailListDoc(XmlElement simcGroup, XmlElement oDMSampleGroup, XmlDocument oDMDoc, string groupID)
        {
            try
            {
                XmlElement simcGroupMailAddrs = (XmlElement)simcGroup.SelectSingleNode("MAILLISTADDRESSES");
                XmlNodeList groupMailAddrs = simcGroupMailAddrs.GetElementsByTagName("MAILLISTADDRESS");
                foreach (XmlElement groupMailAddr in groupMailAddrs)
                {
                    XmlElement oDMGroupMailAddr = oDMDoc.CreateElement("GROUPMAILLISTADDRESS");
                    oDMGroupMailAddr.SetAttribute("GroupID", groupID);
                    oDMGroupMailAddr.SetAttribute("MLRNUM", groupMailAddr.GetAttribute("MLRNUM"));
                    oDMGroupMailAddr.SetAttribute("MLREFERENCE", groupMailAddr.GetAttribute("MLREFERENCE"));
                    oDMGroupMailAddr.SetAttribute("DOCTYPE", groupMailAddr.GetAttribute("DOCTYPE"));
                    oDMGroupMailAddr.SetAttribute("ADDRTYPE", groupMailAddr.GetAttribute("ADDRTYPE"));
                    oDMGroupMailAddr.SetAttribute("PRIMARY", GetDMStringForBoolValue(groupMailAddr.GetAttribute("PRIMARY")));

                    XmlNodeList mailAddrUDFs = groupMailAddr.GetElementsByTagName("MALILISTADDRUSERFIELD");
                    foreach (XmlElement mailAddrUDF in mailAddrUDFs)
                    {
                        string columnValue = mailAddrUDF.GetAttribute("CURRENTVALUE");
                        string columnType = mailAddrUDF.GetAttribute("DATATYPE").ToUpperInvariant();

                        oDMGroupMailAddr.SetAttribute(mailAddrUDF.GetAttribute("NAME"), GetDMUDFValue(columnValue, columnType));
                    }

                    oDMSampleGroup.AppendChild(oDMGroupMailAddr);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Copies only the VALUE of the first child of COMMENTS into a COMMENT attribute. When
        /// there is no COMMENTS element or it has no children, the attribute is an empty string.
        /// The flag is tested again here, so the method is harmless when called directly.
        /// </summary>
        private void SampComments(XmlElement oDMSample, XmlElement simcSamp)
        {
            try
            {
                if (theDataModel.InclSampComments)
                {
                    string theComment = "";

                    XmlNode simcSampleComments = simcSamp.SelectSingleNode("COMMENTS");
                    if (simcSampleComments != null)
                    {
                        if (simcSampleComments.HasChildNodes)
                        {
                            XmlElement simcSampleCommentLine = (XmlElement)simcSampleComments.FirstChild;
                            theComment = simcSampleCommentLine.GetAttribute("VALUE");
                        }
                    }
                    oDMSample.SetAttribute("COMMENT", theComment);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// GenerateUserFieldsSchemaAttributeCollection: Create a collection of XmlSchemaAttribute single time per instance
        /// These attribute collection will be added to the sampleheader element in the main SCHEMA
        /// </summary>
        private void GenerateUserFieldsSchemaAttributeCollection(Dictionary<string, string> userFieldsDetailsForSchemaAttributes)
        {
            if (!isUserFieldsSchemaAttributeCollectionGenerated)
            {
                if (userFieldsDetailsForSchemaAttributes.Count() > 0)
                {
                    IDictionaryEnumerator enumerator = userFieldsDetailsForSchemaAttributes.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        XmlSchemaAttribute attribute = new XmlSchemaAttribute();
                        attribute.Name = enumerator.Key.ToString();
                        attribute.Use = XmlSchemaUse.Optional;
                        string typeName = "string";
                        // DATATYPE was upper-cased by SampUDFs, so a type such as System.DateTime
                        // arrives as SYSTEM.DATETIME and maps to xs:dateTime. Every type other
                        // than string, date-time or boolean becomes xs:string.
                        switch (enumerator.Value.ToString())
                        {
                            case "SYSTEM.STRING":
                                typeName = "string";
                                break;
                            case "SYSTEM.DATETIME":
                                typeName = "dateTime";
                                break;
                            case "SYSTEM.BOOLEAN":
                                typeName = "boolean";
                                break;
                            default:
                                typeName = "string";
                                break;
                        }
                        attribute.SchemaTypeName = new XmlQualifiedName(typeName, "http://www.w3.org/2001/XMLSchema");
                        this.userFieldsSchemaAttributeCollection.Add(attribute);
                    }
                    // The flag is set only when the dictionary has entries, so a sample without
                    // user fields leaves the collection to be filled by a later sample.
                    isUserFieldsSchemaAttributeCollectionGenerated = true;
                }
            }
        }

        /// <summary>
        /// In flattened mode each USERFIELD becomes an attribute on the SAMPLE element, and its
        /// name and type feed the one-time schema attribute collection. Otherwise each becomes a
        /// USERFIELD child carrying group, sample, name and converted value.
        /// </summary>
        private void SampUDFs(XmlElement oDMSample, XmlElement simcSamp, XmlDocument oDMDoc, string groupID, string sampleID)
        {
            try
            {
                XmlNodeList userFields = simcSamp.GetElementsByTagName("USERFIELD");

                if (this.theDataModel.FlattenSampUDFs)
                {
                    Dictionary<string, string> userFieldsDetailsForSchemaAttributes = new Dictionary<string, string>();
                    string columnType = "";
                    string columnName;
                    string columnValue = string.Empty;

                    #region GenerateUserFieldsSchemaAttributeCollection
                    foreach (XmlElement userField in userFields)
                    {
                        columnName = userField.GetAttribute("NAME");
                        columnType = userField.GetAttribute("DATATYPE").ToUpperInvariant();
                        columnValue = GetDMUDFValue(userField.GetAttribute("CURRENTVALUE"), columnType);

                        // Dictionary.Add throws on a repeated key. User field names must therefore
                        // be unique within one sample in flattened mode.
                        userFieldsDetailsForSchemaAttributes.Add(columnName, columnType);
                        oDMSample.SetAttribute(columnName, columnValue);
                    }

                    // Only the first sample with user fields defines the schema attributes. A
                    // field name that appears only in later samples is written to the data but not
                    // declared in the schema.
                    GenerateUserFieldsSchemaAttributeCollection(userFieldsDetailsForSchemaAttributes);
                    #endregion
                }
                else
                {
                    foreach (XmlElement userField in userFields)
                    {
                        XmlElement oDMUserField = oDMDoc.CreateElement("USERFIELD");
                        string columnType = userField.GetAttribute("DATATYPE").ToUpperInvariant();
                        string columnValue = userField.GetAttribute("CURRENTVALUE");
                        oDMUserField.SetAttribute("GroupID", groupID);
                        oDMUserField.SetAttribute("SAMPNO", sampleID);
                        oDMUserField.SetAttribute("Name", userField.GetAttribute("NAME"));
                        oDMUserField.SetAttribute("Value", GetDMUDFValue(columnValue, columnType));
                        oDMSample.AppendChild(oDMUserField);
                    }
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Expects a SIFORMS element with at least one SIFORM. FormName comes from the first form,
        /// while the fields are gathered from every form under SIFORMS and indexed by SIFLDNUM.
        /// With no fields, the arrays are empty and no SAMPLE_SIFIELD elements are written.
        /// </summary>
        private void SampSpecInfo(XmlElement oDMSample, XmlElement simcSamp, XmlDocument oDMDoc, string groupID, string sampleID)
        {
            try
            {
                XmlElement siForms = (XmlElement)simcSamp.SelectSingleNode("SIFORMS");
                XmlElement siForm = (XmlElement)siForms.SelectSingleNode("SIFORM");
                XmlNodeList SIFields = siForms.GetElementsByTagName("SIFIELD");
                string siFormName = "";
                int sifCount = SIFields.Count;
                if (sifCount > 0)
                {
                    siFormName = siForm.GetAttribute("SIFORMNAME");
                }

                string[] SIFieldName = new string[sifCount];
                string[] SIFieldPrompt = new string[sifCount];
                string[] SIFieldValue = new string[sifCount];
                foreach (XmlElement SIField in SIFields)
                {
                    int fldPtr = Int32.Parse(SIField.GetAttribute("SIFLDNUM"), CultureInfo.InvariantCulture);
                    SIFieldName[fldPtr] = SIField.GetAttribute("NAME");
                    SIFieldPrompt[fldPtr] = SIField.GetAttribute("FLDPROMPT");
                    string fldType = SIField.GetAttribute("FLDTYPE");
                    string fldValue = GetDMSIValue(SIField.GetAttribute("FLDVALUE"), fldType);
                    SIFieldValue[fldPtr] = fldValue;
                }

                //populate DMsampleheader with SIMCSamp values
                for (int fld = 0; fld < sifCount; fld++)
                {
                    //put the specinfo flds in XMLDoc
                    XmlElement oDMSampleSIField = oDMDoc.CreateElement("SAMPLE_SIFIELD");
                    oDMSampleSIField.SetAttribute("GroupID", groupID);
                    oDMSampleSIField.SetAttribute("SAMPNO", sampleID);
                    oDMSampleSIField.SetAttribute("FormName", siFormName);
                    oDMSampleSIField.SetAttribute("FieldNumb", fld.ToString(CultureInfo.InvariantCulture));
                    oDMSampleSIField.SetAttribute("FieldName", SIFieldName[fld]);
                    oDMSampleSIField.SetAttribute("Prompt", SIFieldPrompt[fld]);
                    oDMSampleSIField.SetAttribute("Value", SIFieldValue[fld]);
                    oDMSample.AppendChild(oDMSampleSIField);
                }
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Emits one ASSIGNEDANALYSIS element per analysis that passes both the analysis and
        /// department filters. Analyses whose NONREP is true are left out unless InclNonRepAnls is
        /// set. Comments, spec info and component analytes are nested inside according to their
        /// model flags.
        /// </summary>
        private void AssAnlHeaders(XmlElement oDMSample, XmlElement simcSamp, XmlDocument oDMDoc, string groupID, string sampleID)
        {
            try
            {
                XmlNodeList assignedAnalyses = simcSamp.GetElementsByTagName("ASSIGNEDANALYSIS");
                foreach (XmlElement assignedAnalysis in assignedAnalyses)
                {
                    int status = 0;
                    string anlCode = assignedAnalysis.GetAttribute("ANALYSISCODE");
                    string dept = assignedAnalysis.GetAttribute("DEPT");
                    if (this.AnalysisIsQualified(anlCode) && this.DepartmentIsQualified(dept))
                    {
                        if (!GetDMBoolValue(assignedAnalysis.GetAttribute("NONREP")) || theDataModel.InclNonRepAnls)
                        {
                            XmlElement oDMAssignedAnalysis = oDMDoc.CreateElement("ASSIGNEDANALYSIS");
                            oDMAssignedAnalysis.SetAttribute("GroupID", groupID);
                            oDMAssignedAnalysis.SetAttribute("SAMPNO", sampleID);
                            oDMAssignedAnalysis.SetAttribute("ANALYSISCODE", anlCode);
                            oDMAssignedAnalysis.SetAttribute("ANALYSISNAME", assignedAnalysis.GetAttribute("ANALYSISNAME"));
                            oDMAssignedAnalysis.SetAttribute("ASSIGNEDANALYST", assignedAnalysis.GetAttribute("ASSIGNEDANALYST"));
                            oDMAssignedAnalysis.SetAttribute("ASSIGNEDINSTR", assignedAnalysis.GetAttribute("ASSIGNEDINSTR"));
                            oDMAssignedAnalysis.SetAttribute("SIFORM", assignedAnalysis.GetAttribute("SIFORM"));
                            oDMAssignedAnalysis.SetAttribute("PRICE", assignedAnalysis.GetAttribute("PRICE"));
                            // Two source attributes are renamed on output: NOOFREPLICATES becomes
                            // REPLICATENUMBER and REPLICATEMETHOD becomes REPLICATEANALYSIS.
                            oDMAssignedAnalysis.SetAttribute("REPLICATENUMBER", assignedAnalysis.GetAttribute("NOOFREPLICATES"));
                            oDMAssignedAnalysis.SetAttribute("REPLICATEANALYSIS", assignedAnalysis.GetAttribute("REPLICATEMETHOD"));
                            oDMAssignedAnalysis.SetAttribute("DEPT", dept);
                            oDMAssignedAnalysis.SetAttribute("METHODREFERENCE", "");
                            oDMAssignedAnalysis.SetAttribute("DEFAULTUNITS", "");
                            oDMAssignedAnalysis.SetAttribute("DUEDATE", GetDMDateTimeInXMLCompFormat(assignedAnalysis.GetAttribute("DUEDATE")));
                            oDMAssignedAnalysis.SetAttribute("HOLDDAYS", assignedAnalysis.GetAttribute("HOLDDAYS"));
                            oDMAssignedAnalysis.SetAttribute("PAMLIMITS", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("PAMLIMITS")));
                            try
                            {
                                // STATUS must be an integer in invariant format. A missing or
                                // non-numeric value raises a FormatException that ends the whole
                                // document build.
                                status = Int32.Parse(assignedAnalysis.GetAttribute("STATUS"), CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                throw;
                            }
                            oDMAssignedAnalysis.SetAttribute("STATUS", status.ToString(CultureInfo.InvariantCulture));
                            oDMAssignedAnalysis.SetAttribute("QABATCHED", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("QABATCHED")));
                            oDMAssignedAnalysis.SetAttribute("VALIDATOR", assignedAnalysis.GetAttribute("VALIDATOR"));
                            oDMAssignedAnalysis.SetAttribute("VALDATE", GetDMDateTimeInXMLCompFormat(assignedAnalysis.GetAttribute("VALDATE")));
                            oDMAssignedAnalysis.SetAttribute("ANLNUMBER", assignedAnalysis.GetAttribute("ANLNUMBER"));
                            oDMAssignedAnalysis.SetAttribute("PRICEISSET", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("PRICEISSET")));
                            oDMAssignedAnalysis.SetAttribute("QUAL_TYPE", assignedAnalysis.GetAttribute("QUAL_TYPE"));
                            oDMAssignedAnalysis.SetAttribute("RDUEDATE", GetDMDateTimeInXMLCompFormat(assignedAnalysis.GetAttribute("RDUEDATE")));
                            oDMAssignedAnalysis.SetAttribute("RLT_TYPE", assignedAnalysis.GetAttribute("RLT_TYPE"));
                            oDMAssignedAnalysis.SetAttribute("RLT2_TYPE", assignedAnalysis.GetAttribute("RLT2_TYPE"));
                            oDMAssignedAnalysis.SetAttribute("STUDYGROUPCODE", assignedAnalysis.GetAttribute("STUDYGROUPCODE"));
                            oDMAssignedAnalysis.SetAttribute("CONTAINERCODE", assignedAnalysis.GetAttribute("CONTAINERCODE"));
                            oDMAssignedAnalysis.SetAttribute("AMDL", assignedAnalysis.GetAttribute("AMDL"));
                            oDMAssignedAnalysis.SetAttribute("NONREP", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("NONREP")));
                            oDMAssignedAnalysis.SetAttribute("NONINV", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("NONINV")));
                            oDMAssignedAnalysis.SetAttribute("ISCALCTRIGGER", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("ISCALCTRIGGER")));
                            oDMAssignedAnalysis.SetAttribute("ISCALCTARGET", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("ISCALCTARGET")));
                            oDMAssignedAnalysis.SetAttribute("ISXLCALCTRIGGER", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("ISXLCALCTRIGGER")));
                            oDMAssignedAnalysis.SetAttribute("ISXLCALCTARGET", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("ISXLCALCTARGET")));
                            oDMAssignedAnalysis.SetAttribute("XLCALCULATIONCODE", assignedAnalysis.GetAttribute("XLCALCULATIONCODE"));
                            oDMAssignedAnalysis.SetAttribute("CALCULATIONFUNCTION", assignedAnalysis.GetAttribute("CALCULATIONFUNCTION"));
                            oDMAssignedAnalysis.SetAttribute("AMODDATE", GetDMDateTimeInXMLCompFormat(assignedAnalysis.GetAttribute("AMODDATE")));
                            oDMAssignedAnalysis.SetAttribute("AMODUSER", assignedAnalysis.GetAttribute("AMODUSER"));
                            oDMAssignedAnalysis.SetAttribute("ADDCOMPS", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("ADDCOMPS")));
                            oDMAssignedAnalysis.SetAttribute("REPALL", GetDMStringForBoolValue(assignedAnalysis.GetAttribute("REPALL")));

                            if (theDataModel.InclAssAnlComments)
                            {
                                string theComment = "";

                                XmlNode simcAssAnlComments = assignedAnalysis.SelectSingleNode("COMMENTS");
                                if (simcAssAnlComments != null)
                                {
                                    if (simcAssAnlComments.HasChildNodes)
                                    {
                                        XmlElement simcAssAnlCommentLine = (XmlElement)simcAssAnlComments.FirstChild;
                                        theComment = simcAssAnlCommentLine.GetAttribute("VALUE");
                                    }
                                }
                                oDMAssignedAnalysis.SetAttribute("COMMENT", theComment);
                            }
                            if (theDataModel.InclAssAnlSpecInfo)
                            {
                                //extract and save the SPECINFO for this ASSIGNEDANAL
                                XmlElement siForms = (XmlElement)assignedAnalysis.SelectSingleNode("SIFORMS");
                                XmlElement siForm = (XmlElement)siForms.SelectSingleNode("SIFORM");
                                XmlNodeList SIFields = siForms.GetElementsByTagName("SIFIELD");

                                string siFormName = "";
                                int sifCount = SIFields.Count;
                                if (sifCount > 0)
                                {
                                    siFormName = siForm.GetAttribute("SIFORMNAME");
                                }

                                string[] SIFieldName = new string[sifCount];
                                string[] SIFieldPrompt = new string[sifCount];
                                string[] SIFieldValue = new string[sifCount];
                                foreach (XmlElement SIField in SIFields)
                                {
                                    int fldPtr = Int32.Parse(SIField.GetAttribute("SIFLDNUM"), CultureInfo.InvariantCulture);
                                    SIFieldName[fldPtr] = SIField.GetAttribute("NAME");
                                    SIFieldPrompt[fldPtr] = SIField.GetAttribute("FLDPROMPT");
                                    string fldType = SIField.GetAttribute("FLDTYPE");
                                    string fldValue = GetDMSIValue(SIField.GetAttribute("FLDVALUE"), fldType);
                                    SIFieldValue[fldPtr] = fldValue;
                                }

                                //populate DMsampleheader with SIMCSamp values
                                for (int fld = 0; fld < sifCount; fld++)
                                {
                                    //put the specinfo flds in XMLDoc
                                    XmlElement oDMSampleSIField = oDMDoc.CreateElement("ANALYSIS_SIFIELD");
                                    oDMSampleSIField.SetAttribute("GroupID", groupID);
                                    oDMSampleSIField.SetAttribute("SAMPNO", sampleID);
                                    oDMSampleSIField.SetAttribute("ANALYSISCODE", anlCode);
                                    oDMSampleSIField.SetAttribute("FormName", siFormName);
                                    oDMSampleSIField.SetAttribute("FieldNumb", fld.ToString(CultureInfo.InvariantCulture));
                                    oDMSampleSIField.SetAttribute("FieldName", SIFieldName[fld]);
                                    oDMSampleSIField.SetAttribute("Prompt", SIFieldPrompt[fld]);
                                    oDMSampleSIField.SetAttribute("Value", SIFieldValue[fld]);
                                    oDMAssignedAnalysis.AppendChild(oDMSampleSIField);
                                }
                            }
                            if (theDataModel.InclComponentAnalytes)
                            {
                                // extract the COMPONENTANALYTES and save for this ASSIGNEDANAL
                                // save the components to oDMDoc
                                XmlNodeList componentAnalytes = assignedAnalysis.GetElementsByTagName("COMPONENTANALYTE");
                                foreach (XmlElement analyte in componentAnalytes)
                                {
                                    string analyteName = "";
                                    XmlElement oDMComponentAnalyte = oDMDoc.CreateElement("COMPONENTANALYTE");
                                    oDMComponentAnalyte.SetAttribute("GroupID", groupID);
                                    oDMComponentAnalyte.SetAttribute("SAMPNO", sampleID);
                                    oDMComponentAnalyte.SetAttribute("ANALYSISCODE", anlCode);
                                    analyteName = analyte.GetAttribute("ANALYTENAME");
                                    oDMComponentAnalyte.SetAttribute("ANALYTENAME", analyteName);
                                    oDMComponentAnalyte.SetAttribute("ANLNUM", analyte.GetAttribute("ANLNUM"));
                                    oDMComponentAnalyte.SetAttribute("ANLABBR", analyte.GetAttribute("ANLABBR"));
                                    oDMComponentAnalyte.SetAttribute("ANLNUM", analyte.GetAttribute("ANLNUM"));
                                    oDMComponentAnalyte.SetAttribute("ANLMDL", analyte.GetAttribute("ANLMDL"));
                                    oDMComponentAnalyte.SetAttribute("CASNUMB", analyte.GetAttribute("CASNUMB"));
                                    oDMComponentAnalyte.SetAttribute("ANLPQL", analyte.GetAttribute("ANLPQL"));
                                    oDMComponentAnalyte.SetAttribute("ANLUNIT", analyte.GetAttribute("ANLUNIT"));

                                    if (theDataModel.InclComponentResults)
                                    {
                                        // Results are copied only when the analysis STATUS parsed
                                        // above is greater than zero. With status 0, each analyte
                                        // is written without any COMPONENTRESULT children.
                                        if (status > 0)
                                        {
                                            // extract the COMPONENTRESULTS and save
                                            XmlNodeList componentResults = analyte.GetElementsByTagName("COMPONENTRESULT");
                                            foreach (XmlElement result in componentResults)
                                            {
                                                // repeats always 0 in SIMC
                                                string resultPart = result.GetAttribute("RESULTPART").ToUpperInvariant();
                                                // REPLNUMBER is always written as 0. RESULTPART is
                                                // upper-cased before output.
                                                int repNumb = 0;
                                                //save componentresult
                                                XmlElement oDMComponentResult = oDMDoc.CreateElement("COMPONENTRESULT");
                                                oDMComponentResult.SetAttribute("GroupID", groupID);
                                                oDMComponentResult.SetAttribute("SAMPNO", sampleID);
                                                oDMComponentResult.SetAttribute("ANALYSISCODE", anlCode);
                                                oDMComponentResult.SetAttribute("ANALYTENAME", analyteName);
                                                oDMComponentResult.SetAttribute("RESULTPART", resultPart);
                                                oDMComponentResult.SetAttribute("REPLNUMBER", repNumb.ToString(CultureInfo.InvariantCulture));
                                                oDMComponentResult.SetAttribute("RESULT", result.GetAttribute("RESULT"));
                                                oDMComponentResult.SetAttribute("RESULT2", result.GetAttribute("RESULT2"));
                                                oDMComponentResult.SetAttribute("QUALIFY", result.GetAttribute("QUALIFY"));
                                                oDMComponentResult.SetAttribute("MDL", result.GetAttribute("MDL"));
                                                oDMComponentResult.SetAttribute("VIOLTYPE", result.GetAttribute("VIOLTYPE"));
                                                oDMComponentResult.SetAttribute("VIOLVALUE", result.GetAttribute("VIOLVALUE"));
                                                oDMComponentResult.SetAttribute("VIOLDATE", GetDMDateTimeInXMLCompFormat(result.GetAttribute("VIOLDATE")));
                                                oDMComponentResult.SetAttribute("VIOLUSER", result.GetAttribute("VIOLUSER"));
                                                oDMComponentResult.SetAttribute("RLTNUM", result.GetAttribute("RLTNUM"));
                                                oDMComponentResult.SetAttribute("RMODDATE", GetDMDateTimeInXMLCompFormat(result.GetAttribute("RMODDATE")));
                                                oDMComponentResult.SetAttribute("RMODUSER", result.GetAttribute("RMODUSER"));
                                                oDMComponentResult.SetAttribute("DILFACTOR", result.GetAttribute("DILFACTOR"));
                                                oDMComponentResult.SetAttribute("RAWRESULT", result.GetAttribute("RAWRESULT"));
                                                oDMComponentResult.SetAttribute("STARTDATE", GetDMDateTimeInXMLCompFormat(result.GetAttribute("STARTDATE")));
                                                oDMComponentResult.SetAttribute("ENDDATE", GetDMDateTimeInXMLCompFormat(result.GetAttribute("ENDDATE")));
                                                oDMComponentResult.SetAttribute("ANALYST", result.GetAttribute("ANALYST"));
                                                oDMComponentResult.SetAttribute("PQL", result.GetAttribute("PQL"));
                                                oDMComponentResult.SetAttribute("RAWMDL", result.GetAttribute("RAWMDL"));
                                                oDMComponentResult.SetAttribute("RAWPQL", result.GetAttribute("RAWPQL"));
                                                oDMComponentResult.SetAttribute("RLTUNIT", result.GetAttribute("RLTUNIT"));
                                                oDMComponentResult.SetAttribute("RLTSOURCE", result.GetAttribute("RLTSOURCE"));
                                                oDMComponentAnalyte.AppendChild(oDMComponentResult);
                                            }
                                        }
                                        else
                                        {
                                            // no results to extract and save
                                        }
                                    }
                                    oDMAssignedAnalysis.AppendChild(oDMComponentAnalyte);
                                }
                            }
                            oDMSample.AppendChild(oDMAssignedAnalysis);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Copies each MAILLISTADDRESS below the sample the same way as the group mailing list,
        /// adding the sample number. User fields become attributes named by their NAME.
        /// </summary>
        private void SampMailList(XmlElement oDMSample, XmlElement simcSamp, XmlDocument oDMDoc, string groupID, string sampleID)
        {
            try
            {
                XmlNodeList sampleMailAddrs = simcSamp.GetElementsByTagName("MAILLISTADDRESS");
                foreach (XmlElement sampleMailAddr in sampleMailAddrs)
                {
                    XmlElement oDMSampleMailAddr = oDMDoc.CreateElement("MAILLISTADDRESS");
                    oDMSampleMailAddr.SetAttribute("GroupID", groupID);
                    oDMSampleMailAddr.SetAttribute("SAMPNO", sampleID);
                    oDMSampleMailAddr.SetAttribute("MLRNUM", sampleMailAddr.GetAttribute("MLRNUM"));
                    oDMSampleMailAddr.SetAttribute("MLREFERENCE", sampleMailAddr.GetAttribute("MLREFERENCE"));
                    oDMSampleMailAddr.SetAttribute("DOCTYPE", sampleMailAddr.GetAttribute("DOCTYPE"));
                    oDMSampleMailAddr.SetAttribute("ADDRTYPE", sampleMailAddr.GetAttribute("ADDRTYPE"));
                    oDMSampleMailAddr.SetAttribute("PRIMARY", GetDMStringForBoolValue(sampleMailAddr.GetAttribute("PRIMARY")));

                    XmlNodeList mailAddrUDFs = sampleMailAddr.GetElementsByTagName("MALILISTADDRUSERFIELD");
                    foreach (XmlElement mailAddrUDF in mailAddrUDFs)
                    {
                        string columnValue = mailAddrUDF.GetAttribute("CURRENTVALUE");
                        string columnType = mailAddrUDF.GetAttribute("DATATYPE").ToUpperInvariant();

                        oDMSampleMailAddr.SetAttribute(mailAddrUDF.GetAttribute("NAME"), GetDMUDFValue(columnValue, columnType));
                    }

                    oDMSample.AppendChild(oDMSampleMailAddr);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fills both lookup lists from ANL_LIST with one AREF query and one AUNIT query per
        /// distinct analysis code. A null or DBNull result is stored as an empty string. If no
        /// database object can be created, the lists stay empty, so no placeholders are filled
        /// later.
        /// </summary>
        private void BuildSIMCAnlEntryList()
        {
            string[] analyses = GetListOfLoadedItems("ANALYSIS");

            // initialize the sorted list
            theSIMCAnlEntryList = new SortedList<string, string>(analyses.Length);
            theSIMCAnlUnitsList = new SortedList<string, string>(analyses.Length);

            Microsoft.Practices.EnterpriseLibrary.Data.Database LWDatabase;
            LWDatabase = LWPlatform.LogonInfo.CreateDatabase();
            if (LWDatabase != null)
            {
                // The loop starts at 1 because entry 0 of GetListOfLoadedItems is the label text,
                // not a code. For {"label", "PH", "TSS"}, only PH and TSS are looked up. The codes
                // are already distinct, so SortedList.Add never meets a duplicate key.
                for (int i = 1; i < analyses.Length; i++)
                {
                    // get the analentry for the current analysis
                    string query = "SELECT AREF FROM ANL_LIST WHERE ACODE = " + LWDatabase.BuildParameterName("ACODE");
                    object scalarValue;
                    using (DbCommand command = LWDatabase.GetSqlStringCommand(query))
                    {
                        LWDatabase.AddInParameter(command, "ACODE", DbType.String, analyses[i]);
                        scalarValue = LWDatabase.ExecuteScalar(command);
                    }
                    string anlEntry = scalarValue != DBNull.Value && scalarValue != null ? scalarValue.ToString() : string.Empty;
                    theSIMCAnlEntryList.Add(analyses[i], anlEntry);

                    // get the analunits for the current analysis
                     query = "SELECT AUNIT FROM ANL_LIST WHERE ACODE = " + LWDatabase.BuildParameterName("ACODE");
                     using (DbCommand command = LWDatabase.GetSqlStringCommand(query))
                     {
                         LWDatabase.AddInParameter(command, "ACODE", DbType.String, analyses[i]);
                         scalarValue = LWDatabase.ExecuteScalar(command);
                     }
                     string anlUnit = scalarValue != DBNull.Value && scalarValue != null ? scalarValue.ToString() : string.Empty;
                     theSIMCAnlUnitsList.Add(analyses[i], anlUnit);
                }
                LWDatabase = null;
            }
        }

        /// <summary>
        /// Runs each embedded query from the data model in order. External queries go through OleDb
        /// with the query's own connection string, and the others through the platform database. A
        /// missing external connection string, or no platform database, is logged and that query is
        /// skipped. A failing query throws and stops the build.
        /// </summary>
        private void RunEmbeddedQueries(XmlDocument oDMDoc, XmlElement oDMRoot)
        {
            foreach (DMEmbeddedSQL embeddedQuery in theDataModel.EmbeddedSQLQueries)
            {
                Microsoft.Practices.EnterpriseLibrary.Data.Database oDatabase = null;
                if (embeddedQuery.IsExternalData)
                {

                    if (!string.IsNullOrEmpty(embeddedQuery.ExternalConnectStr))
                    {
                        try
                        {
                            using (var connection = new OleDbConnection(embeddedQuery.ExternalConnectStr))
                            {
                                connection.Open();

                                using (var adapter = new OleDbDataAdapter(embeddedQuery.QueryStatement, connection))
                                {
                                    using (var dsResult = new DataSet())
                                    {
                                        // Set the DataSet Locale first, this actually affects how the data is loaded in the DataTable (Dates, Numbers, etc.).
                                        dsResult.Locale = CultureInfo.CurrentCulture;
                                        // Fill the DataTable.
                                        adapter.Fill(dsResult);

                                        // call the create xml method
                                        this.CreateXMLOfEmbeddedQueries(oDMDoc, oDMRoot, embeddedQuery, dsResult);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }
                    else
                    {
                        LWPlatform.LWErrorHandler.LogErrorToDB("No connection string specified for external database " + embeddedQuery.QueryName,
                                                                    LWPlatform.Error.SECURITY_LEVEL.MEDIUM.ToString(),
                                                                    LWPlatform.Error.LOG_TYPE.FILE.ToString(),
                                                                    AppDomain.CurrentDomain.FriendlyName,
                                                                    DDPCCommonFunctions.GetAssemblyName(Assembly.GetExecutingAssembly().ToString()),
                                                                    DDPCCommonFunctions.GetAssemblyVersion(Assembly.GetExecutingAssembly().FullName),
                                                                    this.ToString(),
                                                                    "RunEmbeddedQueries");
                    }
                                     
                }
                else
                {
                    oDatabase = LWPlatform.LogonInfo.CreateDatabase();
                    if (oDatabase != null)
                    {   
                        string queryStatement = embeddedQuery.QueryStatement;
                        using (DataSet ds = oDatabase.ExecuteDataSet(CommandType.Text, queryStatement))
                        {
                            this.CreateXMLOfEmbeddedQueries(oDMDoc, oDMRoot, embeddedQuery, ds);
                        }
                    }
                    else
                    {
                        LWPlatform.LWErrorHandler.LogErrorToDB("Connection not set",
                                                                    LWPlatform.Error.SECURITY_LEVEL.MEDIUM.ToString(),
                                                                    LWPlatform.Error.LOG_TYPE.FILE.ToString(),
                                                                    AppDomain.CurrentDomain.FriendlyName,
                                                                    DDPCCommonFunctions.GetAssemblyName(Assembly.GetExecutingAssembly().ToString()),
                                                                    DDPCCommonFunctions.GetAssemblyVersion(Assembly.GetExecutingAssembly().FullName),
                                                                    this.ToString(),
                                                                    "RunEmbeddedQueries");
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the first table of the result. A table with no rows adds neither schema nor
        /// data. Otherwise one schema element named after the query is collected, and each row
        /// becomes an element of that name directly under the root. Column names become upper-cased
        /// attributes.
        /// </summary>
        private void CreateXMLOfEmbeddedQueries(XmlDocument oDMDoc, XmlElement oDMRoot, DMEmbeddedSQL embeddedQuery, DataSet dSet)
        {
            if (dSet != null)
            {
                if (dSet.Tables[0].Rows.Count > 0)
                {
                    using (DataTable resultTable = dSet.Tables[0])
                    {
                        #region "SCHEMA GENERATION"
                        // Generate a 'element' schema to hold the Embedded SQL resulsts set underneath, do this one time
                        #region "ELEMENT"
                        XmlSchemaElement schemaElement = new XmlSchemaElement();
                        schemaElement.Name = embeddedQuery.QueryName;
                        #endregion 
                        
                        #region "ATTRIBUTES"
                        // attributes complex type
                        XmlSchemaComplexType attributeComplex = new XmlSchemaComplexType();
                        schemaElement.SchemaType = attributeComplex;
                        string[] colNames = new string[resultTable.Columns.Count];
                        string[] colTypes = new string[resultTable.Columns.Count];
                        for (int col = 0; col < resultTable.Columns.Count; col++)
                        {
                            colNames[col] = resultTable.Columns[col].ColumnName.ToUpperInvariant();
                            // The .NET type name is upper-cased to pick the XSD type. For example,
                            // a System.Int64 column gives "INT64" and maps to xs:long, while a
                            // GUID column falls to xs:string. The same names choose the value
                            // conversion in SetODMQueryResultAttribute.
                            colTypes[col] = resultTable.Columns[col].DataType.Name.ToUpperInvariant();
                            XmlSchemaAttribute attribute = new XmlSchemaAttribute();
                            attribute.Name = colNames[col];
                            attribute.Use = XmlSchemaUse.Optional;
                            string typeName = "string";
                            switch (colTypes[col])
                            {
                                case "STRING":
                                    typeName = "string";
                                    break;
                                case "DATETIME":
                                    typeName = "dateTime";
                                    break;
                                case "BOOLEAN":
                                    typeName = "boolean";
                                    break;
                                case "INT16":
                                    typeName = "int";
                                    break;
                                case "INT32":
                                    typeName = "int";
                                    break;
                                case "INT64":
                                    typeName = "long";
                                    break;
                                case "DECIMAL":
                                    typeName = "decimal";
                                    break;
                                case "SINGLE":
                                    typeName = "int";
                                    break;
                                case "DOUBLE":
                                    typeName = "double";
                                    break;
                                default:
                                    typeName = "string";
                                    break;
                            }
                            attribute.SchemaTypeName = new XmlQualifiedName(typeName, "http://www.w3.org/2001/XMLSchema");
                            attributeComplex.Attributes.Add(attribute);
                        }
                        #endregion

                        #region "COLLECT THE EMBEDDED ELEMENTS"
                        // Collect the newly generated schema elements
                        embeddedQueryElements.Add(schemaElement);
                        #endregion
                        #endregion

                        #region "GENERATE XML OF EMBEDDED QUERY RESULTS"
                        for (int row = 0; row < resultTable.Rows.Count; row++)
                        {
                            XmlElement oDMQueryResult = oDMDoc.CreateElement(embeddedQuery.QueryName);

                            for (int col = 0; col < resultTable.Columns.Count; col++)
                            {
                                string colValue = resultTable.Rows[row][col].ToString();
                                this.SetODMQueryResultAttribute(colTypes[col], colNames[col], colValue, ref oDMQueryResult);
                                oDMRoot.AppendChild(oDMQueryResult);
                            }
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Only DATETIME and BOOLEAN values are converted. Every other type is written as the
        /// DataRow's own ToString text. A DBNull value gives an empty string, which for DATETIME
        /// becomes the SIMC minimum date.
        /// </summary>
        private void SetODMQueryResultAttribute(String colType, String colName, String colValue, ref XmlElement oDMQueryResult)
        {
            try
            {
                switch (colType)
                {
                    case "STRING":
                        oDMQueryResult.SetAttribute(colName, colValue);
                        break;
                    case "DATETIME":
                        oDMQueryResult.SetAttribute(colName, this.GetDMDateTimeInXMLCompFormat(colValue));
                        break;
                    case "BOOLEAN":
                        oDMQueryResult.SetAttribute(colName, GetDMStringForBoolValue(colValue));
                        break;
                    case "INT16":
                        oDMQueryResult.SetAttribute(colName, colValue);
                        break;
                    case "INT32":
                        oDMQueryResult.SetAttribute(colName, colValue);
                        break;
                    case "INT64":
                        oDMQueryResult.SetAttribute(colName, colValue);
                        break;
                    case "DECIMAL":
                        oDMQueryResult.SetAttribute(colName, colValue);
                        break;
                    case "SINGLE":
                        oDMQueryResult.SetAttribute(colName, colValue);
                        break;
                    case "DOUBLE":
                        oDMQueryResult.SetAttribute(colName, colValue);
                        break;
                    default:
                        oDMQueryResult.SetAttribute(colName, colValue);
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        // assumes existence of the theSIMCAnlEntryList & theSIMCAnlUnitsList
        private void LookupAnlListMethRefsAndUnits(XmlElement oDMRoot)
        {
            // update the analyses
            XmlNodeList analyses = oDMRoot.SelectNodes("//ASSIGNEDANALYSIS");
            // Runs only when both InclAssAnlHeaders and LookupAnlListMethRef are set, the same
            // condition under which the lists were built.
            int anlcount = analyses.Count;
            if (anlcount > 0)
            {
                foreach (XmlElement analysis in analyses)
                {
                    string anlCode = analysis.GetAttribute("ANALYSISCODE");
                    string value = "";
                    // The METHODREFERENCE and DEFAULTUNITS attributes were written as empty
                    // strings in AssAnlHeaders. They are only overwritten when the code was loaded
                    // into the lists by BuildSIMCAnlEntryList. The lists are built when the data
                    // model is loaded, which Initialize forces again, so they describe the samples
                    // currently loaded.
                    if (theSIMCAnlEntryList.TryGetValue(anlCode, out value))
                    {
                        analysis.SetAttribute("METHODREFERENCE", value);
                    }

                    // now get the unit from ANL_LIST
                    value = "";
                    if (theSIMCAnlUnitsList.TryGetValue(anlCode, out value))
                    {
                        analysis.SetAttribute("DEFAULTUNITS", value);
                    }
                }
            }
        }

        #region "SIMC RETRIEVAL HELPERS"
        /// <summary>
        /// Converts the SIMC XmlDocument to an XDocument on every call. It then returns the
        /// distinct non-empty values of one attribute in first-seen order, after a label entry. For
        /// example, SAMPLE elements with SAMPNO S1, S2 and S1 give {"SAMPLE.SAMPNOValues:", "S1",
        /// "S2"}. When no values are found, the array holds only the label.
        /// </summary>
        private string[] GetAttributeValuesFromSIMC(string nodeType, string attributeName)
        {
            XDocument xdoc = null;
            using (XmlNodeReader nr = new XmlNodeReader(this.theSIMCXMLDoc))
            {
                xdoc = XDocument.Load(nr);
            }

            var attrValues = xdoc.Descendants(nodeType).Select(members => members.Attribute(attributeName));
            List<string> unsortedUniqueValues = new List<string>();
            foreach (var attrValue in attrValues)
            {
                string theValue = (string)attrValue;
                if (!string.IsNullOrEmpty(theValue))
                {
                    // List.IndexOf gives an exact, case-sensitive distinct test. "ph" and "PH" are
                    // kept as separate values.
                    if (unsortedUniqueValues.IndexOf(theValue) < 0)
                    {
                        unsortedUniqueValues.Add(theValue);
                    }
                }
            }
            int entryCount = unsortedUniqueValues.Count;
            string[] rtn = new string[entryCount + 1];
            rtn[0] = nodeType + "." + attributeName + "Values:";
            for (int i = 0; i < unsortedUniqueValues.Count; i++)
            {
                rtn[i + 1] = unsortedUniqueValues[i];
            }
            return rtn;
        }
        #endregion

        #region "SAMPLE LIST RESOLUTION"
        /// <summary>
        /// "LB=id" returns the log batch's sample numbers. "PG=id" returns {"PG:id"} when the group
        /// exists. Text without '=' is split on spaces, so "S1  S2" gives {"S1", "S2"}. Any other
        /// designator or a failed lookup returns null. Only the first '=' separates designator from
        /// id.
        /// </summary>
        private string[] ResolveSampleList(string sampSpecifier)
        {
            string[] rtn = null;
            sampSpecifier = sampSpecifier.ToUpperInvariant();
            if (sampSpecifier.Contains('='))
            {
                // it is a LOGBATCH or a PERSISTEDGROUP
                int	eqPos = sampSpecifier.IndexOf("=", StringComparison.Ordinal);
                string spclDesignator = sampSpecifier.Substring(0, eqPos).Trim();
                string spclID = sampSpecifier.Substring(eqPos+1).Trim();
                switch  (spclDesignator)
                {
                    case "LB":
                        rtn = GetLogBatchSampleIDs(spclID);
                        break;
                    case "PG":
                        if (PersistedGroupExists(spclID))
                        {
                            rtn = new string[1];
                            rtn[0] = "PG:" + spclID;
                        }
                        break;
                }
            }
            else
            {
                rtn = sampSpecifier.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            }
            return rtn;
        }

        /// <summary>
        /// True only when GROUPHEADER has a row for the id with a non-empty CREATEDBY. An empty id,
        /// or no database, is logged and returns false.
        /// </summary>
        private bool PersistedGroupExists(string persistedGroupID)
        {
            bool rtn = false;
            if (!String.IsNullOrEmpty(persistedGroupID))
            {
                Microsoft.Practices.EnterpriseLibrary.Data.Database LWDatabase;
                LWDatabase = LWPlatform.LogonInfo.CreateDatabase();
                if (LWDatabase != null)
                {
                    string query = "SELECT CREATEDBY FROM GROUPHEADER WHERE GRPID = " + LWDatabase.BuildParameterName("GRPID");
                    string createdBy;
                    using (DbCommand command = LWDatabase.GetSqlStringCommand(query))
                    {
                        LWDatabase.AddInParameter(command, "GRPID", DbType.String, persistedGroupID);
                        createdBy = (string)LWDatabase.ExecuteScalar(command);
                    }
					if (!string.IsNullOrEmpty(createdBy))
		            {
			            rtn = true;
				    }
                }
                else
                {
                    LWPlatform.LWErrorHandler.LogErrorToDB("Connection not set",
                                                                LWPlatform.Error.SECURITY_LEVEL.MEDIUM.ToString(),
                                                                LWPlatform.Error.LOG_TYPE.FILE.ToString(),
                                                                AppDomain.CurrentDomain.FriendlyName,
                                                                DDPCCommonFunctions.GetAssemblyName(Assembly.GetExecutingAssembly().ToString()),
                                                                DDPCCommonFunctions.GetAssemblyVersion(Assembly.GetExecutingAssembly().FullName),
                                                                this.ToString(),
                                                                "PersistedGroupExists");
                }
            }
            else
            {
                LWPlatform.LWErrorHandler.LogErrorToDB("No group ID was passed",
                                                            LWPlatform.Error.SECURITY_LEVEL.MEDIUM.ToString(),
                                                            LWPlatform.Error.LOG_TYPE.FILE.ToString(),
                                                            AppDomain.CurrentDomain.FriendlyName,
                                                            DDPCCommonFunctions.GetAssemblyName(Assembly.GetExecutingAssembly().ToString()),
                                                            DDPCCommonFunctions.GetAssemblyVersion(Assembly.GetExecutingAssembly().FullName),
                                                            this.ToString(),
                                                            "PersistedGroupExists");
            }
            return rtn;
        }

        /// <summary>
        /// Returns the batch's sample numbers ordered by SAMPNO, or null when the batch has no
        /// samples, the id is empty or no database is available. A null result makes Initialize
        /// report NO_SAMPS_FOUND.
        /// </summary>
        private string[] GetLogBatchSampleIDs(string logBatchID)
        {
            string[] sampNos = null;

            logBatchID = logBatchID.Trim().ToUpperInvariant();
            int sampleCount = 0;
            
            if (!String.IsNullOrEmpty(logBatchID))
            {
                Microsoft.Practices.EnterpriseLibrary.Data.Database LWDatabase;
                LWDatabase = LWPlatform.LogonInfo.CreateDatabase();
                if (LWDatabase != null)
                {
                    string query = "SELECT SAMPNO FROM SAMPLE WHERE LOGBATCH = " + LWDatabase.BuildParameterName("LOGBATCH") + " ORDER BY SAMPNO";
                    using (DbCommand command = LWDatabase.GetSqlStringCommand(query))
                    {
                        LWDatabase.AddInParameter(command, "LOGBATCH", DbType.String, logBatchID);
                        using (DataSet ds = LWDatabase.ExecuteDataSet(command))
                        {
                            if (ds != null)
                            {
                                sampleCount = ds.Tables[0].Rows.Count;
                                if (sampleCount > 0)
                                {
                                    sampNos = new string[sampleCount];
                                    using (DataTable tbl = ds.Tables[0])
                                    {
                                        for (int i = 0; i < sampleCount; i++)
                                        {
                                            sampNos[i] = tbl.Rows[i][0].ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    LWPlatform.LWErrorHandler.LogErrorToDB("Connection not set",
                                                                LWPlatform.Error.SECURITY_LEVEL.MEDIUM.ToString(),
                                                                LWPlatform.Error.LOG_TYPE.FILE.ToString(),
                                                                AppDomain.CurrentDomain.FriendlyName,
                                                                DDPCCommonFunctions.GetAssemblyName(Assembly.GetExecutingAssembly().ToString()),
                                                                DDPCCommonFunctions.GetAssemblyVersion(Assembly.GetExecutingAssembly().FullName),
                                                                this.ToString(),
                                                                "GetLogBatchSampleIDs");
                }
            }
            return sampNos;
        }

        #endregion

        #region "SIMC/DM VALUE RESOLUTION"

        /// <summary>
        /// Converts DATE and BOOL parameter values. The type match is case-sensitive, so any other
        /// type, lower-case spellings included, returns the trimmed text unchanged.
        /// </summary>
        private string GetDMGroupParamValue(string rawParamValue, string paramType)
        {
            rawParamValue = rawParamValue.Trim();
            string rtnStr = rawParamValue;
            switch (paramType)
            {
                case "TEXT":
                    // no adjustment needed!
                    break;

                case "DATE":
                    rtnStr = GetDMDateTime(rawParamValue);
                    break;

                case "BOOL":
                    rtnStr = GetDMStringForBoolValue(rawParamValue);
                    break;
            }
            return rtnStr;
        }

        /// <summary>
        /// Callers pass the type upper-cased, for example SYSTEM.DATETIME. Unmatched types return
        /// the trimmed value unchanged.
        /// </summary>
        private string GetDMUDFValue(string rawUDFValue, string udfType)
        {
            rawUDFValue = rawUDFValue.Trim();
            string rtnStr = rawUDFValue;
            switch (udfType)
            {
                case "SYSTEM.STRING":
                    // no adjustment needed!
                    break;

                case "SYSTEM.DATETIME":
                    rtnStr = GetDMDateTime(rawUDFValue);
                    break;

                case "SYSTEM.BOOLEAN":
                    rtnStr = GetDMStringForBoolValue(rawUDFValue);
                    break;
            }
            return rtnStr;
        }

        /// <summary>
        /// Only DT and DA values are converted as dates, and CT values become booleans. Every other
        /// type code, listed or not, returns the trimmed text.
        /// </summary>
        private string GetDMSIValue(string rawSIValue, string siFldType)
        {
            rawSIValue = rawSIValue.Trim();
            string rtnStr = rawSIValue;
            switch (siFldType)
            {
                case "LC":
                    // no adjustment needed!
                    break;

                case "UC":
                    // no adjustment needed!
                    break;

                case "FT":
                    // no adjustment needed!
                    break;

                case "TI":
                    // no adjustment needed!
                    break;

                case "PT":
                    // no adjustment needed!
                    break;

                case "DT":
                    rtnStr = GetDMDateTime(rawSIValue);
                    break;

                case "DA":
                    rtnStr = GetDMDateTime(rawSIValue);
                    break;

                case "CT":
                    // For CT, any value other than exactly "0" becomes "true", including an empty
                    // string.
                    if (rawSIValue == "0")
                    {
                        rtnStr = "false";
                    }
                    else
                    {
                        rtnStr = "true";
                    }

                    break;

                case "LO":
                    // no adjustment needed!
                    break;

                case "SI":
                    // no adjustment needed!
                    break;
            }
            return rtnStr;
        }

        /// <summary>
        /// Parses with the invariant culture. Text that cannot be parsed returns an empty string
        /// instead of throwing, for example "abc" gives "".
        /// </summary>
        private string GetDMDateTime(string simcDateTime)
        {
            try
            {
                DateTime simcDate = System.DateTime.Parse(simcDateTime, CultureInfo.InvariantCulture);
                return GetDMDateTime(simcDate);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The output depends on the loaded data model's DMDateFormat, so theDataModel must be set
        /// before this is called.
        /// </summary>
        private string GetDMDateTime(DateTime simcDateTime)
        {
            if (simcDateTime.Year == 1899 && simcDateTime.Month == 12 && simcDateTime.Day == 30)
            {
                return ""; /* if it is has value '12/30/1899' send empty */
            }
            else
            {
                // DMDateFormat chooses the output form. "LONG" and "SHORT" use the current
                // culture, so their text depends on the machine. "UTC" and any unrecognised value
                // both give an ISO-like UTC stamp followed by a zero offset. For
                // example, 14:00 local at +02:00 becomes "2020-01-01T12:00:00+00:00".
                switch (this.theDataModel.DMDateFormat)
                {
                    case "UTC":
                        DateTime utcDate = simcDateTime.ToUniversalTime();
                        // The time is converted to UTC, so a zero offset is appended.
                        return utcDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "+00:00";
                    case "LONG":
                        return simcDateTime.ToLongDateString() + " " + simcDateTime.ToLongTimeString();
                    case "SHORT":
                        return simcDateTime.ToShortDateString() + " " + simcDateTime.ToShortTimeString();
                }
                DateTime utcDateTime = simcDateTime.ToUniversalTime();
                return utcDateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "+00:00";
            }

        }

        /// <summary>
        /// Unlike GetDMDateTime, an unparseable non-empty string throws a FormatException here. An
        /// empty string yields SIMC.minDate. XmlConvert in Utc mode treats the parsed,
        /// unspecified-kind value as local time and writes it in UTC with a trailing Z, so 14:00
        /// local at +02:00 comes out as 12:00Z.
        /// </summary>
        private string GetDMDateTimeInXMLCompFormat(string simcDateTime)
        {
            
            if (!String.IsNullOrEmpty(simcDateTime))
            {
                DateTime parsedDate = DateTime.Parse(simcDateTime, CultureInfo.InvariantCulture);
                return XmlConvert.ToString(parsedDate, XmlDateTimeSerializationMode.Utc);
            }
            else
            {
                return XmlConvert.ToString(LWSIMCServer.SIMC.minDate, XmlDateTimeSerializationMode.Utc);
            }
        }

        /// <summary>
        /// Formats the current UTC offset as sign, hours and minutes. A +5:30 offset gives "+05:30"
        /// and -5:00 gives "-05:00". The hours part carries its own minus sign, and "+" is added
        /// only when none is present.
        /// </summary>
        private static string GetTimeZoneOffset()
        {
            TimeZone tz = TimeZone.CurrentTimeZone;
            TimeSpan baseUtcOffset = tz.GetUtcOffset(System.DateTime.Now);
            string rtnStr = baseUtcOffset.Hours.ToString("00", CultureInfo.InvariantCulture) + ":" +
                                Math.Abs(baseUtcOffset.Minutes).ToString("00", CultureInfo.InvariantCulture);
            if (!rtnStr.StartsWith("-", StringComparison.OrdinalIgnoreCase))
            {
                rtnStr = "+" + rtnStr;
            }
            return rtnStr;
        }

        /// <summary>
        /// Only the text TRUE, in any letter case, counts as true. Values such as "1" or "Y" give
        /// false.
        /// </summary>
        private static bool GetDMBoolValue(string strValue)
        {
            bool rtn = false; /* default value*/
            if (strValue.ToUpperInvariant() == "TRUE")
                rtn = true;
            return rtn;
        }

        private static string GetDMStringForBoolValue(string strValue)
        {
            if (GetDMBoolValue(strValue))
                return "true";
            else
                return "false";
        }
        #endregion

        #region "XML UTILITY HELPERS"
        /// <summary>
        /// Removes everything up to and including the first "?&gt;" when the text starts with an
        /// XML declaration. Text without a declaration is returned unchanged.
        /// </summary>
        private static string StripOffEncoding(string strXML)
        {
            string rtn = strXML;
            if (strXML.StartsWith("<?xml", StringComparison.Ordinal))
            {
                // find the end of the XML mark and strip if off because the code
                // generating the document data should embed this into the SQLServer
                // XML field and if it contains the encoding syntax it causes a runtime
                // error!
                int declEndPos = strXML.IndexOf("?>", StringComparison.Ordinal);
                if (declEndPos > 0)
                {
                    rtn = strXML.Substring(declEndPos + 2);
                }
            }
            return rtn;
        }
        #endregion

        #region "DATA FILTERING"
        private void ClearFilters()
        {
            this.sampleFilter = "";
            this.analysisFilter = "";
            this.departmentFilter = "";
        }

        /// <summary>
        /// The filter was upper-cased in GetDocumentData while the sample number is compared as
        /// stored. The ordinal comparison therefore only matches sample numbers already in upper
        /// case. The same holds for the analysis and department checks below.
        /// </summary>
        private bool SampleIsQualified(string sampID)
        {
            if (string.IsNullOrEmpty(this.sampleFilter))
            {
                return true;
            }
            else
            {
                return sampID == this.sampleFilter;
            }
        }

        private bool AnalysisIsQualified(string analysisCode)
        {
            if (string.IsNullOrEmpty(this.analysisFilter))
            {
                return true;
            }
            else
            {
                return analysisCode == this.analysisFilter;
            }
        }

        private bool DepartmentIsQualified(string departmentCode)
        {
            if (string.IsNullOrEmpty(this.departmentFilter))
            {
                return true;
            }
            else
            {
                return departmentCode == this.departmentFilter;
            }
        }
        #endregion


        /// <summary>
        /// ValidateAndGenerateSchemaDefinition()
        /// Merge SIMC and DM schema, Validate & Generate Complete schema for merged/main schema
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        private XElement GenerateSchemaDefinition(XElement ele)
        {
            // Reads LWReporting.xsd and adds the flattened user-field attributes and the
            // embedded-query elements to it. It then compiles the schema and returns a new
            // LWREPORTING element holding the schema followed by the data. If the file cannot be
            // found or copied into place, the error is logged and null is returned.
            XElement generatedSchema = null;
            #region "MERGE SIMC SCHEMA, DM SCHEMA & VALIDATE AND GENERATE SCHEMA DEFINITION"
            // http://msdn.microsoft.com/en-us/library/system.xml.schema.xmlschemaset.add(v=vs.110).aspx

            // Initialize the schema set.
            XmlSchemaSet validateAndGenerateSchemaSet = new XmlSchemaSet();

            // The handler throws, so any warning or error while reading or compiling the schema
            // ends the document build with an exception.
            validateAndGenerateSchemaSet.ValidationEventHandler += new ValidationEventHandler(this.schemaSet_ValidationEventHandler);

            #region "READ SIMC.XSD SCHEMA"
            XmlSchema inferredSchemaFromSIMC = null;

            StringBuilder schemaFilePathBuilder = new StringBuilder();
            schemaFilePathBuilder.Append(LWPlatform.LogonInfo.DataPath + @"\" );
            schemaFilePathBuilder.Append(schemaFileName);
            string schemaPath = schemaFilePathBuilder.ToString();

            // When the schema is missing from the data folder, a copy from the program folder is
            // placed there first. Later calls then find it directly.
            if (!File.Exists(schemaPath))
            {
                // If it doesn't exist, copy XSD file path from ExePath
                if (File.Exists(LWPlatform.LogonInfo.ExePath + @"\" + schemaFileName))
                {
                    File.Copy(LWPlatform.LogonInfo.ExePath + @"\" + schemaFileName, LWPlatform.LogonInfo.DataPath + @"\" + schemaFileName);
                }
            }

            // If it exists, read its contents and apply to simcSchema.
            if (File.Exists(schemaPath))
            {
                lock (syncLock)
                {
                    using (FileStream fs = new FileStream(schemaPath, FileMode.Open))
                    {
                        // The schema is read fresh on each call. Attributes and elements added
                        // below therefore never build up across calls in the schema itself.
                        inferredSchemaFromSIMC = XmlSchema.Read(XmlReader.Create(fs), new ValidationEventHandler(this.schemaSet_ValidationEventHandler));
                    }
                }
            }
            else
            {
                LWPlatform.LWErrorHandler.LogErrorToDB("Missing LWReporting.xsd file in DATA root folder!",
                                                                            LWPlatform.Error.SECURITY_LEVEL.LOW.ToString(),
                                                                            LWPlatform.Error.LOG_TYPE.FILE.ToString(),
                                                                            AppDomain.CurrentDomain.FriendlyName,
                                                                            DDPCCommonFunctions.GetAssemblyName(Assembly.GetExecutingAssembly().ToString()),
                                                                            DDPCCommonFunctions.GetAssemblyVersion(Assembly.GetExecutingAssembly().FullName),
                                                                            this.ToString(),
                                                                            "GenerateSchemaDefinition");
            }
            #endregion

            if (inferredSchemaFromSIMC != null)
            {
                #region "ADD USER DEFINED FIELDS/EMBEDDED QUERIES TO THE GENERATED LWReporting.XSD"
                // Assumes the schema's first item is the root element, with an inline complex type
                // whose particle is a sequence. A schema with another shape fails on these casts.
                XmlSchemaComplexType complexType = (XmlSchemaComplexType)((XmlSchemaElement)inferredSchemaFromSIMC.Items[0]).SchemaType;

                XmlSchemaSequence sequence = (XmlSchemaSequence)complexType.Particle;

                #region "CHECK IF USER SELECTED FLATTEN OPTION"
                if (this.theDataModel.FlattenSampUDFs && userFieldsSchemaAttributeCollection.Count() > 0)
                {
                    #region "FLATTEN BEHAVIOR - Add USER DEFINED FIELDS TO SCHEMA"
                    // Further assumes the first item of that sequence is the sample group element,
                    // whose own sequence contains an element named SAMPLE. The flattened
                    // user-field attributes are added to that element's type.
                    XmlSchemaElement sampleGroup = (XmlSchemaElement)sequence.Items[0];
                    XmlSchemaComplexType schemaComplexType = (XmlSchemaComplexType)sampleGroup.SchemaType;
                    XmlSchemaSequence schemaSequence = (XmlSchemaSequence)schemaComplexType.Particle;
                    XmlSchemaElement sampleElement = schemaSequence.Items.OfType<XmlSchemaElement>().FirstOrDefault(p => p.Name == "SAMPLE");
                    XmlSchemaComplexType sampleFields = (XmlSchemaComplexType)sampleElement.SchemaType;
                    foreach (XmlSchemaAttribute attribute in userFieldsSchemaAttributeCollection)
                    {
                        sampleFields.Attributes.Add(attribute);
                    }
                    #endregion
                }
                #endregion

                #region "ADD EMBEDDED QUERIES TO SCHEMA"
                // embeddedQueryElements is cleared at the start of each document build, so only
                // the elements collected for the current call are added.
                foreach (XmlSchemaElement element in embeddedQueryElements)
                {
                    // Query elements are appended to the root sequence, so they are declared after
                    // the existing top-level content, matching where the rows were appended in the
                    // data.
                    sequence.Items.Add(element);
                }
                #endregion
                
                #region "FINALIZE/GENERATE SCHEMA DEFINATION FOR THE REPORT DOCUMENT"
                validateAndGenerateSchemaSet.Add(inferredSchemaFromSIMC);

                // Compile the schemas.
                validateAndGenerateSchemaSet.Compile();
                
                // Get the compiled schema set.x
                XmlSchema compiledSchema = null;

                // The set holds only the one schema added above, so this loop leaves that compiled
                // schema in compiledSchema.
                foreach (XmlSchema schema in validateAndGenerateSchemaSet.Schemas())
                {
                    compiledSchema = schema; // need this to generate the schema
                }

                // Registering the xs prefix makes the written schema use "xs:" for XML Schema
                // names.
                XmlNamespaceManager ns = new XmlNamespaceManager(new NameTable());
                ns.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
                StringBuilder strWriter = new StringBuilder();
                using (StringWriter writer = new StringWriter(strWriter, CultureInfo.InvariantCulture))
                {
                    compiledSchema.Write(writer, ns);
                }

                /* Generate merged/final report data schema*/
                generatedSchema = XElement.Parse(strWriter.ToString());
                #endregion
                #endregion
            }
            #endregion
            
            // Combines schema and data under one root, with the schema first. GetDocumentData
            // stores this element's text as docDataXML.
            return generatedSchema == null
                ? null
                : new XElement("LWREPORTING",
                    generatedSchema,
                    ele
                 );
        }

        /// <summary>
        /// schemaSet_ValidationEventHandler()
        /// Handles XSD schema validation events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void schemaSet_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Rethrows the schema exception carried by the event, with no logging or recovery. The
            // failure reaches the caller of GetDocumentData.
            throw e.Exception;
        }

    }

}
