/*
 * Stores and reads replicate graph configurations in REPLICATEGRAPHCONFIG, keyed by sample number,
 * analysis code and analyte, and looks up a location code and a default MDL for a new replicate
 * from the sample, analysis, result and analyte tables. Each method opens its own connection from
 * the connection info held by the application context. When that info is flagged as Oracle, the
 * named-parameter SQL goes through ConvertToOracle before it runs. Saving counts matching rows and
 * then updates or inserts; on Oracle it does this with a raw OleDb command and positional
 * parameters. MODDATE is written as a SQL date expression built from the context's timezone
 * offset, not taken from the model.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.Enums;
using Priletor.Online.DirectQueryLib.Utils;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class ReplicateQueries : IReplicateQueries
    {
        /// <summary>
        /// Column aliases match ReplicateDataRawModel property names so Dapper can map rows;
        /// GetReplicateDataAsync may append an analyte condition, so this text must keep ending
        /// inside its WHERE clause.
        /// </summary>
        private const string GET_REPLICATEGRAPHCONFIG_DATA_REQUEST =
            @"SELECT 
SAMPNO AS SampleId,
ACODE AS AnalysisCode,
ANALYTE AS Analyte,
GRAPHCONFIG AS Configuration,
CREATED_BY AS CreatedBy,
CREATED_DATE AS CreatedDate,
MODUSER AS ModifiedBy,
MODDATE AS ModifiedDate,
HSEC AS Hsec
FROM REPLICATEGRAPHCONFIG WHERE ACODE = @aCode AND SAMPNO = @sampNo";

        /// <summary>
        /// A nonzero count makes SaveReplicateDataAsync update the existing row instead of
        /// inserting a new one.
        /// </summary>
        private const string COUNT_REPLICATEGRAPHCONFIG_DATA_REQUEST =
            @"SELECT COUNT(*) FROM REPLICATEGRAPHCONFIG WHERE SAMPNO = @sampNo AND ACODE = @aCode AND ANALYTE = @analyte";

        /// <summary>
        /// OleDb binds '?' placeholders by position, so parameters must be added in the order
        /// SAMPNO, ACODE, ANALYTE.
        /// </summary>
        private const string COUNT_REPLICATEGRAPHCONFIG_DATA_REQUEST_ORACLE =
            @"SELECT COUNT(*) FROM REPLICATEGRAPHCONFIG WHERE SAMPNO = ? AND ACODE = ? AND ANALYTE = ?";

        /// <summary>
        /// '$'-prefixed analysis codes are matched against ANALYTES and all others against
        /// ANL_LIST. The analyte test also passes when the ANL_LIST name is null or empty, or when
        /// a RESULT row names the analyte. The caller keeps only the first row returned.
        /// </summary>
        private const string SELECT_LOCATION_CODE_REQUEST =
            @"SELECT DISTINCT s.LOCCODE
FROM SAMPLE s
JOIN ANALYSIS a ON s.SAMPNO = a.SAMPNO
LEFT JOIN ANALYTES anl ON anl.ACODE = a.ACODE AND a.ACODE LIKE '$%'
LEFT JOIN ANL_LIST al ON al.ACODE = a.ACODE AND a.ACODE NOT LIKE '$%'
LEFT JOIN RESULT r ON r.SAMPNO = s.SAMPNO AND r.ACODE = a.ACODE
WHERE s.SAMPNO = @sampNo AND a.ACODE = @aCode AND (anl.ANLNAME = @analyte OR al.ANAME = @analyte OR NULLIF(al.ANAME, '') IS NULL OR r.ANALYTE = @analyte)";

        /// <summary>
        /// Yields 1 or 0 with no FROM clause, so IsReplicateConfigExists appends FROM DUAL for
        /// Oracle.
        /// </summary>
        private const string EXISTS_REPLICATE_DATA_REQUEST =
            @"SELECT
CASE WHEN EXISTS (SELECT 1 FROM REPLICATEGRAPHCONFIG WHERE SAMPNO = @sampNo AND ACODE = @aCode AND ANALYTE = @analyte) THEN 1
ELSE 0
END";

        /// <summary>
        /// Supplies the connection info (Oracle flag, timezone offset, raw connection string) and
        /// the Hsec value used by GetReplicateAddQuery.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IConnectionFactory _connectionFactory;

        /// <summary>
        /// Built on each access because the MODDATE expression depends on the current timezone
        /// offset. With no column list, the values rely on the table's columns being in exactly
        /// this order.
        /// </summary>
        private string INSERT_REPLICATEGRAPHCONFIG_DATA_REQUEST
        {
            get
            {
                return @"INSERT INTO REPLICATEGRAPHCONFIG VALUES(
@sampNo,
@aCode,
@analyte,
@configuration,
@createdBy,
@createdDate,
@modUser,
" + QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes) +
                       @",
@hsec)";
            }
        }

        /// <summary>
        /// Seven placeholders come before the date expression and one after it; the insert branch
        /// of SaveReplicateDataAsync adds its parameters in that same order.
        /// </summary>
        private string INSERT_REPLICATEGRAPHCONFIG_DATA_REQUEST_ORACLE
        {
            get
            {
                return @"INSERT INTO REPLICATEGRAPHCONFIG VALUES(?,?,?,?,?,?,?," +
                       QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, true) +
                       @",?)";
            }
        }

        /// <summary>
        /// MODDATE comes from the timezone date expression, so any ModifiedDate on the model is not
        /// what gets stored.
        /// </summary>
        private string UPDATE_REPLICATEGRAPHCONFIG_DATA_REQUEST
        {
            get
            {
                return @"UPDATE REPLICATEGRAPHCONFIG
SET GRAPHCONFIG = @configuration, MODUSER = @modUser, MODDATE = " +
                       QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes) +
                       @", HSEC = @hsec
WHERE SAMPNO = @sampNo AND ACODE = @aCode AND ANALYTE = @analyte";
            }
        }

        /// <summary>
        /// The placeholder order is configuration, modifying user, hsec, sample, analysis code,
        /// analyte, and the OleDb update branch must add its parameters in that order.
        /// </summary>
        private string UPDATE_REPLICATEGRAPHCONFIG_DATA_REQUEST_ORACLE
        {
            get
            {
                return @"UPDATE REPLICATEGRAPHCONFIG
SET GRAPHCONFIG = ?, MODUSER = ?, MODDATE = " +
                       QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, true) +
                       @", HSEC = ?
WHERE SAMPNO = ? AND ACODE = ? AND ANALYTE = ?";
            }
        }

        /// <summary>
        /// Read from the connection info on every call, so each query picks its dialect at
        /// execution time.
        /// </summary>
        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        #region DefaultMDL

        /// <summary>
        /// Dapper target for SELECT_DEFAULT_MDL_REQUEST; PriorNum ranks where the MDL came from,
        /// with 1 as the highest priority.
        /// </summary>
        private class DefaultMdlRawModel
        {
            public int PriorNum { get; set; }

            public string DefaultMdl { get; set; }
        }

        #endregion

        /// <summary>
        /// Priority 1 is the sample's own RESULT row with REPLNUM 0, priority 2 is ANALYTES for the
        /// analyte, and priority 3 is ANL_LIST for the analysis code.
        /// </summary>
        string SELECT_DEFAULT_MDL_REQUEST
            =>
            @"SELECT DefaultMDL, PriorNum
FROM (
SELECT MDL AS DefaultMDL, 1 AS PriorNum FROM RESULT WHERE SAMPNO = @sampNo AND ACODE = @aCode AND ANALYTE = @analyte AND REPLNUM = 0
UNION
SELECT ANLMDL, 2 FROM ANALYTES WHERE ACODE = @aCode AND ANLNAME = @analyte
UNION
SELECT AMDL, 3 FROM ANL_LIST WHERE ACODE = @aCode) mdls
ORDER BY PriorNum";

        public ReplicateQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// A null or empty analyte leaves the filter off, so every analyte's configuration for the
        /// sample and analysis code is returned.
        /// </summary>
        public async Task<IEnumerable<ReplicateDataModel>> GetReplicateDataAsync(string sampleId, string analysisCode,
            string analyte = null)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var query = GET_REPLICATEGRAPHCONFIG_DATA_REQUEST;
                if (!string.IsNullOrEmpty(analyte))
                {
                    query += " AND ANALYTE = @analyte";
                }

                // Dapper buffers the rows by default before the connection is disposed. The Select
                // that converts them runs lazily, each time the caller enumerates the result.
                return (await connection.QueryAsync<ReplicateDataRawModel>(
                        IsOracle ? query.ConvertToOracle() : query,
                        new { sampNo = sampleId, aCode = analysisCode, analyte })
                    ).Select(raw =>
                        ReplicateConverter.ConvertToModel(raw, _applicationContext.ConnectionInfo.TimeZoneInMinutes));
            }
        }

        /// <summary>
        /// Returns SQL text without running it, and binds the values into the caller's
        /// DynamicParameters. The caller must execute the text with those same parameters. HSEC
        /// comes from the context, not from the model.
        /// </summary>
        public string GetReplicateAddQuery(DynamicParameters dynamicParameters, ReplicateDataModel model)
        {
            var rawModel = ReplicateConverter.ConvertToRaw(model, _applicationContext.ConnectionInfo.TimeZoneInMinutes);

            var updater = new QUpdater(dynamicParameters, IsOracle, ExplorerTable.ReplicateGraphConfig.GetTitle(),
                MergeType.Insert);

            // The three identifying columns are registered both as keys and as changes, so the
            // inserted row carries them.
            updater.AddKey("SAMPNO", model.SampleId);
            updater.AddKey("ACODE", model.AnalysisCode);
            updater.AddKey("ANALYTE", model.Analyte);

            updater.AddChange("SAMPNO", model.SampleId);
            updater.AddChange("ACODE", model.AnalysisCode);
            updater.AddChange("ANALYTE", model.Analyte);
            updater.AddChange("GRAPHCONFIG", rawModel.Configuration);
            updater.AddChange("HSEC", _applicationContext.Hsec);
            updater.AddChange("CREATED_DATE", model.CreatedDate);
            updater.AddChange("CREATED_BY", model.CreatedBy);

            return updater.ToString();
        }

        /// <summary>
        /// Upserts one configuration, choosing between update and insert by counting rows with the
        /// same sample, analysis code and analyte.
        /// </summary>
        public async Task SaveReplicateDataAsync(ReplicateDataModel model)
        {
            var rawModel = ReplicateConverter.ConvertToRaw(model, _applicationContext.ConnectionInfo.TimeZoneInMinutes);
            if (IsOracle)
            {
                // This branch skips the connection factory and opens an OleDb connection from the
                // raw connection string with an extra services setting appended.
                using (var connection = new OleDbConnection(_applicationContext.ConnectionInfo.RawConnectionString +
                                                            ";OLE DB Services=-4;"))
                {
                    using (var command = new OleDbCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        command.CommandText = COUNT_REPLICATEGRAPHCONFIG_DATA_REQUEST_ORACLE;
                        // Parameter sizes come from string lengths, so SampleId, AnalysisCode and
                        // Analyte must be non-null. CreatedBy and the converted Configuration must
                        // be non-null on the paths that use them.
                        command.Parameters.Add("@SAMPNO", OleDbType.VarChar, model.SampleId.Length).Value =
                            model.SampleId;
                        command.Parameters.Add("@ACODE", OleDbType.VarChar, model.AnalysisCode.Length).Value =
                            model.AnalysisCode;
                        command.Parameters.Add("@ANALYTE", OleDbType.VarChar, model.Analyte.Length).Value =
                            model.Analyte;
                        var result = await command.ExecuteScalarAsync();

                        // Comparing the text of the scalar avoids depending on which numeric type
                        // the provider returns for COUNT(*).
                        if (result.ToString() != "0")
                        {
                            command.CommandText = UPDATE_REPLICATEGRAPHCONFIG_DATA_REQUEST_ORACLE;
                            // The same command is reused, and positional binding would misalign if
                            // the three count parameters stayed in front.
                            command.Parameters.Clear();
                            command.Parameters.Add("@GRAPHCONFIG",
                                OleDbType.LongVarChar,
                                rawModel.Configuration.Length).Value = rawModel.Configuration;
                            // A null ModifiedBy is sent as DBNull, with 256 used as the size when
                            // there is no string to measure.
                            command.Parameters.Add("@MODUSER",
                                OleDbType.VarChar,
                                model.ModifiedBy?.Length ?? 256).Value = (object)model.ModifiedBy ?? DBNull.Value;
                            // This path stores the model's Hsec, while GetReplicateAddQuery uses
                            // the context's Hsec.
                            command.Parameters.Add("@HSEC", OleDbType.Integer).Value = model.Hsec;
                            command.Parameters.Add("@SAMPNO", OleDbType.VarChar, model.SampleId.Length).Value =
                                model.SampleId;
                            command.Parameters.Add("@ACODE", OleDbType.VarChar, model.AnalysisCode.Length).Value =
                                model.AnalysisCode;
                            command.Parameters.Add("@ANALYTE", OleDbType.VarChar, model.Analyte.Length).Value =
                                model.Analyte;
                            await command.ExecuteNonQueryAsync();
                        }
                        else
                        {
                            command.CommandText = INSERT_REPLICATEGRAPHCONFIG_DATA_REQUEST_ORACLE;
                            command.Parameters.Clear();
                            command.Parameters.Add("@SAMPNO", OleDbType.VarChar, model.SampleId.Length).Value =
                                model.SampleId;
                            command.Parameters.Add("@ACODE", OleDbType.VarChar, model.AnalysisCode.Length).Value =
                                model.AnalysisCode;
                            command.Parameters.Add("@ANALYTE", OleDbType.VarChar, model.Analyte.Length).Value =
                                model.Analyte;
                            command.Parameters.Add("@GRAPHCONFIG",
                                OleDbType.LongVarChar,
                                rawModel.Configuration.Length).Value = rawModel.Configuration;
                            command.Parameters.Add("@CREATED_BY", OleDbType.VarChar, model.CreatedBy.Length).Value =
                                model.CreatedBy;
                            // CreatedDate is passed as the model holds it; only the configuration
                            // comes from the converted raw model.
                            command.Parameters.Add("@CREATED_DATE", OleDbType.Date).Value = model.CreatedDate;
                            command.Parameters.Add("@MODUSER", OleDbType.VarChar, model.ModifiedBy?.Length ?? 256).Value =
                                (object)model.ModifiedBy ?? DBNull.Value;
                            command.Parameters.Add("@HSEC", OleDbType.Integer).Value = model.Hsec;
                            await command.ExecuteNonQueryAsync();
                        }

                        connection.Close();
                    }
                }

                return;
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                // The count decides the branch: 0 inserts and any other value updates.
                var result = await connection.ExecuteScalarAsync<int>(
                    IsOracle ? COUNT_REPLICATEGRAPHCONFIG_DATA_REQUEST.ConvertToOracle() :
                        COUNT_REPLICATEGRAPHCONFIG_DATA_REQUEST,
                    new { sampNo = model.SampleId, aCode = model.AnalysisCode, analyte = model.Analyte });

                if (result != 0)
                {
                    // Only the placeholders named in the update text are used; MODDATE is produced
                    // by the SQL date expression.
                    await connection.ExecuteAsync(
                        IsOracle ? UPDATE_REPLICATEGRAPHCONFIG_DATA_REQUEST.ConvertToOracle() :
                            UPDATE_REPLICATEGRAPHCONFIG_DATA_REQUEST,
                        new
                        {
                            sampNo = model.SampleId,
                            aCode = model.AnalysisCode,
                            analyte = model.Analyte,
                            configuration = rawModel.Configuration,
                            modUser = model.ModifiedBy,
                            vModDate = model.ModifiedDate,
                            hsec = model.Hsec
                        });
                    return;
                }

                // Reached only when the count was 0. Created values come from the model and the
                // modification date from the SQL expression.
                await connection.ExecuteAsync(
                    IsOracle ? INSERT_REPLICATEGRAPHCONFIG_DATA_REQUEST.ConvertToOracle() :
                        INSERT_REPLICATEGRAPHCONFIG_DATA_REQUEST,
                    new
                    {
                        sampNo = model.SampleId,
                        aCode = model.AnalysisCode,
                        analyte = model.Analyte,
                        configuration = rawModel.Configuration,
                        createdBy = model.CreatedBy,
                        createdDate = model.CreatedDate,
                        modUser = model.ModifiedBy,
                        vInsUser = model.ModifiedDate,
                        hsec = model.Hsec
                    });
            }
        }

        /// <summary>
        /// Returns null when no row matches the sample, analysis code and analyte.
        /// </summary>
        public async Task<string> GetLocationCodeForNewReplicate(string sampleId, string analysisCode, string analyte)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                // Takes the first location code the query returns.
                return await connection.QueryFirstOrDefaultAsync<string>(
                    IsOracle ? SELECT_LOCATION_CODE_REQUEST.ConvertToOracle() : SELECT_LOCATION_CODE_REQUEST,
                    new { sampNo = sampleId, aCode = analysisCode, analyte });
            }
        }

        /// <summary>
        /// Picks the MDL by priority. For example, rows {2: "", 3: "0.5"} have no key 1 and an
        /// empty key 2, so key 3 gives "0.5". With no rows at all the result is string.Empty.
        /// </summary>
        public async Task<string> GetDefaultMdl(string sampleId, string analysisCode, string analyte)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                // ToDictionary throws if two returned rows share a PriorNum, which happens when
                // one source table yields several distinct MDL values.
                var result = (await connection.QueryAsync<DefaultMdlRawModel>(
                        IsOracle ? SELECT_DEFAULT_MDL_REQUEST.ConvertToOracle() : SELECT_DEFAULT_MDL_REQUEST,
                        new { sampNo = sampleId, aCode = analysisCode, analyte }))
                    .ToDictionary(x => x.PriorNum, y => y.DefaultMdl);

                // A priority-1 value is returned even when it is null or empty; only priority 2
                // falls through to priority 3 when empty.
                if (result.ContainsKey(1))
                {
                    return result[1];
                }

                if (result.ContainsKey(2))
                {
                    if (string.IsNullOrEmpty(result[2]))
                    {
                        // An empty priority-2 value is returned when there is no priority-3 row.
                        return result.ContainsKey(3) ? result[3] : result[2];
                    }

                    return result[2];
                }

                return result.ContainsKey(3) ? result[3] : string.Empty;
            }
        }

        /// <summary>
        /// Dapper maps the 1 or 0 from EXISTS_REPLICATE_DATA_REQUEST to true or false.
        /// </summary>
        public async Task<bool> IsReplicateConfigExists(string sampleId, string analysisCode, string analyte)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var query = IsOracle ? EXISTS_REPLICATE_DATA_REQUEST.ConvertToOracle() + " FROM DUAL" :
                    EXISTS_REPLICATE_DATA_REQUEST;
                return await connection.QueryFirstOrDefaultAsync<bool>(
                    query,
                    new { sampNo = sampleId, aCode = analysisCode, analyte });
            }
        }
    }
}
