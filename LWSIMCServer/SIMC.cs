using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Priletor.Online.Common.Utils;
using Models = Priletor.Online.SIMC.Models;

namespace LWSIMCServer
{
    /// <summary>
    /// A SIMC document held by an engine: its sample group is read from the database
    /// (LoadFromDatabase, LoadGroupsInformation) or from SIMC XML text (LoadFromXML), the engine
    /// works on SampGroup, SaveChangesToDatabase writes the changed analyses and results back, and
    /// SaveAsXML writes the document as SIMC XML (the shape of Priletor.Online.SIMC.Models.SIMC).
    /// </summary>
    public class SIMC
    {
        /// <summary>
        /// The date a SIMC document holds where there is none (the date the SIMC models read for
        /// blank text); it is saved as NULL.
        /// </summary>
        public static DateTime minDate = ConfigurationConstants.LegacyDefaultDate;

        /// <summary>
        /// True on the 6.2 platform, whose result limits are the RESULTSPECS rows. The 6.0 limits
        /// (RLTSPECS) are not loaded into the document.
        /// </summary>
        public static bool use_62_platform;

        private static readonly Dictionary<string, string> analysisColumns = new Dictionary<string, string>
        {
            { "ACODE", "ANALYSISCODE" }, { "ASTATUS", "STATUS" }, { "AVALDATE", "VALDATE" }, { "AVALUSER", "VALIDATOR" }
        };
        private static readonly Dictionary<string, string> analyteColumns = new Dictionary<string, string> { { "ANLNAME", "ANALYTENAME" } };
        private static readonly Dictionary<string, string> groupColumns = new Dictionary<string, string> { { "GRPID", "GROUPID" } };

        private readonly string userName;
        private readonly string connectionString;
        private Database theDatabase;
        private Models.SIMC theDocument = new Models.SIMC();

        /// <summary>
        /// The connection string is that of the database the samples live in (OLE DB); reading and
        /// writing XML text needs no database.
        /// </summary>
        public SIMC(string userName, string databaseName, string databaseType, string connectionString)
        {
            this.userName = userName;
            this.connectionString = connectionString;
        }

        public SIMC(string userName, string databaseName, string databaseType, Database theDatabase)
        {
            this.userName = userName;
            this.theDatabase = theDatabase;
        }

        public SampleGroup SampGroup { get; set; }

        private Database TheDatabase
        {
            get
            {
                if (theDatabase == null)
                {
                    theDatabase = new GenericDatabase(connectionString, OleDbFactory.Instance);
                }
                return theDatabase;
            }
        }

        public void LoadFromXML(string xmlSIMC)
        {
            var serializer = new XmlSerializer(typeof(Models.SIMC));
            using (var reader = new StringReader(xmlSIMC))
            {
                theDocument = (Models.SIMC)serializer.Deserialize(reader);
            }
            SampGroup = new SampleGroup(theDocument.SampleGroup ?? new Models.SampleGroup());
        }

        public string SaveAsXML()
        {
            theDocument.SampleGroup = SampGroup == null ? null : SampGroup.TheSampleGroup;
            var serializer = new XmlSerializer(typeof(Models.SIMC));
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

        /// <summary>
        /// Loads the given samples, in the order given, with their analyses, component analytes,
        /// results and result limits. Sample numbers not found are left out.
        /// </summary>
        public void LoadFromDatabase(string[] sampleIDs)
        {
            List<string> ids = (sampleIDs ?? new string[0]).Where(id => !string.IsNullOrEmpty(id)).Select(id => id.Trim()).Distinct().ToList();
            DataTable samples = Select("SELECT * FROM SAMPLE WHERE SAMPNO IN ({0})", ids);
            DataTable analyses = Select("SELECT * FROM ANALYSIS WHERE SAMPNO IN ({0})", ids);
            DataTable results = Select("SELECT * FROM RESULT WHERE SAMPNO IN ({0})", ids);
            DataTable specs = use_62_platform ? Select("SELECT * FROM RESULTSPECS WHERE OBJECTTYPE = 'SAMPLE' AND OBJECTID IN ({0})", ids) : new DataTable();
            List<string> codes = analyses.Rows.Cast<DataRow>().Select(row => Text(row, "ACODE")).Distinct().ToList();
            DataTable analytes = Select("SELECT * FROM ANALYTES WHERE ACODE IN ({0})", codes);
            DataTable calcDefs = Select("SELECT ACODE, CFUNCT FROM CALCDEFS WHERE ACODE IN ({0})", codes);
            DataTable calcParams = Select("SELECT ACODE, INVAR FROM CALCPARAMS WHERE ACODE IN ({0}) OR INVAR IN ({0})", codes);
            DataTable xlParams = Select("SELECT XLCALCCODE, ACODE, PARAMTYPE FROM XLPARAMS WHERE XLCALCCODE IN (SELECT XLCALCCODE FROM XLPARAMS WHERE ACODE IN ({0}))", codes);

            var theSamples = new List<Models.Sample>();
            foreach (string id in ids)
            {
                DataRow sampleRow = Rows(samples, "SAMPNO", id).FirstOrDefault();
                if (sampleRow == null)
                {
                    continue;
                }
                Models.Sample theSample = SIMCRowReader.Read<Models.Sample>(sampleRow, null);
                var theAnalyses = new List<object>();
                foreach (DataRow analysisRow in Rows(analyses, "SAMPNO", id))
                {
                    Models.AssignedAnalysis theAnalysis = SIMCRowReader.Read<Models.AssignedAnalysis>(analysisRow, analysisColumns);
                    string code = theAnalysis.AnalysisCode;
                    DataRow calcDef = Rows(calcDefs, "ACODE", code).FirstOrDefault();
                    theAnalysis.IsCalcTarget = calcDef != null;
                    theAnalysis.CalculationFunction = calcDef == null ? null : Text(calcDef, "CFUNCT");
                    theAnalysis.IsCalcTrigger = Rows(calcParams, "INVAR", code).Any();
                    DataRow xlTarget = Rows(xlParams, "ACODE", code).FirstOrDefault(row => Number(row, "PARAMTYPE") == 1);
                    theAnalysis.IsXLCalcTarget = xlTarget != null;
                    theAnalysis.XLCalculationCode = xlTarget == null ? null : Text(xlTarget, "XLCALCCODE");
                    theAnalysis.IsXLCalcTrigger = Rows(xlParams, "ACODE", code).Any(row => Number(row, "PARAMTYPE") == 0);
                    theAnalysis.Analytes = ReadAnalytes(id, code, analytes, results, specs);
                    theAnalyses.Add(theAnalysis);
                }
                theSample.Analyses = theAnalyses.ToArray();
                theSamples.Add(theSample);
            }

            // A GROUPS element with no GROUP marks the samples as an ad hoc set.
            theDocument = new Models.SIMC { CurrentUser = userName, SampleGroup = new Models.SampleGroup { Groups = new Models.Group[0], Samples = theSamples.ToArray() } };
            SampGroup = new SampleGroup(theDocument.SampleGroup);

            // The analyses whose results a calculation reads: the input variables of its formula,
            // and the input analyses of the workbook that computes it.
            foreach (AssignedAnalysis analysis in SampGroup.Samps.SelectMany(sample => sample.Analyses))
            {
                analysis.AnalysisTriggerList.AddRange(Rows(calcParams, "ACODE", analysis.AnalysisCode).Select(row => Text(row, "INVAR")));
                if (analysis.IsXLCalcTarget)
                {
                    analysis.AnalysisTriggerList.AddRange(Rows(xlParams, "XLCALCCODE", analysis.TheAnalysis.XLCalculationCode).Where(row => Number(row, "PARAMTYPE") == 0).Select(row => Text(row, "ACODE")));
                }
            }
        }

        /// <summary>
        /// Loads a persisted sample group (GROUPHEADER with its GROUPPARAMS and GROUPMEMBERS): its
        /// members are loaded as the document's samples and the group heads the sample group.
        /// </summary>
        public void LoadGroupsInformation(string groupID)
        {
            List<string> id = new List<string> { groupID };
            DataRow header = Select("SELECT * FROM GROUPHEADER WHERE GRPID = {0}", id).Rows.Cast<DataRow>().FirstOrDefault();
            DataTable parameters = Select("SELECT * FROM GROUPPARAMS WHERE GRPID = {0} ORDER BY PARAMNUMB", id);
            DataTable members = Select("SELECT * FROM GROUPMEMBERS WHERE GRPID = {0}", id);

            Models.GroupMember[] theMembers = members.Rows.Cast<DataRow>().Select(row => SIMCRowReader.Read<Models.GroupMember>(row, null)).ToArray();
            LoadFromDatabase(theMembers.Select(member => member.MemberID).ToArray());
            if (header != null)
            {
                Models.Group theGroup = SIMCRowReader.Read<Models.Group>(header, groupColumns);
                theGroup.TheGroupParams = parameters.Rows.Cast<DataRow>().Select(row => SIMCRowReader.Read<Models.GroupParam>(row, null)).ToArray();
                theGroup.TheGroupMembers = theMembers;
                theDocument.SampleGroup.Groups = new[] { theGroup };
            }
        }

        /// <summary>
        /// Writes back, in one transaction, each analysis whose status or validation changed and
        /// each result that is dirty or whose value, MDL or violation changed. A dirty result is
        /// stamped with the time and the user.
        /// </summary>
        public void SaveChangesToDatabase()
        {
            if (SampGroup == null)
            {
                return;
            }
            var commands = new List<DbCommand>();
            var analyses = new List<AssignedAnalysis>();
            var results = new List<ComponentResult>();
            foreach (Sample sample in SampGroup.Samps)
            {
                foreach (AssignedAnalysis analysis in sample.Analyses)
                {
                    if (analysis.IsChanged)
                    {
                        commands.Add(Command("UPDATE ANALYSIS SET ASTATUS = {0}, AVALDATE = {1}, AVALUSER = {2} WHERE SAMPNO = {3} AND ACODE = {4}",
                            analysis.Status, DateValue(analysis.ValDate), analysis.Validator, sample.SampNo, analysis.AnalysisCode));
                        analyses.Add(analysis);
                    }
                    foreach (ComponentResult result in analysis.Analytes.SelectMany(analyte => analyte.Results).Where(result => result.IsChanged))
                    {
                        if (result.IsDirty)
                        {
                            result.RModDate = DateTime.Now;
                            result.RModUser = userName;
                        }
                        commands.Add(Command("UPDATE RESULT SET RESULT = {0}, MDL = {1}, VIOLTYPE = {2}, VIOLVALUE = {3}, VIOLDATE = {4}, VIOLUSER = {5}, RMODDATE = {6}, RMODUSER = {7} "
                            + "WHERE SAMPNO = {8} AND ACODE = {9} AND ANALYTE = {10} AND REPLNUM = {11} AND RESULTPART = {12}",
                            result.Result, result.MDL, result.VIOLType, result.VIOLValue, DateValue(result.VIOLDate), result.VIOLUser, DateValue(result.RModDate), result.RModUser,
                            sample.SampNo, result.ACode, result.AnlName, result.ReplNum, result.ResultPart));
                        results.Add(result);
                    }
                }
            }
            if (commands.Count == 0)
            {
                return;
            }

            using (DbConnection connection = TheDatabase.CreateConnection())
            {
                connection.Open();
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    foreach (DbCommand command in commands)
                    {
                        try
                        {
                            TheDatabase.ExecuteNonQuery(command, transaction);
                        }
                        catch (Exception ex)
                        {
                            CommonSIMCFunctions.SetLastSQLCauseException(ref ex, command.CommandText);
                            throw;
                        }
                    }
                    transaction.Commit();
                }
            }
            analyses.ForEach(analysis => analysis.AcceptChanges());
            results.ForEach(result => result.AcceptChanges());
        }

        /// <summary>
        /// The collection group with this id, or null.
        /// </summary>
        public CollectionGroup GetCollectionGroupById(long collectionGroupID)
        {
            DataRow row = Select("SELECT cg.Name, cg.Description, cg.OwnerId, u.FIRSTNAME, u.LASTNAME FROM CIM_CollectionGroups cg LEFT JOIN USERHEAD u ON u.UNUMBER = cg.OwnerId WHERE cg.Id = {0}",
                new List<object> { collectionGroupID }).Rows.Cast<DataRow>().FirstOrDefault();
            if (row == null)
            {
                return null;
            }
            return new CollectionGroup
            {
                Name = Text(row, "Name"),
                Description = Text(row, "Description"),
                Owner = row["OwnerId"] == DBNull.Value ? null : new CollectionGroupOwner { FullName = (Text(row, "FIRSTNAME") + " " + Text(row, "LASTNAME")).Trim() }
            };
        }

        /// <summary>
        /// Loads the samples of the named collection group, in their order in the group, and
        /// returns the document as SIMC XML. The only caller asks for the full samples (true).
        /// </summary>
        public string GetCollectionGroupXml(string collectionGroupName, bool fullSamples)
        {
            DataTable members = Select("SELECT cgs.SampNo FROM CIM_CollectionGroupSamples cgs INNER JOIN CIM_CollectionGroups cg ON cg.Id = cgs.CollectionGroupId WHERE cg.Name = {0} ORDER BY cgs.SampOrder",
                new List<string> { collectionGroupName });
            return GetSamplesXml(members.Rows.Cast<DataRow>().Select(row => Text(row, "SampNo")).ToArray());
        }

        /// <summary>
        /// Loads the given samples and returns the document as SIMC XML.
        /// </summary>
        public string GetSamplesXml(string[] sampleIDs)
        {
            LoadFromDatabase(sampleIDs);
            return SaveAsXML();
        }

        private Models.ComponentAnalyte[] ReadAnalytes(string sampleID, string code, DataTable analytes, DataTable results, DataTable specs)
        {
            var theAnalytes = new List<Models.ComponentAnalyte>();
            // An analyte is one of the analysis' results; the analyte list (ANALYTES) gives its
            // other details. Its results are ordered by replicate number, so that the main result
            // (replicate 0, part MEAN_AVG) comes first.
            foreach (var analyteResults in Rows(results, "SAMPNO", sampleID).Where(row => Text(row, "ACODE") == code).GroupBy(row => Text(row, "ANALYTE")))
            {
                DataRow analyteRow = Rows(analytes, "ACODE", code).FirstOrDefault(row => Text(row, "ANLNAME") == analyteResults.Key);
                Models.ComponentAnalyte theAnalyte = analyteRow == null ? new Models.ComponentAnalyte() : SIMCRowReader.Read<Models.ComponentAnalyte>(analyteRow, analyteColumns);
                theAnalyte.AnalyteName = analyteResults.Key;
                theAnalytes.Add(theAnalyte);
                theAnalyte.Results = analyteResults.OrderBy(row => Number(row, "REPLNUM")).ThenBy(row => Text(row, "RESULTPART") == "MEAN_AVG" ? 0 : 1).Select(row =>
                {
                    Models.ComponentResult theResult = SIMCRowReader.Read<Models.ComponentResult>(row, null);
                    theResult.ResultSpecs = Rows(specs, "OBJECTID", sampleID)
                        .Where(spec => Text(spec, "ANALYSISCODE") == code && Text(spec, "ANALYTENAME") == analyteResults.Key)
                        .Where(spec => string.IsNullOrEmpty(Text(spec, "RESULTPART")) || Text(spec, "RESULTPART") == theResult.ResultPart)
                        .Select(spec => SIMCRowReader.Read<Models.ResultSpec>(spec, null)).ToArray();
                    return theResult;
                }).ToArray();
            }
            return theAnalytes.ToArray();
        }

        /// <summary>
        /// Runs a query whose {0} stands for the list of values (each place gets its own
        /// parameters). An empty list matches nothing and runs no query.
        /// </summary>
        private DataTable Select<T>(string sql, IList<T> values)
        {
            if (values.Count == 0 || values.All(value => value == null))
            {
                return new DataTable();
            }
            string[] parts = sql.Split(new[] { "{0}" }, StringSplitOptions.None);
            var text = new StringBuilder(parts[0]);
            var names = new List<string>();
            for (int i = 1; i < parts.Length; i++)
            {
                var placeholders = new List<string>();
                foreach (T value in values)
                {
                    names.Add("P" + names.Count.ToString(CultureInfo.InvariantCulture));
                    placeholders.Add(TheDatabase.BuildParameterName(names[names.Count - 1]));
                }
                text.Append(string.Join(", ", placeholders)).Append(parts[i]);
            }
            try
            {
                using (DbCommand command = TheDatabase.GetSqlStringCommand(text.ToString()))
                {
                    for (int i = 0; i < names.Count; i++)
                    {
                        object value = values[i % values.Count];
                        TheDatabase.AddInParameter(command, names[i], value is long ? DbType.Int64 : DbType.String, value);
                    }
                    return TheDatabase.ExecuteDataSet(command).Tables[0];
                }
            }
            catch (Exception ex)
            {
                CommonSIMCFunctions.SetLastSQLCauseException(ref ex, text.ToString());
                throw;
            }
        }

        /// <summary>
        /// A command whose {n} stand for the values, in order.
        /// </summary>
        private DbCommand Command(string sql, params object[] values)
        {
            string[] placeholders = values.Select((value, i) => TheDatabase.BuildParameterName("P" + i.ToString(CultureInfo.InvariantCulture))).ToArray();
            DbCommand command = TheDatabase.GetSqlStringCommand(string.Format(CultureInfo.InvariantCulture, sql, placeholders));
            for (int i = 0; i < values.Length; i++)
            {
                DbType type = values[i] is int ? DbType.Int32 : values[i] is DateTime ? DbType.DateTime : DbType.String;
                TheDatabase.AddInParameter(command, "P" + i.ToString(CultureInfo.InvariantCulture), type, values[i]);
            }
            return command;
        }

        private static object DateValue(DateTime date)
        {
            return date <= minDate ? null : (object)date;
        }

        private static IEnumerable<DataRow> Rows(DataTable table, string column, string value)
        {
            return table.Rows.Cast<DataRow>().Where(row => string.Equals(Text(row, column), value, StringComparison.OrdinalIgnoreCase));
        }

        private static string Text(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? Convert.ToString(row[column], CultureInfo.InvariantCulture).Trim() : null;
        }

        private static int Number(DataRow row, string column)
        {
            return row[column] == DBNull.Value ? -1 : Convert.ToInt32(row[column], CultureInfo.InvariantCulture);
        }
    }
}
