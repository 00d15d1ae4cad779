/*
 * Reads and writes rows of the RESULT table, keyed by sample, analysis code, analyte, replicate
 * number and result part, along with narrative rows in NTRLTS, narrative text in NTTEXT and
 * REPLICATEGRAPHCONFIG rows. Each SQL string is chosen or adjusted for Oracle or the other
 * provider, according to the provider in the injected context's connection info. The
 * Generate...Script methods only build SQL text and add values to a DynamicParameters bag the
 * caller passes in, so that same bag must be sent with the returned text. The matching ...Async
 * methods create the bag, generate the text and execute it in one step. Each public database
 * method gets its own connection from the factory and disposes it before returning, so no
 * connection or transaction spans two calls.
 */
using Dapper;
using Priletor.Online.Common;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class ResultQueries : IResultQueries
    {
        /// <summary>
        /// Read on every call for the provider, time zone offset, checksum version, current user
        /// name and HSEC value that go into the SQL.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        /// <summary>
        /// Supplies a fresh connection to each database method, and a using block in that same
        /// method disposes it.
        /// </summary>
        private readonly IConnectionFactory _connectionFactory;

        private bool IsOracle => _applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

        /// <summary>
        /// Deletes the RESULT rows for one sample, analysis code, analyte and replicate number.
        /// RESULTPART is not in the filter, so every result part of that replicate is removed.
        /// </summary>
        private string sqlRemoveResult => IsOracle ?
            @"DELETE FROM RESULT
WHERE
SAMPNO = :sampNo AND
ACODE = :aCode AND
ANALYTE = :analyte AND
REPLNUM = :replNum" :
            @"DELETE FROM RESULT
WHERE
SAMPNO = @sampNo AND
ACODE = @aCode AND
ANALYTE = @analyte AND
REPLNUM = @replNum";

        /// <summary>
        /// Reads the checksum-related columns of one result row, aliased to the property names
        /// Dapper fills on ResultChecksumModel. All five key columns, RESULTPART included, are
        /// bound as parameters.
        /// </summary>
        private string sqlSelectResultChecksumData => @"SELECT
SAMPNO AS SampleId,
ACODE AS AnalysisCode,
ANALYTE AS Analyte,
RESULT AS Result,
RESULT2 AS SecondaryResult,
QUALIFY AS Qualify,
MDL,
VIOLTYPE AS ViolationType,
VIOLVALUE AS ViolationValue,
RMODDATE AS ResultModifiedDate,
RMODUSER AS ResultModifiedUser,
PQL
FROM RESULT
WHERE " + (IsOracle ? "SAMPNO = :sampNo AND ACODE = :analysisCode AND ANALYTE = :analyte AND REPLNUM = :replNum AND RESULTPART = :resultPart" : "SAMPNO = @sampNo AND ACODE = @analysisCode AND ANALYTE = @analyte AND REPLNUM = @replNum AND RESULTPART = @resultPart");

        /// <summary>
        /// Composite-format template: {0} is the comma-joined SET list and {1} to {4} are key
        /// values placed between quotes in the text, not bound parameters. The trailing semicolon
        /// separates statements appended into one batch. It is cut off before each statement runs
        /// on Oracle, and before the batch's last statement otherwise.
        /// </summary>
        private string sqlUpdateResult = @"UPDATE RESULT
SET {0}
WHERE SAMPNO = '{1}' 
  AND ACODE = '{2}' 
  AND ANALYTE = '{3}'
  AND REPLNUM = '{4}';";
        /// <summary>
        /// Template for one INSERT: {0} is the column list and {1} the literal value list in the
        /// same order. The trailing semicolon is handled as in the update template.
        /// </summary>
        private string sqlInsertResult = @"INSERT INTO RESULT
({0})
VALUES ({1});";


        public ResultQueries(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory
        )
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }


        /// <summary>
        /// Runs one parameterised DELETE per model, one after another on a single connection and
        /// outside any transaction, so a failure partway leaves the earlier deletions in place. An
        /// empty sequence sends nothing. The connection is not opened here; Dapper opens a closed
        /// connection for each command and closes it again.
        /// </summary>
        public async Task RemoveResults(IEnumerable<ResultRemoveModel> models)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                foreach (var model in models)
                {
                    // The names carry no prefix, so the same bag fits both the :name and @name
                    // forms of sqlRemoveResult.
                    var parameters = new DynamicParameters();
                    parameters.Add("sampNo", model.SampleId);
                    parameters.Add("aCode", model.AnalysisCode);
                    parameters.Add("analyte", model.Analyte);
                    parameters.Add("replNum", model.ReplicateNumber);
                    await connection.ExecuteAsync(sqlRemoveResult, parameters);
                }
            }
        }


        /// <summary>
        /// Builds one UPDATE per model from sqlUpdateResult, with the values written into the SQL
        /// text, and only then requests a connection. On Oracle each statement runs separately;
        /// otherwise they all run as one batch. Rows are matched on sample, analysis code, analyte
        /// and replicate number, and a key with no row changes nothing, since this method never
        /// inserts.
        /// </summary>
        public async Task UpdateResults(IEnumerable<ResultUpdateOrInsertModel> models)
        {
            // Oracle statements are collected in a list so they can run one by one; for the other
            // provider they are concatenated into one batch string.
            StringBuilder queries = new StringBuilder();
            List<string> oracleQuery = new List<string>();
            models.ToList().ForEach(model =>
            {
                // These three assignments are always present, so the SET list is never empty and
                // Aggregate below never runs on an empty list. RMODDATE takes what
                // GetCurrentDateInTimezone returns for the connection's offset and provider, not a
                // model value, and RMODUSER is the context's user, not one from the model.
                var fields = new List<string>()
                {
                    $"HSEC = {model.Hsec}",
                    "RMODDATE = " + QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle),
                    "RMODUSER = '" + QueryUtils.EscapeSymbolsForVarchar(_applicationContext.UserName) + "'"
                };
                // Each optional column is set only when its wrapper on the model is non-null; a
                // null wrapper leaves the stored value as it is.
                if (model.Result != null) { fields.Add("RESULT = '" + QueryUtils.EscapeSymbolsForVarchar(model.Result.Value) + "'"); }
                // The four violation columns are written together or not at all, and all four
                // model fields must be set. VIOLDATE comes from GetCurrentDateInTimezone, so
                // model.ViolationDate only acts as a condition and its value is not used.
                if (model.ViolationDate != null && model.ViolationType != null && model.ViolationUser != null && model.ViolationValue != null)
                {
                    fields.Add("VIOLDATE = " + QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                    // The enum is written unquoted as its integer value; a member whose value is 2
                    // becomes VIOLTYPE = 2.
                    fields.Add($"VIOLTYPE = {(int)model.ViolationType.Value}");
                    fields.Add("VIOLUSER = '" + QueryUtils.EscapeSymbolsForVarchar(model.ViolationUser.Value) + "'");
                    fields.Add("VIOLVALUE = '" + QueryUtils.EscapeSymbolsForVarchar(Convert.ToString(model.ViolationValue.Value)) + "'");
                }
                if (model.MDL != null) { fields.Add("MDL = '" + QueryUtils.EscapeSymbolsForVarchar(model.MDL.Value) + "'"); }
                if (model.DilutionFactor != null) { fields.Add($"DILFACTOR = {model.DilutionFactor.Value}"); }
                // StartDate is turned into a provider-specific literal by StringFromDate, using
                // the connection's time zone offset.
                if (model.StartDate != null) { fields.Add("STARTDATE = " + QueryUtils.StringFromDate(model.StartDate.Value, IsOracle, _applicationContext.ConnectionInfo.TimeZoneInMinutes)); }
                if (IsOracle)
                {
                    // Aggregate joins the SET items with ", ", so ["HSEC = 3", "RMODDATE = x",
                    // "RMODUSER = 'u'"] becomes "HSEC = 3, RMODDATE = x, RMODUSER = 'u'". Key
                    // values are escaped and then placed between the template's quotes.
                    var script = string.Format
                    (
                        sqlUpdateResult,
                        fields.Aggregate((x, y) => x + ", " + y),
                        QueryUtils.EscapeSymbolsForVarchar(model.SampleId),
                        QueryUtils.EscapeSymbolsForVarchar(model.AnalysisCode),
                        QueryUtils.EscapeSymbolsForVarchar(model.Analyte),
                        QueryUtils.EscapeSymbolsForVarchar(model.ReplicateNumber)
                    );
                    // Drops the template's final semicolon, because each Oracle statement is
                    // executed on its own.
                    oracleQuery.Add(script.Remove(script.Length - 1));
                }
                else
                {
                    // Statements pile up in one string, each ending in its semicolon; only the
                    // last one is trimmed before execution.
                    queries.AppendFormat
                    (
                        sqlUpdateResult,
                        fields.Aggregate((x, y) => x + ", " + y),
                        QueryUtils.EscapeSymbolsForVarchar(model.SampleId),
                        QueryUtils.EscapeSymbolsForVarchar(model.AnalysisCode),
                        QueryUtils.EscapeSymbolsForVarchar(model.Analyte),
                        QueryUtils.EscapeSymbolsForVarchar(model.ReplicateNumber)
                    );
                }
            });


            // With no models, both the Oracle list and the batch text are empty, so nothing is
            // sent. Oracle statements run in model order, and a failure partway keeps the updates
            // already made.
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                if (IsOracle)
                {
                    foreach (var query in oracleQuery)
                    {
                        await connection.ExecuteAsync(query);
                    }
                }
                else
                {
                    string script = queries.ToString();
                    if (!string.IsNullOrEmpty(script))
                    {
                        // Removes only the last statement's semicolon; the inner ones stay as
                        // separators within the single batch.
                        await connection.ExecuteAsync(script.Remove(script.Length - 1));
                    }
                }
            }
        }


        /// <summary>
        /// Builds one INSERT per model from sqlInsertResult with literal values and runs them as
        /// UpdateResults does: statement by statement on Oracle, one batch otherwise. No existence
        /// check is made before inserting.
        /// </summary>
        public async Task InsertResults(IEnumerable<ResultUpdateOrInsertModel> models)
        {
            StringBuilder queries = new StringBuilder();
            List<string> oracleQuery = new List<string>();
            models.ToList().ForEach(model =>
            {
                var fields = new List<string>();
                var values = new List<string>();
                // Adding through this lambda keeps the column list and the value list in step,
                // which the INSERT depends on: the nth column receives the nth value.
                Action<string, string> addFieldWithValue = (x, y) =>
                {
                    fields.Add(x);
                    values.Add(y);
                };
                // Seven columns are always added, so neither list is empty when Aggregate joins
                // them.
                addFieldWithValue("SAMPNO", "'" + QueryUtils.EscapeSymbolsForVarchar(model.SampleId) + "'");
                addFieldWithValue("ACODE", "'" + QueryUtils.EscapeSymbolsForVarchar(model.AnalysisCode) + "'");
                addFieldWithValue("ANALYTE", "'" + QueryUtils.EscapeSymbolsForVarchar(model.Analyte) + "'");
                addFieldWithValue("REPLNUM", "'" + QueryUtils.EscapeSymbolsForVarchar(model.ReplicateNumber) + "'");
                // RESULTPART is derived from the replicate number text. "0" gives 'MEAN_AVG' and
                // anything else, such as "2", gives 'REPL'. The comparison is exact, so "00" also
                // gives 'REPL'.
                addFieldWithValue("RESULTPART", model.ReplicateNumber != "0" ? "'REPL'" : "'MEAN_AVG'");
                // CHECKSUMVERSION comes from the connection info and HSEC from the model, and both
                // are written unquoted.
                addFieldWithValue("CHECKSUMVERSION", _applicationContext.ConnectionInfo.ChecksumVersion.ToString());
                addFieldWithValue("HSEC", model.Hsec.ToString());
                if (model.Result != null) { addFieldWithValue("RESULT", "'" + QueryUtils.EscapeSymbolsForVarchar(model.Result.Value) + "'"); }
                if (model.Analyst != null) { addFieldWithValue("ANALYST", "'" + QueryUtils.EscapeSymbolsForVarchar(model.Analyst.Value) + "'"); }
                // As in UpdateResults, all four violation fields must be set, and VIOLDATE comes
                // from GetCurrentDateInTimezone rather than from the model's date.
                if (model.ViolationDate != null && model.ViolationType != null && model.ViolationUser != null && model.ViolationValue != null)
                {
                    addFieldWithValue("VIOLDATE", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                    addFieldWithValue("VIOLTYPE", ((int)model.ViolationType.Value).ToString());
                    addFieldWithValue("VIOLUSER", "'" + QueryUtils.EscapeSymbolsForVarchar(model.ViolationUser.Value) + "'");
                    addFieldWithValue("VIOLVALUE", "'" + QueryUtils.EscapeSymbolsForVarchar(Convert.ToString(model.ViolationValue.Value)) + "'");
                }
                if (model.MDL != null) { addFieldWithValue("MDL", "'" + QueryUtils.EscapeSymbolsForVarchar(model.MDL.Value) + "'"); }
                if (model.DilutionFactor != null) { addFieldWithValue("DILFACTOR", model.DilutionFactor.Value.ToString()); }
                // Both fields must be set. RMODDATE then comes from GetCurrentDateInTimezone, and
                // only the user name is taken from the model. If either field is missing, neither
                // column is written.
                if (model.ResultModifiedDate != null && model.ResultModifiedUser != null)
                {
                    addFieldWithValue("RMODDATE", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                    addFieldWithValue("RMODUSER", "'" + QueryUtils.EscapeSymbolsForVarchar(model.ResultModifiedUser.Value) + "'");
                }
                if (model.StartDate != null) { addFieldWithValue("STARTDATE", QueryUtils.StringFromDate(model.StartDate.Value, IsOracle, _applicationContext.ConnectionInfo.TimeZoneInMinutes)); }

                if (IsOracle)
                {
                    // The first Aggregate yields the column list and the second the value list,
                    // for example "SAMPNO, ACODE, ..." and "'S1', 'A1', ...".
                    var script = string.Format(sqlInsertResult, fields.Aggregate((x, y) => x + ", " + y), values.Aggregate((x, y) => x + ", " + y));
                    oracleQuery.Add(script.Remove(script.Length - 1));
                }
                else
                {
                    queries.AppendFormat(sqlInsertResult, fields.Aggregate((x, y) => x + ", " + y), values.Aggregate((x, y) => x + ", " + y));
                }
            });
            // As in UpdateResults, an empty input sends no SQL, and an Oracle failure partway
            // leaves the earlier inserts in place.
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                if (IsOracle)
                {
                    foreach (var query in oracleQuery)
                    {
                        await connection.ExecuteAsync(query);
                    }
                }
                else
                {
                    string query = queries.ToString();
                    if (!string.IsNullOrEmpty(query))
                    {
                        await connection.ExecuteAsync(query.Remove(query.Length - 1));
                    }
                }
            }
        }


        /// <summary>
        /// Returns every RESULT row of one sample, across all analyses, analytes, replicates and
        /// result parts, with columns aliased to ResultChecksumModel properties. The builder is
        /// given the same bag that is passed to QueryAsync, so whatever it adds for the sample
        /// filter travels with the SQL.
        /// </summary>
        public async Task<IEnumerable<ResultChecksumModel>> GetBySampleIdAsync(string sampleId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();

                var builder = new QBuilder(parameters, IsOracle);
                var source = builder.AddSource("RESULT", "r");

                // Only the SAMPNO field reference is kept, because the filter below needs it; the
                // other calls only add selected columns.
                var FIELD_SampleId                  = source.GetField("SAMPNO"             , "SampleId").Select();
                /**/                                  source.GetField("ACODE"              , "AnalysisCode").Select();
                /**/                                  source.GetField("ANALYTE"            , "Analyte").Select();
                /**/                                  source.GetField("RESULT"             , "Result").Select();
                /**/                                  source.GetField("RESULT2"            , "SecondaryResult").Select();
                /**/                                  source.GetField("QUALIFY"            , "Qualify").Select();
                /**/                                  source.GetField("MDL").Select();
                /**/                                  source.GetField("VIOLTYPE"           , "ViolationType").Select();
                /**/                                  source.GetField("VIOLVALUE"          , "ViolationValue").Select();
                /**/                                  source.GetField("RMODDATE"           , "ResultModifiedDate").Select();
                /**/                                  source.GetField("RMODUSER"           , "ResultModifiedUser").Select();
                /**/                                  source.GetField("PQL").Select();

                builder
                 .GetFilter()
                  .AddEqual(FIELD_SampleId, sampleId);

                return await connection.QueryAsync<ResultChecksumModel>(builder.ToString(), parameters);
            }
        }
   

        /// <summary>
        /// Reads NTRLTS rows for one sample. A null or empty analysisId returns every analysis of
        /// the sample; otherwise a condition on that analysis code is added.
        /// </summary>
        public async Task<IEnumerable<NarrativeResultModel>> GetNarrativeAsync(string sampleId, string analysisId = null)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();

                var builder = new QBuilder(parameters, IsOracle);
                var source = builder.AddSource("NTRLTS", "r");

                var FIELD_SampleId      = source.GetField("SAMPNO"       , "SampleId").Select();
                var FIELD_AnalysisCode  = source.GetField("ACODE"        , "AnalysisCode").Select();
                /**/                      source.GetField("NTRESULT"     , "NarativeResult").Select();
                /**/                      source.GetField("RMODDATE"     , "Modified").Select();

                builder
                  .GetFilter()
                    .AddEqual(FIELD_SampleId, sampleId);

                if (!string.IsNullOrEmpty(analysisId))
                {
                    // Adds the analysis condition to the same filter object that already holds the
                    // sample condition.
                    builder.GetFilter().AddEqual(FIELD_AnalysisCode, analysisId);
                }

                return await connection.QueryAsync<NarrativeResultModel>(builder.ToString(), parameters);
            }
        }


        /// <summary>
        /// The defaults select the mean row: REPLNUM "0" with RESULTPART "MEAN_AVG". The method
        /// returns null when no row matches and the first row when several do.
        /// </summary>
        public async Task<ResultChecksumModel> GetResultChecksumData(string sampleId, string analysisCode, string analyte, string replNum = "0", string resultPart = "MEAN_AVG")
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();
                parameters.Add("sampNo", sampleId);
                parameters.Add("analysisCode", analysisCode);
                parameters.Add("analyte", analyte);
                parameters.Add("replNum", replNum);
                parameters.Add("resultPart", resultPart);
                return (await connection.QueryAsync<ResultChecksumModel>(sqlSelectResultChecksumData, parameters)).FirstOrDefault();
            }
        }


        /// <summary>
        /// Returns SQL that inserts (isNew) or updates one RESULT row from a column-to-value
        /// dictionary, adding its values to dynamicParameters. An empty string comes back, with the
        /// bag untouched, when there is nothing to set. useMapping decides how dictionary keys are
        /// read: as query aliases through ResultMapping, or as ResultEditableField titles. Missing
        /// key columns default to REPLNUM 0 and RESULTPART "MEAN_AVG", so a call that names neither
        /// targets the mean row.
        /// </summary>
        public string GenerateUpdateScript(
            DynamicParameters dynamicParameters,
            string sampleId,
            string analysisId,
            string analyte,
            IDictionary<string, object> fieldValues,
            bool isNew,
            bool useMapping)
        {
            if (fieldValues == null || fieldValues.Count == 0)
            {
                return string.Empty;
            }
            var updater = new QUpdater(
                dynamicParameters,
                IsOracle,
                ExplorerTable.Result.GetTitle(),
                isNew ? MergeType.Insert : MergeType.Update);


            // SAMPNO and ACODE are added both as values to write, which an insert needs, and as
            // keys that select the row.
            updater.AddChange("SAMPNO", sampleId);
            updater.AddChange("ACODE", analysisId);

            updater.AddKey("SAMPNO", sampleId);
            // The text AddKey returns for ACODE is spliced into the analyte subquery below, so the
            // lookup uses the same analysis code as the row key.
            var acodeParameter = updater.AddKey("ACODE", analysisId);

            if (string.IsNullOrEmpty(analyte))
            {
                // Without an analyte, ANALYTE is set to the ANL_LIST name for the analysis code.
                // It falls back to the code itself when that name is empty or no ANL_LIST row
                // exists, because the subquery then yields NULL. No ANALYTE key is added in this
                // branch.
                updater.AddExpression("ANALYTE",
                    $"COALESCE(NULLIF((SELECT ANAME FROM ANL_LIST WHERE ACODE = {acodeParameter}),''),{acodeParameter})");
            }
            else
            {
                // Single quotes are doubled before the name goes into a literal, so a'b becomes
                // 'a''b'. The same literal serves as the written value and as the key.
                updater.AddExpression("ANALYTE", $"'{analyte.Replace("'", "''")}'");
                updater.AddKeyExpression("ANALYTE", $"'{analyte.Replace("'", "''")}'");
            }

            // HSEC comes from the application context here, unlike InsertResults, which takes it
            // from the model, and it is written unquoted.
            updater.AddExpression("HSEC", $"{_applicationContext.Hsec}");
            updater.AddExpression("RMODDATE", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
            // RMODUSER is passed to AddChange as a value, while RMODDATE above is a SQL
            // expression.
            updater.AddChange("RMODUSER", _applicationContext.UserName);
            

            if (useMapping)
            {
                // The mapping looks each dictionary key up as a query alias and yields a
                // ResultField, or no value for an unknown key. Unknown keys are skipped, and so is
                // Sampno, because SAMPNO was already set from sampleId.
                FieldMapping<ResultField> mapping = new FieldMapping<ResultField>(FieldMapType.QueryAlias, FieldMapType.ColumnName, ResultMapping.Map);
                foreach (var fieldValue in fieldValues)
                {
                    var dataValue = mapping[fieldValue.Key];
                    if (dataValue.HasValue && dataValue.Value != ResultField.Sampno)
                    {
                        updater.AddChange(ResultMapping.Map[dataValue.Value].ColumnName, fieldValue.Value);
                    }
                }
                // The replicate and result part keys come from the dictionary when present;
                // otherwise they are 0 and "MEAN_AVG".
                updater.AddKey(ResultMapping.Map[ResultField.ReplNum].ColumnName,     fieldValues.Keys.Contains(ResultMapping.Map[ResultField.ReplNum].QueryAlias)     ? fieldValues[ResultMapping.Map[ResultField.ReplNum].QueryAlias]     : 0);
                updater.AddKey(ResultMapping.Map[ResultField.ResultPart].ColumnName,  fieldValues.Keys.Contains(ResultMapping.Map[ResultField.ResultPart].QueryAlias)  ? fieldValues[ResultMapping.Map[ResultField.ResultPart].QueryAlias]  : "MEAN_AVG");

                // New rows get defaults for columns the dictionary leaves out: DILFACTOR 1,
                // CHECKSUMVERSION from the connection info, and RESULTPART 'MEAN_AVG' and REPLNUM
                // 0, the last two as SQL literals.
                if (isNew)
                {
                    if (!fieldValues.Keys.Contains(ResultMapping.Map[ResultField.DilutionFactor].QueryAlias))
                    {
                        updater.AddChange(ResultMapping.Map[ResultField.DilutionFactor].ColumnName, 1);
                    }
                    if (!fieldValues.Keys.Contains(ResultMapping.Map[ResultField.Checksumversion].QueryAlias))
                    {
                        updater.AddChange(ResultMapping.Map[ResultField.Checksumversion].ColumnName, _applicationContext.ConnectionInfo.ChecksumVersion);
                    }
                    if (!fieldValues.Keys.Contains(ResultMapping.Map[ResultField.ResultPart].QueryAlias))
                    {
                        updater.AddExpression(ResultMapping.Map[ResultField.ResultPart].ColumnName, "'MEAN_AVG'");
                    }
                    if (!fieldValues.Keys.Contains(ResultMapping.Map[ResultField.ReplNum].QueryAlias))
                    {
                        updater.AddExpression(ResultMapping.Map[ResultField.ReplNum].ColumnName, "0");
                    }
                }
            }
            else
            {
                // Keys are matched against ResultEditableField titles. Unknown titles are skipped,
                // and so is Analyte, because ANALYTE was already handled from the analyte
                // argument. The column written is the field's GetTitle2 text.
                ResultEditableField f;
                foreach (var fieldValue in fieldValues)
                {
                    if (EnumUtils.TryGetByTitle(fieldValue.Key, out f) && f != ResultEditableField.Analyte)
                    {
                        updater.AddChange(f.GetTitle2(), fieldValue.Value);
                    }
                }
                // Same key defaults as the mapping branch. Here the dictionary is searched by
                // GetTitle and the column is named by GetTitle2.
                updater.AddKey(ResultEditableField.ReplNum.GetTitle2(),       fieldValues.Keys.Contains(ResultEditableField.ReplNum.GetTitle())       ? fieldValues[ResultEditableField.ReplNum.GetTitle()]       : 0);
                updater.AddKey(ResultEditableField.ResultPart.GetTitle2(),    fieldValues.Keys.Contains(ResultEditableField.ResultPart.GetTitle())    ? fieldValues[ResultEditableField.ResultPart.GetTitle()]    : "MEAN_AVG");

                if (isNew)
                {
                    if (!fieldValues.Keys.Contains(ResultEditableField.DilutionFactor.GetTitle()))
                    {
                        updater.AddChange(ResultEditableField.DilutionFactor.GetTitle2(), 1);
                    }
                    // In this branch, CHECKSUMVERSION is set from the connection info for every
                    // new row, whether or not the dictionary names it.
                    updater.AddChange("CHECKSUMVERSION", _applicationContext.ConnectionInfo.ChecksumVersion);
                    if (!fieldValues.Keys.Contains(ResultEditableField.ResultPart.GetTitle()))
                    {
                        // The RESULTPART and REPLNUM defaults go through AddChange here, while the
                        // mapping branch writes them as literal expressions.
                        updater.AddChange(ResultEditableField.ResultPart.GetTitle2(), "MEAN_AVG");
                    }
                    if (!fieldValues.Keys.Contains(ResultEditableField.ReplNum.GetTitle()))
                    {
                        updater.AddChange(ResultEditableField.ReplNum.GetTitle2(), 0);
                    }
                } 
            }

            return updater.ToString();
        }


        /// <summary>
        /// addDefaults is passed as isNew, so true produces an insert with the default columns and
        /// false an update, with keys read as ResultEditableField titles. The early return for a
        /// null or empty dictionary avoids opening a connection when GenerateUpdateScript would
        /// return an empty string.
        /// </summary>
        public async Task UpdateAsync(string sampleId, string analysisId, string analyte, IDictionary<string, object> fieldValues, bool addDefaults)
        {
            if (fieldValues == null || fieldValues.Count == 0)
            {
                return;
            }
            // GenerateUpdateScript fills this bag, and it must be the bag sent with that SQL,
            // since the script refers to the values it holds.
            var dynamicParameters = new DynamicParameters();
            var query = GenerateUpdateScript(dynamicParameters, sampleId, analysisId, analyte, fieldValues, addDefaults, false);
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                await connection.ExecuteAsync(query, dynamicParameters);
                connection.Close();
            }
        }


        /// <summary>
        /// Builds an update of the NTRLTS row for one sample and analysis. With useMapping, only
        /// keys mapped to Ntresult or ResultModDate are used. Otherwise keys are matched against
        /// NarrativeResultEditableFields titles, and a null dictionary adds no columns. Keys, HSEC,
        /// checksum version, checksum and modification time are added in every case.
        /// </summary>
        public string GenerateUpdateNarrativeScript(DynamicParameters dynamicParameters, string sampleId, string analysisId, IDictionary<string, object> fieldValues, string checksum, bool useMapping)
        {
            var updater = new QUpdater(dynamicParameters, IsOracle,
                ExplorerTable.Ntrlts.GetTitle(),
                MergeType.Update);

            if (useMapping)
            {
                FieldMapping<ResultField> mapping = new FieldMapping<ResultField>(FieldMapType.QueryAlias, FieldMapType.ColumnName, ResultMapping.Map);
                foreach (var fieldValue in fieldValues)
                {
                    var dataValue = mapping[fieldValue.Key];
                    // Only these two mapped fields reach the narrative table; every other mapped
                    // key is ignored.
                    if (dataValue.HasValue && new[] { ResultField.Ntresult, ResultField.ResultModDate }.Contains(dataValue.Value))
                    {
                        updater.AddChange(ResultMapping.Map[dataValue.Value].ColumnName, fieldValue.Value);
                    }
                }
            }
            else if (fieldValues != null)
            {
                NarrativeResultEditableFields f;
                foreach (var fieldValue in fieldValues)
                {
                    if (EnumUtils.TryGetByTitle(fieldValue.Key, out f))
                    {
                        var resolvedValue = fieldValue.Value;

                        updater.AddChange(f.GetTitle2(), resolvedValue);
                    }
                }

            }

            // HSEC comes from the context. SAMPNO and ACODE select the row and are also written as
            // values, as in GenerateUpdateScript.
            updater.AddExpression("HSEC", _applicationContext.Hsec.ToString());
            updater.AddKey("SAMPNO", sampleId);
            updater.AddKey("ACODE", analysisId);
            updater.AddChange("SAMPNO", sampleId);
            updater.AddChange("ACODE", analysisId);
            updater.AddExpression("CHECKSUMVERSION", _applicationContext.ConnectionInfo.ChecksumVersion.ToString());
            // Single quotes in the checksum are doubled and it is written as a literal, so a null
            // checksum gives the empty literal ''. CHECKSUMVERSION and HSEC are written unquoted.
            updater.AddExpression("RESULTCHECKSUM", $"'{checksum?.Replace("'", "''")}'");
            updater.AddExpression("RMODDATE", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));

            return updater.ToString();
        }


        /// <summary>
        /// Generates the narrative update, reading dictionary keys as editable-field titles, and
        /// executes it with the bag it filled.
        /// </summary>
        public async Task UpdateNarrativeAsync(string sampleId, string analysisId, IDictionary<string, object> fieldValues, string checksum)
        {
            var dynamicParameters = new DynamicParameters();
            var query = GenerateUpdateNarrativeScript(dynamicParameters, sampleId, analysisId, fieldValues, checksum, false);

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                await connection.ExecuteAsync(query, dynamicParameters);
                connection.Close();
            }
        }


        /// <summary>
        /// Writes RESULTCHECKSUM and CHECKSUMVERSION for one result row identified by all five key
        /// columns, passing both merge flags to QUpdater. ANALYTE is keyed through a literal with
        /// its quotes doubled, while the other keys are added as values. A null analyte or checksum
        /// becomes the empty literal ''.
        /// </summary>
        public string GenerateUpdateChecksumScript(DynamicParameters dynamicParameters, ResultUpdateChecksumModel model)
        {
            var updater = new QUpdater(
                dynamicParameters,
                IsOracle,
                ExplorerTable.Result.GetTitle(),
                MergeType.Insert | MergeType.Update);

            updater.AddKey("SAMPNO", model.Sampno);
            updater.AddKey("ACODE",  model.Acode);
            updater.AddKeyExpression("ANALYTE", $"'{model.Analyte?.Replace("'", "''")}'");
            updater.AddKey("REPLNUM", model.ReplNum);
            updater.AddKey("RESULTPART", model.ResultPart);

            updater.AddExpression("CHECKSUMVERSION", $"{model.ChecksumVersion}");
            updater.AddExpression("RESULTCHECKSUM", $"'{model.ResultChecksum?.Replace("'", "''")}'");

            return updater.ToString();
        }


        /// <summary>
        /// Generates the checksum script and executes it with the bag it filled.
        /// </summary>
        public async Task UpdateChecksumAsync(ResultUpdateChecksumModel model)
        {
            var dynamicParameters = new DynamicParameters();
            var query = GenerateUpdateChecksumScript(dynamicParameters, model);

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                await connection.ExecuteAsync(query, dynamicParameters);
                connection.Close();
            }
        }


        /// <summary>
        /// For each sample, analysis code and analyte that has replicate rows (REPLNUM not 0),
        /// HasValidResult is 1 if any replicate has a non-empty RESULT and 0 otherwise. For
        /// example, replicates with RESULT '' and '4.1' give MAX(0, 1) = 1. NULLIF turns '' into
        /// NULL, so empty and NULL results both count as 0. Combinations with no replicate rows are
        /// absent, so the left join below leaves their HasValidResult NULL.
        /// </summary>
        private string SqlHasValidResult =>
            @"
SELECT
  r2.SAMPNO, r2.ACODE, r2.ANALYTE, MAX(r2.HasValidResult) AS HasValidResult
FROM
(
  SELECT
    r1.SAMPNO, r1.ACODE, r1.ANALYTE,
    CASE WHEN NULLIF(r1.RESULT,'') IS NULL THEN 0 ELSE 1 END as HasValidResult
  FROM RESULT r1
  WHERE
    r1.REPLNUM <> 0
) r2
GROUP BY r2.SAMPNO, r2.ACODE, r2.ANALYTE
";

        /// <summary>
        /// Builds a SELECT of one analysis's result rows joined to the replicate summary. Without
        /// includeReplicates, only the mean row (RESULTPART "MEAN_AVG", REPLNUM 0) is returned;
        /// with it, every replicate and part. A non-empty analyte restricts the rows to that
        /// analyte through a quoted literal, while null or empty returns all analytes.
        /// GetResultsOriginsAsync appends several of these scripts with one shared bag.
        /// </summary>
        public string GenerateGetResultsOriginsScript(DynamicParameters dynamicParameters, string sampleId, string analysisId, string analyte = null, bool includeReplicates = false)
        {
            var builder = new QBuilder(dynamicParameters, IsOracle);
            var source = builder.AddSource("RESULT", "r");
            // The left join keeps result rows that have no replicate summary; their HasValidResult
            // is NULL.
            var mainSource = builder.AddSource(QJoin.Left, "(" + SqlHasValidResult + ")", "hvr", "r.SAMPNO = hvr.SAMPNO AND r.ACODE = hvr.ACODE AND r.ANALYTE = hvr.ANALYTE");

                                            source.GetField("SAMPNO"                           , "SampleId").Select();
                                            source.GetField("ACODE"                            , "AnalysisCode").Select();
                                            // Column names come from the enum's GetTitle2 text and
                                            // are aliased to the names ResultOriginModel is read
                                            // with.
                                            source.GetField(ResultEditableField.Analyte      .GetTitle2(), "Analyte").Select();
                                            source.GetField(ResultEditableField.Result       .GetTitle2(), "Result").Select();
                                            source.GetField(ResultEditableField.SecondaryResult.GetTitle2(), "SecondaryResult").Select();
                                            source.GetField(ResultEditableField.Mdl          .GetTitle2(), "MDL").Select();
                                            source.GetField(ResultEditableField.Pql          .GetTitle2(), "PQL").Select();
                                            source.GetField(ResultEditableField.Unit         .GetTitle2(), "Unit").Select();
                                            source.GetField(ResultEditableField.DilutionFactor.GetTitle2(), "DilutionFactor").Select();
                                            source.GetField(ResultEditableField.Qualifier      .GetTitle2(), "Qualify").Select();
                                            source.GetField("VIOLTYPE"                         , "ViolationType").Select();
                                            source.GetField("VIOLVALUE"                        , "ViolationValue").Select();
                                            source.GetField(ResultEditableField.StartDate    .GetTitle2(), "StartDate").Select();
                                            source.GetField(ResultEditableField.EndDate      .GetTitle2(), "EndDate").Select();
                                            source.GetField(ResultEditableField.Method       .GetTitle2(), "Method").Select();
                                            source.GetField(ResultEditableField.Analyst      .GetTitle2(), "Analyst").Select();
                                            source.GetField("RMODDATE"                         , "RModDate").Select();
                                            source.GetField("RMODUSER"                         , "RModUser").Select();
                                            source.GetField("REPLNUM"                          , "ReplNum").Select();
                                            source.GetField("RESULTPART"                       , "ResultPart").Select();
                                            mainSource.GetField("HasValidResult", null).Select();

            builder.GetFilter().AddEqual(source.GetField("SAMPNO"), sampleId);
            builder.GetFilter().AddEqual(source.GetField("ACODE"), analysisId);

            if (!includeReplicates)
            {
                builder.GetFilter().AddEqual(source.GetField("RESULTPART"), "MEAN_AVG");
                builder.GetFilter().AddEqual(source.GetField("REPLNUM"), 0);
            }
            if (!string.IsNullOrEmpty(analyte))
            {
                // Single quotes in the analyte are doubled before it becomes a literal, so a'b
                // becomes 'a''b'.
                builder.GetFilter().AddEqualExpression(source.GetField("ANALYTE"), "'" + analyte.Replace("'", "''") + "'");
            }
            return builder.ToString();
        }


        /// <summary>
        /// Joins one origins SELECT per key into a single UNION ALL query, so one round trip
        /// returns the mean rows for every key; replicates are never included here. An empty input
        /// returns an empty array without touching the database, which also keeps the trim below
        /// from running on an empty builder.
        /// </summary>
        public async Task<IEnumerable<ResultOriginModel>> GetResultsOriginsAsync(IEnumerable<ResultKeyModel> results)
        {
            if (!results.Any())
            {
                return new ResultOriginModel[0];
            }
            var query = new StringBuilder();
            var parameters = new DynamicParameters();

            foreach (var result in results)
            {
                query.AppendLine(GenerateGetResultsOriginsScript(parameters, result.SampleId, result.AnalysisCode, result.Analyte));
                query.AppendLine("UNION ALL");
            }

            // Removes the trailing "UNION ALL" with its line break: the 9 characters of the
            // keyword plus the 2 of the CR LF written by AppendLine, 11 in all. The line break
            // after the last SELECT remains.
            query.Length -= 11;

            // On Oracle, ConvertToOracle is applied to the whole combined text rather than to each
            // part.
            var sql = !IsOracle ? query.ToString() : QueryUtils.ConvertToOracle(query.ToString());
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                // ToList materialises the rows before the connection is disposed.
                return (await connection.QueryAsync<ResultOriginModel>(sql, parameters)).ToList();
            }
        }


        /// <summary>
        /// Single-key form. Unlike the list overload, it passes includeReplicates through and
        /// returns Dapper's result as it is.
        /// </summary>
        public async Task<IEnumerable<ResultOriginModel>> GetResultsOriginsAsync(string sampleId, string analysisId, string analyte = null, bool includeReplicates = false)
        {
            var parameters = new DynamicParameters();
            var query = GenerateGetResultsOriginsScript(parameters, sampleId, analysisId, analyte, includeReplicates);
            query = !IsOracle ? query : QueryUtils.ConvertToOracle(query);
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var result = await connection.QueryAsync<ResultOriginModel>(query, parameters);
                connection.Close();
                return result;
            }
        }


        private string SqlDeleteNarrativeResult => "DELETE FROM NTRLTS WHERE SAMPNO=@sampleId AND ACODE=@analysisId";

        private string SqlDeleteResults => "DELETE FROM RESULT WHERE SAMPNO=@sampleId AND ACODE=@analysisId AND ANALYTE IN @analytes";

        private string SqlDeleteReplicates => "DELETE FROM REPLICATEGRAPHCONFIG WHERE SAMPNO=@sampleId AND ACODE=@analysisId AND ANALYTE IN @analytes";


        /// <summary>
        /// Returns delete statements instead of executing them, adding key values to the passed
        /// bag. For a narrative, one statement removes the NTRLTS rows of the sample and analysis.
        /// Otherwise two statements remove the RESULT rows and then the REPLICATEGRAPHCONFIG rows,
        /// each limited to the given analytes; a null or empty analyte list covers every analyte of
        /// that analysis.
        /// </summary>
        public IList<string> GenerateDeleteResultsScript(DynamicParameters dynamicParameters, string sampleId, string analysisId, IEnumerable<string> analytes, bool isNarrative)
        {
            var result = new List<string>();
            if (isNarrative)
            {
                var remover = new QRemover(dynamicParameters, IsOracle, ExplorerTable.Ntrlts.GetTitle());
                
                remover.AddKey("SAMPNO", sampleId);
                remover.AddKey("ACODE", analysisId);

                result.Add(remover.ToString());
            }
            else
            {
                var remover = new QRemover(dynamicParameters, IsOracle, ExplorerTable.Result.GetTitle());
                
                remover.AddKey("SAMPNO", sampleId);
                remover.AddKey("ACODE", analysisId);
                if (analytes != null && analytes.Count() > 0)
                {
                    remover.AddIn("ANALYTE", analytes);
                }

                result.Add(remover.ToString());

                var graphConfigRemover = new QRemover(dynamicParameters, IsOracle, ExplorerTable.ReplicateGraphConfig.GetTitle());
                
                graphConfigRemover.AddKey("SAMPNO", sampleId);
                graphConfigRemover.AddKey("ACODE", analysisId);
                if (analytes != null && analytes.Count() > 0)
                {
                    graphConfigRemover.AddIn("ANALYTE", analytes);
                }

                result.Add(graphConfigRemover.ToString());
            }
            return result;
        }


        /// <summary>
        /// Returns a page of LOCCODE and RESULT pairs from RESULT joined to SAMPLE, each with the
        /// latest RMODDATE among its rows. Rows whose ACODE matches the AddLikeInline pattern are
        /// excluded through not: true, and a not-null condition is placed on RESULT.
        /// filter.Modified, when given, adds a larger-than condition on RMODDATE. includeTotal
        /// calls WrapTotal before WrapPaging.
        /// </summary>
        public async Task<IEnumerable<BottleResultSyncModel>> GetBottleResultsSyncInfoAsync(int skip, int take, SyncFilter filter = null, bool includeTotal = false)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                
                var isOracle = _applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;
                
                var dynamicParameters = new DynamicParameters();
                
                var builder = new QBuilder(dynamicParameters, isOracle);
                var source = builder.AddSource("RESULT", "r");
                var sampleSource = builder.AddSource(QJoin.Inner, "SAMPLE", "s", "r.SAMPNO = s.SAMPNO");

                #region Fields
                var FIELD_LocCode       = sampleSource.GetField("LOCCODE");
                var FIELD_Result        = source.GetField("RESULT");
                #endregion

                // Each of the two fields is selected, sorted and grouped on, so the result has one
                // row per LOCCODE and RESULT pair.
                FIELD_LocCode.Select().Sort().Group();
                FIELD_Result.Select().Sort().Group();
                // Raw select text added outside the field helpers, with RMODDATE unqualified.
                builder.AddSelect("MAX(RMODDATE) AS RMODDATE");


                builder.GetFilter().AddLikeInline(source.GetField("ACODE"), "@", not: true);
                builder.GetFilter().AddIsNotNull(FIELD_Result, true);
                if (filter?.Modified != null)
                {
                    builder.GetFilter().AddLarger(source.GetField("RMODDATE"), filter.Modified.Value, true);
                }

                // Offset and Limit are added to the bag directly by name rather than through a
                // builder call.
                dynamicParameters.Add("Offset", skip);
                dynamicParameters.Add("Limit", take);
                
                if (includeTotal)
                {
                    builder.WrapTotal();
                }
                builder.WrapPaging();

                var query = builder.ToString();
                return await connection.QueryAsync<BottleResultSyncModel>(query, dynamicParameters);
            }
        }


        /// <summary>
        /// Lists each non-blank AREF in RESULT with the latest RMODDATE of its rows;
        /// NULLIF(RTRIM(AREF), '') drops both NULL and whitespace-only values. With modDate, HAVING
        /// keeps only groups whose latest change is later than it. Without modDate, every group is
        /// returned, and the null parameter is still passed but unused.
        /// </summary>
        public async Task<IEnumerable<ResultMethodSyncModel>> GetResultMethodsSyncInfoAsync(DateTime? modDate)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                
                var query = "SELECT AREF, MAX(RMODDATE) AS RMODDATE FROM RESULT WHERE NULLIF(RTRIM(AREF), '') IS NOT NULL GROUP BY AREF" + 
                    (modDate.HasValue ? " HAVING MAX(RMODDATE) > @modDate" : "");
                
                if (_applicationContext.ConnectionInfo.IsOracle)
                {
                    // The @modDate placeholder becomes :modDate for Oracle; Dapper binds the
                    // anonymous object's modDate property by name.
                    query = query.Replace("@", ":");
                }
                
                return await connection.QueryAsync<ResultMethodSyncModel>(query, new { modDate });
            }
        }


        /// <summary>
        /// Lists the sample, analysis code and analyte keys of the given samples from three sources
        /// combined with UNION: RESULT rows with REPLNUM 0, NTRLTS rows with a NULL analyte, and
        /// ANALYSIS rows that have neither a mean result nor a narrative. UNION drops rows that are
        /// identical across all the inner columns, and the outer query then keeps only the three
        /// key columns.
        /// </summary>
        public async Task<IEnumerable<ResultKeyModel>> GetAllResultKeysAsync(IEnumerable<string> sampNo)
        {
            // Both texts are identical except that, on Oracle, Replace swaps the CONVERT of
            // NTRESULT for a GETLONG call. In the third SELECT, codes starting with '$' take the
            // ANALYTES name and match results on it; other codes take the ANL_LIST name, or the
            // code when that name is empty. The r0 and nr IS NULL tests keep only analyses that
            // have no mean result row and no narrative.
            string UNION_SELECT =
                _applicationContext.ConnectionInfo.IsOracle ?
                @"
SELECT
    SAMPNO,
    ACODE,
    ANALYTE,
    RESULT,
    RESULT2,
    QUALIFY,
    MDL,
    VIOLTYPE,
    VIOLVALUE,
    VIOLDATE,
    VIOLUSER,
    RLTNUM,
    RMODDATE,
    RMODUSER,
    DILFACTOR,
    RAWRESULT,
    STARTDATE,
    ENDDATE,
    ANALYST,
    PQL,
    RAWMDL,
    RAWPQL,
    RLTUNIT,
    RLTSOURCE,
    REPLNUM,
    RESULTPART,
    HSEC,
    RESULTCHECKSUM,
    CHECKSUMVERSION,
    AREF,
    1 AS ISRESULT,
    NULL AS NTRESULT
FROM
    RESULT
WHERE
    REPLNUM = 0

UNION

SELECT
    SAMPNO,
    ACODE,
    NULL AS ANALYTE,
    NULL AS RESULT,
    NULL AS RESULT2,
    NULL AS QUALIFY,
    NULL AS MDL,
    NULL AS VIOLTYPE,
    NULL AS VIOLVALUE,
    NULL AS VIOLDATE,
    NULL AS VIOLUSER,
    NULL AS RLTNUM,
    RMODDATE,
    NULL AS RMODUSER,
    NULL AS DILFACTOR,
    NULL AS RAWRESULT,
    NULL AS STARTDATE,
    NULL AS ENDDATE,
    NULL AS ANALYST,
    NULL AS PQL,
    NULL AS RAWMDL,
    NULL AS RAWPQL,
    NULL AS RLTUNIT,
    NULL AS RLTSOURCE,
    NULL AS REPLNUM,
    NULL AS RESULTPART,
    HSEC,
    RESULTCHECKSUM,
    CHECKSUMVERSION,
    AREF,
    1 AS ISRESULT,
    CONVERT(VARCHAR(2000), NTRESULT) AS NTRESULT
FROM
    NTRLTS

UNION

SELECT
    a0.SAMPNO,
    a0.ACODE,
    CASE WHEN a0.ACODE LIKE '$%' THEN ant.ANLNAME ELSE COALESCE(NULLIF(al.ANAME,''), al.ACODE) END AS ANALYTE,
    NULL AS RESULT,
    NULL AS RESULT2,
    NULL AS QUALIFY,
    COALESCE(NULLIF(ant.ANLMDL, ''), al.AMDL) AS MDL,
    NULL AS VIOLTYPE,
    NULL AS VIOLVALUE,
    NULL AS VIOLDATE,
    NULL AS VIOLUSER,
    NULL AS RLTNUM,
    NULL AS RMODDATE,
    NULL AS RMODUSER,
    1 AS DILFACTOR,
    NULL AS RAWRESULT,
    NULL AS STARTDATE,
    NULL AS ENDDATE,
    NULL AS ANALYST,
    ant.ANLPQL AS PQL,
    NULL AS RAWMDL,
    NULL AS RAWPQL,
    COALESCE(NULLIF(ant.ANLUNIT, ''), al.AUNIT) AS RLTUNIT,
    NULL AS RLTSOURCE,
    NULL AS REPLNUM,
    NULL AS RESULTPART,
    NULL AS HSEC,
    NULL AS RESULTCHECKSUM,
    NULL AS CHECKSUMVERSION,
    COALESCE(NULLIF(ant.AREF, ''), al.AREF) AS AREF,
    0 AS ISRESULT,
    NULL AS NTRESULT
FROM
    ANALYSIS a0
    LEFT JOIN ANALYTES ant ON a0.ACODE = ant.ACODE
    LEFT JOIN ANL_LIST al ON a0.ACODE = al.ACODE
    LEFT JOIN RESULT r0 ON a0.SAMPNO = r0.SAMPNO AND a0.ACODE = r0.ACODE AND (a0.ACODE NOT LIKE '$%' OR ant.ANLNAME = r0.ANALYTE) AND r0.REPLNUM = 0 AND r0.RESULTPART = 'MEAN_AVG'
    LEFT JOIN NTRLTS nr ON a0.SAMPNO = nr.SAMPNO AND a0.ACODE = nr.ACODE
WHERE
    r0.SAMPNO IS NULL
    AND nr.SAMPNO IS NULL
".Replace("CONVERT(VARCHAR(2000), NTRESULT)", "GETLONG('NTRLTS', 'NTRESULT', ROWID)")
                : @"
SELECT
    SAMPNO,
    ACODE,
    ANALYTE,
    RESULT,
    RESULT2,
    QUALIFY,
    MDL,
    VIOLTYPE,
    VIOLVALUE,
    VIOLDATE,
    VIOLUSER,
    RLTNUM,
    RMODDATE,
    RMODUSER,
    DILFACTOR,
    RAWRESULT,
    STARTDATE,
    ENDDATE,
    ANALYST,
    PQL,
    RAWMDL,
    RAWPQL,
    RLTUNIT,
    RLTSOURCE,
    REPLNUM,
    RESULTPART,
    HSEC,
    RESULTCHECKSUM,
    CHECKSUMVERSION,
    AREF,
    1 AS ISRESULT,
    NULL AS NTRESULT
FROM
    RESULT
WHERE
    REPLNUM = 0

UNION

SELECT
    SAMPNO,
    ACODE,
    NULL AS ANALYTE,
    NULL AS RESULT,
    NULL AS RESULT2,
    NULL AS QUALIFY,
    NULL AS MDL,
    NULL AS VIOLTYPE,
    NULL AS VIOLVALUE,
    NULL AS VIOLDATE,
    NULL AS VIOLUSER,
    NULL AS RLTNUM,
    RMODDATE,
    NULL AS RMODUSER,
    NULL AS DILFACTOR,
    NULL AS RAWRESULT,
    NULL AS STARTDATE,
    NULL AS ENDDATE,
    NULL AS ANALYST,
    NULL AS PQL,
    NULL AS RAWMDL,
    NULL AS RAWPQL,
    NULL AS RLTUNIT,
    NULL AS RLTSOURCE,
    NULL AS REPLNUM,
    NULL AS RESULTPART,
    HSEC,
    RESULTCHECKSUM,
    CHECKSUMVERSION,
    AREF,
    1 AS ISRESULT,
    CONVERT(VARCHAR(2000), NTRESULT) AS NTRESULT
FROM
    NTRLTS

UNION

SELECT
    a0.SAMPNO,
    a0.ACODE,
    CASE WHEN a0.ACODE LIKE '$%' THEN ant.ANLNAME ELSE COALESCE(NULLIF(al.ANAME,''), al.ACODE) END AS ANALYTE,
    NULL AS RESULT,
    NULL AS RESULT2,
    NULL AS QUALIFY,
    COALESCE(NULLIF(ant.ANLMDL, ''), al.AMDL) AS MDL,
    NULL AS VIOLTYPE,
    NULL AS VIOLVALUE,
    NULL AS VIOLDATE,
    NULL AS VIOLUSER,
    NULL AS RLTNUM,
    NULL AS RMODDATE,
    NULL AS RMODUSER,
    1 AS DILFACTOR,
    NULL AS RAWRESULT,
    NULL AS STARTDATE,
    NULL AS ENDDATE,
    NULL AS ANALYST,
    ant.ANLPQL AS PQL,
    NULL AS RAWMDL,
    NULL AS RAWPQL,
    COALESCE(NULLIF(ant.ANLUNIT, ''), al.AUNIT) AS RLTUNIT,
    NULL AS RLTSOURCE,
    NULL AS REPLNUM,
    NULL AS RESULTPART,
    NULL AS HSEC,
    NULL AS RESULTCHECKSUM,
    NULL AS CHECKSUMVERSION,
    COALESCE(NULLIF(ant.AREF, ''), al.AREF) AS AREF,
    0 AS ISRESULT,
    NULL AS NTRESULT
FROM
    ANALYSIS a0
    LEFT JOIN ANALYTES ant ON a0.ACODE = ant.ACODE
    LEFT JOIN ANL_LIST al ON a0.ACODE = al.ACODE
    LEFT JOIN RESULT r0 ON a0.SAMPNO = r0.SAMPNO AND a0.ACODE = r0.ACODE AND (a0.ACODE NOT LIKE '$%' OR ant.ANLNAME = r0.ANALYTE) AND r0.REPLNUM = 0 AND r0.RESULTPART = 'MEAN_AVG'
    LEFT JOIN NTRLTS nr ON a0.SAMPNO = nr.SAMPNO AND a0.ACODE = nr.ACODE
WHERE
    r0.SAMPNO IS NULL
    AND nr.SAMPNO IS NULL
";
            
            // The union becomes derived table "r", from which only SampleId, AnalysisCode and
            // Analyte are selected, filtered to the requested sample numbers.
            DynamicParameters dynamicParameters = new DynamicParameters();
            var builder = new QBuilder(dynamicParameters, _applicationContext.ConnectionInfo.IsOracle);
            var outerSource = builder.AddSource($"({UNION_SELECT})", "r");
            var FIELD_SampNo = outerSource.GetField("SAMPNO", "SampleId").Select();
            outerSource.GetField("ACODE", "AnalysisCode").Select();
            outerSource.GetField("ANALYTE", "Analyte").Select();

            builder.GetFilter().AddIn(FIELD_SampNo, sampNo);
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var query = builder.ToString();
                if (_applicationContext.ConnectionInfo.IsOracle)
                {
                    // Every @ in the built text becomes : for Oracle; the union text itself
                    // contains no @, so only placeholders change.
                    query = query.Replace("@", ":");
                }
                return await connection.QueryAsync<ResultKeyModel>(query, dynamicParameters);
            }
        }


        /// <summary>
        /// Returns NTTEXT rows for the given analysis codes, with columns named by the ACODE and
        /// NTRESULT query aliases from ResultMapping. A null or empty list returns an empty
        /// sequence without touching the database.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetNarrativeText(IEnumerable<string> analysesCodes)
        {
            if (analysesCodes == null || !analysesCodes.Any())
            {
                return Enumerable.Empty<IDictionary<string, object>>();
            }
            var dynamicParameters = new DynamicParameters();
            var builder = new QBuilder(dynamicParameters, _applicationContext.ConnectionInfo.IsOracle);
            var source = builder.AddSource("NTTEXT", "ntt");
            var FIELD_AnalysisId        = source.GetField(ResultMapping.Map[ResultField.Acode].ColumnName     ,ResultMapping.Map[ResultField.Acode].QueryAlias).Select();
          /**/                            source.GetField(ResultMapping.Map[ResultField.Ntresult].ColumnName,ResultMapping.Map[ResultField.Ntresult].QueryAlias).Select();
            builder
                 .GetFilter()
                    .AddIn(FIELD_AnalysisId, analysesCodes);
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var result = await connection.QueryAsync(builder.ToString(), dynamicParameters);

                // Each Dapper row is copied into a dictionary with case-insensitive keys, so
                // callers can read a column in any letter case. The Select is lazy, so the copies
                // are made when the caller enumerates, after the connection is disposed; the rows
                // themselves were already read by Dapper's default buffered query.
                return result.Cast<IDictionary<string, object>>().Select(x => new Dictionary<string, object>(x, StringComparer.InvariantCultureIgnoreCase));
            }
        }
    }
}
