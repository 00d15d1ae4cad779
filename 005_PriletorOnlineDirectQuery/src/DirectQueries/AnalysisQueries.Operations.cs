/*
 * Builds and runs the SQL behind analysis operations: history filtering, the CIM_AggrACode code
 * list, and the validate, invalidate, reorder, scratch and assign actions. Each single-row action
 * has two methods: a check method that reads a model of 0/1 flags, and an operation method that
 * writes without checking again, so the caller decides from the flags whether to go on. SQL is
 * written once and passed through ConvertToOracle when the connection is Oracle. The bulk methods
 * add a WHERE clause from GenerateWhereStatement to a statement that ends in WHERE. They either
 * run it at once or add it to a QBulk batch that shares its DynamicParameters.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.AnalysisModels;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public partial class AnalysisQueries : IAnalysisQueries
    {
        private string ApplyContextFilter(string sql, ResultHistoryFilter filter, DynamicParameters @params)
        {
            if (filter == null)
            {
                return sql;
            }

            var builder = new System.Text.StringBuilder();
            // The inner query must expose the columns analyst, collectedDate, qualifier,
            // resultOriginal, secResult and sampleId, because the predicates below name them
            // through the t1 alias.
            builder.AppendLine("SELECT t1.* FROM (");
            builder.AppendLine(sql);
            // "1 = 1" is always true, so every optional predicate can start with AND whether or
            // not an earlier one was added.
            builder.AppendLine(") t1 WHERE 1 = 1");

            if (!string.IsNullOrEmpty(filter.Analyst))
            {
                builder.AppendLine("AND " + @params.Like(filter, f => f.Analyst, "t1.analyst", IsOracle));
            }

            // The lower and upper bounds are added separately and both are inclusive. If only From
            // is set, collectedDate >= From is the only date condition. If both are set, rows from
            // From through To are kept.
            if (filter.CollectedDate is object)
            {
                if (filter.CollectedDate.From.HasValue)
                {
                    builder.AppendLine("AND t1.collectedDate >= " + @params.Param(filter.CollectedDate, d => d.From, IsOracle));
                }
            }

            if (filter.CollectedDate is object)
            {
                if (filter.CollectedDate.To.HasValue)
                {
                    builder.AppendLine("AND t1.collectedDate <= " + @params.Param(filter.CollectedDate, d => d.To, IsOracle));
                }
            }

            if (!string.IsNullOrEmpty(filter.Qualifier))
            {
                builder.AppendLine("AND " + @params.Like(filter, f => f.Qualifier, "t1.qualifier", IsOracle));
            }

            if (!string.IsNullOrEmpty(filter.Result))
            {
                builder.AppendLine("AND " + @params.Like(filter, f => f.Result, "t1.resultOriginal", IsOracle));
            }

            if (!string.IsNullOrEmpty(filter.SecResult))
            {
                builder.AppendLine("AND " + @params.Like(filter, f => f.SecResult, "t1.secResult", IsOracle));
            }

            if (!string.IsNullOrEmpty(filter.SampleId))
            {
                builder.AppendLine("AND " + @params.Like(filter, f => f.SampleId, "t1.sampleId", IsOracle));
            }

            return builder.ToString();
        }

        private string insertACodesSql =>
            @"
INSERT INTO CIM_AggrACode (ACode)
SELECT DISTINCT
    a.ACODE
FROM
    ANALYSIS a
WHERE
    a.AMODDATE IS NULL OR a.AMODDATE <= @dateTo
";

        /// <summary>
        /// Incremental pass: adds only codes modified in the range (dateFrom, dateTo] that are not
        /// already in the table. For example, dateFrom = day 1 and dateTo = day 2 picks up rows
        /// modified after day 1 up to and including day 2.
        /// </summary>
        private string updateACodesSql =>
            @"
INSERT INTO CIM_AggrACode (ACode)
SELECT DISTINCT
    a.ACODE
FROM
    ANALYSIS a
WHERE
    NOT EXISTS (SELECT 1 FROM CIM_AggrACode WHERE ACode = a.ACODE)
    AND a.AMODDATE > @dateFrom AND a.AMODDATE <= @dateTo
";

        /// <summary>
        /// Removes codes that no longer have any ANALYSIS row. SQL Server uses the "DELETE alias
        /// FROM table alias" form, while the Oracle version below puts the alias straight after the
        /// table name.
        /// </summary>
        private string deleteACodeMsSql =>
            @"DELETE aggracode
FROM CIM_AggrACode aggracode
WHERE NOT EXISTS (SELECT 1 FROM ANALYSIS a WHERE a.ACODE = aggracode.ACode)";

        private string deleteACodeOracle =>
            @"DELETE FROM CIM_AggrACode aggracode
WHERE NOT EXISTS (SELECT 1 FROM ANALYSIS a WHERE a.ACODE = aggracode.ACode)";

        /// <summary>
        /// With lastUpdateDate set, adds codes modified since then and then removes orphaned codes.
        /// Without it, empties the table and rebuilds it from scratch. The work runs in a
        /// read-committed TransactionScope with a 30-minute timeout. If any statement throws,
        /// Complete is never reached and disposing the scope rolls the transaction back.
        /// </summary>
        public void UpdateAndCleanAnalysisCodes(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            using (var scope = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(30) },
                TransactionScopeAsyncFlowOption.Enabled))
            {
                // The connection is opened inside the scope so it can enlist in the ambient
                // transaction.
                using (var conn = _connectionFactory.GetConnection(connectionInfo))
                {
                    conn.Open();
                    var isOracle = connectionInfo.Provider == DbProvider.Oracle;
                    if (lastUpdateDate.HasValue)
                    {
                        var updateSql = isOracle ? updateACodesSql.ConvertToOracle() : updateACodesSql;
                        conn.Execute(updateSql, new { dateFrom = lastUpdateDate, dateTo = updateDate });
                        // The delete runs after the insert, so codes whose rows have all been
                        // removed are cleared in the same transaction.
                        conn.Execute(isOracle ? deleteACodeOracle : deleteACodeMsSql);
                    }
                    else
                    {
                        // The table is emptied first so the insert below does not need a NOT
                        // EXISTS guard against duplicates.
                        conn.Execute("TRUNCATE TABLE CIM_AggrACode");
                        var insertSql = isOracle ? insertACodesSql.ConvertToOracle() : insertACodesSql;
                        conn.Execute(insertSql, new { dateTo = updateDate });
                    }
                }

                scope.Complete();
            }
        }

        #region CheckAnalysisForValidateInvalidateReorderScratch

        private string sqlCheckAnalysisReadyToValidate =>
        $@"
SELECT
  CASE WHEN EXISTS (SELECT 1 FROM URESOURCE ur WHERE ur.URTYPE = 'PRIV' AND ur.URVALUE = 'ANALVALIDATE' AND ur.UNUMBER = @UserId) THEN 1 ELSE 0 END AS AnalysisValidatePriv,
  CASE WHEN {notValidatedSampleState} OR s.VALDATE IS NULL OR s.VALDATE < @MinValidDate THEN 1 ELSE 0 END AS SampleIsNotLocked,
  CASE WHEN a.ASTATUS <> 0 THEN 1 ELSE 0 END AS AnalysisStatusIsNotZero,
  CASE WHEN a.AVALDATE IS NULL OR a.AVALDATE < @MinValidDate THEN 0 ELSE 1 END AS AnalysisValDateIsCorrect,
  CASE WHEN a.ASTATUS = 8 THEN 1 ELSE 0 END AS AnalysisStatusIsScratched
FROM ANALYSIS a
  LEFT JOIN SAMPLE s ON s.SAMPNO = a.SAMPNO
WHERE a.SAMPNO = @sampleId AND a.ACODE = @analysisId
";

        private string sqlCheckAnalysisReadyToInvalidate =>
$@"
SELECT
  CASE WHEN a.AVALDATE IS NULL OR a.AVALDATE < @MinValidDate THEN 0 ELSE 1 END AS AnalysisValDateIsCorrect
FROM ANALYSIS a
WHERE a.SAMPNO = @sampleId AND a.ACODE = @analysisId
";

        /// <summary>
        /// Returns a single flag: whether the analysis status is anything other than 0.
        /// </summary>
        private string sqlCheckAnalysisReadyToReorder =>
$@"
SELECT
  CASE WHEN a.ASTATUS <> 0 THEN 1 ELSE 0 END AS AnalysisStatusIsNotZero
FROM ANALYSIS a
WHERE a.SAMPNO = @sampleId AND a.ACODE = @analysisId
";

        /// <summary>
        /// Returns a single flag: whether the analysis status is anything other than 8, the value
        /// the scratch statement writes.
        /// </summary>
        private string sqlCheckAnalysisReadyToScratch =>
$@"
SELECT
  CASE WHEN a.ASTATUS <> 8 THEN 1 ELSE 0 END AS AnalysisStatusIsNotEight
FROM ANALYSIS a
WHERE a.SAMPNO = @sampleId AND a.ACODE = @analysisId
";

        private string sqlOperationValidate =>
$@"
UPDATE ANALYSIS SET AVALDATE = {QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle)}, AVALUSER = @UserName, AMODDATE = {QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle)}, AMODUSER = @UserName WHERE SAMPNO = @sampleId AND ACODE = @analysisId
";

        /// <summary>
        /// Clears the validation date and user, but still stamps the modification date and user.
        /// </summary>
        private string sqlOperationInvalidate =>
$@"
UPDATE ANALYSIS SET AVALDATE = NULL, AVALUSER = NULL, AMODDATE = {QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle)}, AMODUSER = @UserName WHERE SAMPNO = @sampleId AND ACODE = @analysisId
";

        /// <summary>
        /// Resets the analysis to status 0, clears its dates, analyst, validation and RLTSOURCE,
        /// and sets HSEC. It then deletes the matching RESULT, NTRLTS and REPLICATEGRAPHCONFIG
        /// rows. On Oracle the statements are joined with semicolons inside a BEGIN...END block so
        /// they run as one command; on SQL Server they run as a plain batch.
        /// </summary>
        private string sqlOperationReorder =>
$@"
{(IsOracle ? "BEGIN" : "")}
UPDATE ANALYSIS SET ASTATUS = 0, ASDATE = NULL, AEDATE = NULL, ANALYST = NULL, AVALDATE = NULL, AVALUSER = NULL, RLTSOURCE = NULL, AMODDATE = {QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle)}, AMODUSER = @UserName, HSEC = @Hsec WHERE SAMPNO = @sampleId AND ACODE = @analysisId{(IsOracle ? ";" : "")}
DELETE FROM RESULT WHERE SAMPNO = @sampleId AND ACODE = @analysisId{(IsOracle ? ";" : "")}
DELETE FROM NTRLTS WHERE SAMPNO = @sampleId AND ACODE = @analysisId{(IsOracle ? ";" : "")}
DELETE FROM REPLICATEGRAPHCONFIG WHERE SAMPNO = @sampleId AND ACODE = @analysisId{(IsOracle ? ";" : "")}
{(IsOracle ? "END;" : "")}
";

        /// <summary>
        /// Same reset and deletes as reorder, but sets status 8 and leaves HSEC untouched.
        /// </summary>
        private string sqlOperationScratch =>
$@"
{(IsOracle ? "BEGIN" : "")}
UPDATE ANALYSIS SET ASTATUS = 8, ASDATE = NULL, AEDATE = NULL, ANALYST = NULL, AVALDATE = NULL, AVALUSER = NULL, RLTSOURCE = NULL, AMODDATE = {QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle)}, AMODUSER = @UserName WHERE SAMPNO = @sampleId AND ACODE = @analysisId{(IsOracle ? ";" : "")}
DELETE FROM RESULT WHERE SAMPNO = @sampleId AND ACODE = @analysisId{(IsOracle ? ";" : "")}
DELETE FROM NTRLTS WHERE SAMPNO = @sampleId AND ACODE = @analysisId{(IsOracle ? ";" : "")}
DELETE FROM REPLICATEGRAPHCONFIG WHERE SAMPNO = @sampleId AND ACODE = @analysisId{(IsOracle ? ";" : "")}
{(IsOracle ? "END;" : "")}
";

        /// <summary>
        /// Dapper's QueryFirstAsync throws when no row matches, so a sample/analysis pair that does
        /// not exist ends in an exception rather than a null model.
        /// </summary>
        public async Task<AnalysisValidateCheckModel> OperationValidateCheckConditionsAsync(string sampleId, string analysisId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var conditions = await connection.QueryFirstAsync<AnalysisValidateCheckModel>(IsOracle ? sqlCheckAnalysisReadyToValidate.ConvertToOracle() : sqlCheckAnalysisReadyToValidate,
                    new { sampleId, analysisId, _applicationContext.UserId, ConfigurationConstants.MinValidDate });

                connection.Close();

                return conditions;
            }
        }

        /// <summary>
        /// Writes without checking any condition. The affected-row count is discarded, so a pair
        /// that matches nothing finishes without error.
        /// </summary>
        public async Task OperationValidateAsync(string sampleId, string analysisId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                await connection.ExecuteAsync(IsOracle ? sqlOperationValidate.ConvertToOracle() : sqlOperationValidate,
                    new { sampleId, analysisId, UserName = _applicationContext.UserName });

                connection.Close();
            }
        }

        /// <summary>
        /// Only the validation-date flag is read; the user id is not passed here.
        /// </summary>
        public async Task<AnalysisInvalidateCheckModel> OperationInvalidateCheckConditionsAsync(string sampleId, string analysisId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var conditions = await connection.QueryFirstAsync<AnalysisInvalidateCheckModel>(IsOracle ? sqlCheckAnalysisReadyToInvalidate.ConvertToOracle() : sqlCheckAnalysisReadyToInvalidate,
                    new { sampleId, analysisId, ConfigurationConstants.MinValidDate });

                connection.Close();

                return conditions;
            }
        }

        /// <summary>
        /// Like the validate operation, this does not check conditions and ignores how many rows
        /// changed.
        /// </summary>
        public async Task OperationInvalidateAsync(string sampleId, string analysisId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                await connection.ExecuteAsync(IsOracle ? sqlOperationInvalidate.ConvertToOracle() : sqlOperationInvalidate,
                    new { sampleId, analysisId, UserName = _applicationContext.UserName });

                connection.Close();
            }
        }

        /// <summary>
        /// Reads the status flag that callers use before requesting a reorder.
        /// </summary>
        public async Task<AnalysisReorderCheckModel> OperationReorderCheckConditionsAsync(string sampleId, string analysisId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var conditions = await connection.QueryFirstAsync<AnalysisReorderCheckModel>(IsOracle ? sqlCheckAnalysisReadyToReorder.ConvertToOracle() : sqlCheckAnalysisReadyToReorder,
                    new { sampleId, analysisId, UserId = _applicationContext.UserId });

                connection.Close();

                return conditions;
            }
        }

        public async Task OperationReorderAsync(string sampleId, string analysisId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                await connection.ExecuteAsync(IsOracle ? sqlOperationReorder.ConvertToOracle() : sqlOperationReorder,
                    new { sampleId, analysisId, UserName = _applicationContext.UserName, _applicationContext.Hsec });

                connection.Close();
            }
        }

        /// <summary>
        /// Reads the flag that tells whether the analysis is already in status 8.
        /// </summary>
        public async Task<AnalysisScratchCheckModel> OperationScratchCheckConditionsAsync(string sampleId, string analysisId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var conditions = await connection.QueryFirstAsync<AnalysisScratchCheckModel>(IsOracle ? sqlCheckAnalysisReadyToScratch.ConvertToOracle() : sqlCheckAnalysisReadyToScratch,
                    new { sampleId, analysisId, UserId = _applicationContext.UserId });

                connection.Close();

                return conditions;
            }
        }

        /// <summary>
        /// Runs the multi-statement scratch script, so on success both the analysis row and its
        /// dependent result rows are changed.
        /// </summary>
        public async Task OperationScratchAsync(string sampleId, string analysisId)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                await connection.ExecuteAsync(IsOracle ? sqlOperationScratch.ConvertToOracle() : sqlOperationScratch,
                    new { sampleId, analysisId, UserName = _applicationContext.UserName });

                connection.Close();
            }
        }

        public async Task OperationAssignInstrumentAsync(string sampleId, string analysisId, string instrumentCode)
        {
            var @params = new DynamicParameters();
            var query = new QUpdater(@params, IsOracle, "ANALYSIS", MergeType.Update);
            query.AddChange("ASSIGN_INST", instrumentCode);
            query.AddKey("SAMPNO", sampleId);
            query.AddKey("ACODE", analysisId);

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                await connection.ExecuteAsync(query.ToString(), @params);
            }
        }

        /// <summary>
        /// Same QUpdater pattern as the instrument assignment, writing the analyst initials to
        /// ASSIGN_ANL.
        /// </summary>
        public async Task OperationAssignAnalystAsync(string sampleId, string analysisId, string analystInitials)
        {
            var @params = new DynamicParameters();
            var query = new QUpdater(@params, IsOracle, "ANALYSIS", MergeType.Update);
            query.AddChange("ASSIGN_ANL", analystInitials);
            query.AddKey("SAMPNO", sampleId);
            query.AddKey("ACODE", analysisId);

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                await connection.ExecuteAsync(query.ToString(), @params);
            }
        }

        /// <summary>
        /// Same pattern, writing ADUEDATE. The due date is nullable and is passed to AddChange as
        /// given.
        /// </summary>
        public async Task OperationAssignDueDateAsync(string sampleId, string analysisId, DateTime? dueDate)
        {
            var @params = new DynamicParameters();
            var query = new QUpdater(@params, IsOracle, "ANALYSIS", MergeType.Update);
            query.AddChange("ADUEDATE", dueDate);
            query.AddKey("SAMPNO", sampleId);
            query.AddKey("ACODE", analysisId);

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                await connection.ExecuteAsync(query.ToString(), @params);
            }
        }

        #endregion

        #region BulkOperationValidateInvalidateReorderScratch

        /// <summary>
        /// Bulk form of the validate check. It adds SampleId and AnalysisCode so each row can be
        /// matched back to its input pair. It also adds assignment privileges, whether AREF is
        /// empty (NULLIF turns '' into NULL, so empty and null count the same), and three SYSMGR
        /// options that count as on only when SYSMGRBVAL = -1. The text ends at WHERE, so a
        /// condition on alias "a" must be appended.
        /// </summary>
        private string sqlCheckAnalysesReadyToValidate =>
        $@"
SELECT
  a.SAMPNO AS SampleId,
  a.ACODE AS AnalysisCode,
  CASE WHEN EXISTS (SELECT 1 FROM URESOURCE ur WHERE ur.URTYPE = 'PRIV' AND ur.URVALUE = 'ANALVALIDATE' AND ur.UNUMBER = @UserId) THEN 1 ELSE 0 END AS AnalysisValidatePriv,
  CASE WHEN {notValidatedSampleState} OR s.VALDATE IS NULL OR s.VALDATE < @MinValidDate THEN 1 ELSE 0 END AS SampleIsNotLocked,
  CASE WHEN a.ASTATUS <> 0 THEN 1 ELSE 0 END AS AnalysisStatusIsNotZero,
  CASE WHEN a.AVALDATE IS NULL OR a.AVALDATE < @MinValidDate THEN 0 ELSE 1 END AS AnalysisValDateIsCorrect,
  CASE WHEN a.ASTATUS = 8 THEN 1 ELSE 0 END AS AnalysisStatusIsScratched,
  CASE WHEN EXISTS (SELECT 1 FROM URESOURCE ur WHERE ur.URTYPE = 'PRIV' AND ur.URVALUE = 'ASSIGN_INST' AND ur.UNUMBER = @UserId) THEN 1 ELSE 0 END AS AssignInstrumentPriv,
  CASE WHEN EXISTS (SELECT 1 FROM URESOURCE ur WHERE ur.URTYPE = 'PRIV' AND ur.URVALUE = 'ASSIGN_DUEDATE' AND ur.UNUMBER = @UserId) THEN 1 ELSE 0 END AS AssignDueDatePriv,
  CASE WHEN EXISTS (SELECT 1 FROM URESOURCE ur WHERE ur.URTYPE = 'PRIV' AND ur.URVALUE = 'ASSIGN_ANALYST' AND ur.UNUMBER = @UserId) THEN 1 ELSE 0 END AS AssignAnalystPriv,
  CASE WHEN NULLIF(a.AREF, '') IS NULL THEN 1 ELSE 0 END AS MethodReferenceIsEmpty,
  CASE WHEN EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'ANALYST_BY_METHOD' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS AnalystByMethodEnabled,
  CASE WHEN EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'INSTRUMENT_BY_METHOD' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS InstrumentByMethodEnabled,
  CASE WHEN EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'METHOD_PESSIMISTIC' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS MethodPessimisticEnabled
FROM ANALYSIS a
  LEFT JOIN SAMPLE s ON s.SAMPNO = a.SAMPNO
WHERE
";

        /// <summary>
        /// The bulk statements end at WHERE and take their row condition from
        /// GenerateWhereStatement. They use CurrentDateInTimeZone for the date expression.
        /// </summary>
        private string SqlBulkOperationValidate =>
$@"
UPDATE ANALYSIS SET
    AVALDATE = {CurrentDateInTimeZone},
    AVALUSER = @UserName,
    AMODDATE = {CurrentDateInTimeZone},
    AMODUSER = @UserName
WHERE
";

        private string SqlBulkOperationInvalidate =>
$@"
UPDATE ANALYSIS SET
    AVALDATE = NULL,
    AVALUSER = NULL,
    AMODDATE = {CurrentDateInTimeZone},
    AMODUSER = @UserName
WHERE
";

        /// <summary>
        /// Bulk reorder only updates ANALYSIS. Unlike the single reorder script, it does not delete
        /// RESULT, NTRLTS or REPLICATEGRAPHCONFIG rows.
        /// </summary>
        private string SqlBulkOperationReorder =>
$@"
UPDATE ANALYSIS SET
    ASTATUS = 0,
    ASDATE = NULL,
    AEDATE = NULL,
    ANALYST = NULL,
    AVALDATE = NULL,
    AVALUSER = NULL,
    RLTSOURCE = NULL,
    AMODDATE = {CurrentDateInTimeZone},
    AMODUSER = @UserName,
    HSEC = @Hsec
WHERE
";

        private string SqlBulkOperationScratch =>
$@"
UPDATE ANALYSIS SET
    ASTATUS = 8,
    ASDATE = NULL,
    AEDATE = NULL,
    ANALYST = NULL,
    AVALDATE = NULL,
    AVALUSER = NULL,
    RLTSOURCE = NULL,
    AMODDATE = {CurrentDateInTimeZone},
    AMODUSER = @UserName
WHERE
";

        /// <summary>
        /// Returns an empty sequence without touching the database when no pairs are given.
        /// Otherwise it returns one row per matching analysis, so pairs with no row are simply
        /// absent and the result can be shorter than the input. Dapper opens and closes the
        /// connection itself because it is passed in closed.
        /// </summary>
        public async Task<IEnumerable<AnalysisValidateCheckModel>> OperationValidateCheckConditionsMultipleAsync(IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId)
        {
            if (sampleAnalysisId == null || !sampleAnalysisId.Any())
            {
                return Enumerable.Empty<AnalysisValidateCheckModel>();
            }

            var @params = new DynamicParameters();

            // The alias "a" matches the ANALYSIS alias in the check query, and the parameters for
            // the generated condition are placed in @params.
            var sql = sqlCheckAnalysesReadyToValidate + GenerateWhereStatement(@params, sampleAnalysisId, "a");

            // The shared values are added after the WHERE parameters, and both sets go to the same
            // query.
            @params.AddDynamicParams(new { UserId = _applicationContext.UserId, MinValidDate = ConfigurationConstants.MinValidDate });

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<AnalysisValidateCheckModel>(IsOracle ? sql.ConvertToOracle() : sql, @params);
            }
        }

        /// <summary>
        /// Does not execute anything. It appends the validate UPDATE to the QBulk batch and
        /// registers its parameters on the batch's shared DynamicParameters, so the statement runs
        /// when the batch does. A null or empty input adds nothing.
        /// </summary>
        public void BulkOperationValidate(QBulk qBulk, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId)
        {
            if (sampleAnalysisId == null || !sampleAnalysisId.Any())
            {
                return;
            }

            // A null alias is passed because the bulk UPDATE names ANALYSIS without an alias.
            var sql = SqlBulkOperationValidate + GenerateWhereStatement(qBulk.DynamicParameters, sampleAnalysisId, null);
            qBulk.Add(IsOracle ? sql.ConvertToOracle() : sql);

            qBulk.DynamicParameters.AddDynamicParams(new { UserName = _applicationContext.UserName });
        }

        #endregion
    }
}
