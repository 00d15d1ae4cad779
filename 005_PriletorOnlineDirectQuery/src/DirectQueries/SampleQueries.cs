/*
 * Reads, updates and deletes laboratory sample data through Dapper, with SQL that runs on both SQL
 * Server and Oracle. Most methods open a short-lived connection from the connection factory for
 * the connection info in the application context. They either pick ':' or '@' as the parameter
 * prefix or pass finished SQL through ConvertToOracle. Many read queries are narrowed by the
 * sample ownership expression from OwnershipsQGen, bound to the current user's id. Fixed queries
 * live in string fields or interpolated properties, while queries whose columns depend on input
 * are assembled with QBuilder and a DynamicParameters bag filled as the query is built. GetAsync
 * and GetSamplesAsync complete each sample through AppendFields on the same open connection, and
 * the multi-statement writes run inside a TransactionScope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.Constants;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Enums;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.SampleModels;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class SampleQueries : ISampleQueries
    {
        private readonly IConnectionFactory connectionFactory;
        /// <summary>
        /// Supplies mail lists; AppendFields uses the overload taking an open connection,
        /// GetSamplesAsync the one without.
        /// </summary>
        private readonly IMailQueries _mailQueries;
        /// <summary>
        /// Runs the QBulk batch that Delete builds.
        /// </summary>
        private readonly IQueryExecutor _queryExecutor;
        /// <summary>
        /// Supplies connection info, provider, time zone offset, user id, user name and Hsec to the
        /// query methods; it is null when the one-argument constructor was used.
        /// </summary>
        private readonly IApplicationContext applicationContext;

        /// <summary>
        /// Markers written into GetChangedUnchangedSampleIdsSql and replaced with provider-specific
        /// SQL in GetChangedUnchangedSampleIdsAsync.
        /// </summary>
        private const string DateRangeSubstitution = "<DateRangeSubstitution>";
        private const string OwnershipsSubstitution = "<OwnershipsSubstitution>";
        private readonly string insertSampleAnalysisDeptsSql = @"
INSERT INTO CIM_AggrSampleADept (Sampno, DepartmentId)
SELECT DISTINCT
    a.SAMPNO,
    d.Id
FROM
    ANALYSIS a
    LEFT JOIN CIM_Departments d ON a.ADEPT = d.Department
    LEFT JOIN CIM_AggrSampleADept ag ON a.SAMPNO = ag.Sampno AND (d.Id = ag.DepartmentId OR ag.DepartmentId IS NULL AND NULLIF(a.ADEPT, '') IS NULL)
WHERE
    (@dateFrom IS NULL AND (a.AMODDATE IS NULL OR a.AMODDATE <= @dateTo) OR a.AMODDATE > @dateFrom AND a.AMODDATE <= @dateTo)
    AND ag.Id IS NULL
";

        /// <summary>
        /// Deletes aggregate rows for which no ANALYSIS row of that sample still carries the stored
        /// department. A row with null DepartmentId survives while the sample has an analysis with
        /// blank or null ADEPT. Uses the SQL Server DELETE alias FROM join form.
        /// </summary>
        private readonly string cleanSampleAnalysisDeptSql = @"DELETE asad
FROM CIM_AggrSampleADept asad
LEFT JOIN CIM_Departments d ON asad.DepartmentId = d.Id
WHERE NOT EXISTS (SELECT a.SAMPNO, a.ADEPT FROM ANALYSIS a WHERE a.SAMPNO = asad.Sampno AND (d.Department = a.ADEPT OR NULLIF(a.ADEPT, '') IS NULL AND asad.DepartmentId IS NULL))";

        /// <summary>
        /// Same removal written as DELETE ... WHERE Id IN (subquery), because Oracle has no DELETE
        /// with a joined FROM clause. It is used as written, not passed through ConvertToOracle.
        /// </summary>
        private readonly string cleanSampleAnalysisDeptOracle = @"
DELETE from CIM_AggrSampleADept
WHERE Id IN (
    SELECT asad.Id
    FROM CIM_AggrSampleADept asad
    LEFT JOIN CIM_Departments d ON asad.DepartmentId = d.Id
    WHERE NOT EXISTS (SELECT a.SAMPNO, a.ADEPT FROM ANALYSIS a WHERE a.SAMPNO = asad.Sampno AND (d.Department = a.ADEPT OR NULLIF(a.ADEPT, '') IS NULL AND asad.DepartmentId IS NULL))
)
";

        /// <summary>
        /// {0} receives the WHERE clause built in GetSampleStatusHistory.
        /// </summary>
        private readonly string sqlGetSampleStatusHistory = @"SELECT Id, SampleId, CurrentState, ChangedOn FROM CIM_SampleLog {0}";
 
        /// <summary>
        ///     Used to configure connection wth DAPPER library.
        /// </summary>
        /// <param name="connectionFactory">Database connection factory.</param>
        public SampleQueries(IConnectionFactory connectionFactory)
        {
            // Only connectionFactory is set here; applicationContext, _mailQueries and
            // _queryExecutor stay null. On an instance built this way only
            // UpdateSampleAnalysisDepts, which takes its ConnectionInfo as an argument, can run.
            this.connectionFactory = connectionFactory;
        }

        public SampleQueries(
            IConnectionFactory connectionFactory, 
            IApplicationContext applicationContext, 
            IMailQueries mailQueries, 
            IQueryExecutor queryExecutor
            )
        {
            // Sets every dependency the context-based query methods, the mail lookups and the bulk
            // delete need.
            this.connectionFactory = connectionFactory;
            this.applicationContext = applicationContext;
            this._mailQueries = mailQueries;
            this._queryExecutor = queryExecutor;
        }

        public Task UpdateSampleAnalysisStatuses(string sampNo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Keeps CIM_AggrSampleADept, the sample-to-department table derived from ANALYSIS, in
        /// step. With no lastUpdateDate it empties the table and reloads every analysis modified up
        /// to updateDate. With one, it adds pairs from analyses modified after lastUpdateDate and
        /// up to updateDate, then removes pairs no longer backed by ANALYSIS. Example:
        /// lastUpdateDate 10:00 and updateDate 11:00 picks an analysis modified at 10:30 but not
        /// one modified at 10:00.
        /// </summary>
        public void UpdateSampleAnalysisDepts(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            // Truncate, insert and cleanup share one ReadCommitted scope with a 30-minute timeout.
            // The connection is opened inside the scope so that it enlists in it.
            using (var tran = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 30, 0) }, TransactionScopeAsyncFlowOption.Enabled))
            {
                using (var connection = connectionFactory.GetConnection(connectionInfo))
                {
                    connection.Open();

                    if (!lastUpdateDate.HasValue)
                    {
                        // Full rebuild: starting from an empty table lets the insert reload
                        // everything, so no cleanup is needed afterwards.
                        connection.Execute("TRUNCATE TABLE CIM_AggrSampleADept");
                    }

                    var isOracle = connectionInfo.Provider == DbProvider.Oracle;
                    // The shared insert text is adapted by ConvertToOracle for Oracle connections.
                    var finalSql = isOracle ? insertSampleAnalysisDeptsSql.ConvertToOracle() : insertSampleAnalysisDeptsSql;

                    // A null lastUpdateDate binds @dateFrom to NULL, which selects the full-reload
                    // branch of the WHERE clause.
                    connection.Execute(finalSql, new { dateFrom = lastUpdateDate, dateTo = updateDate });
                    
                    if (lastUpdateDate.HasValue)
                    {
                        // Cleanup runs only on incremental passes, because the insert can add
                        // pairs but cannot drop those whose analyses lost or changed their
                        // department since the last run.
                        CleanSampleAnalysisDepts(connection, isOracle);
                    }
                }
                // Without Complete the scope is rolled back when it is disposed.
                tran.Complete();
            }
        }

        /// <summary>
        /// Picks the provider's delete text and runs it on the caller's open connection, so it
        /// executes inside the caller's transaction scope.
        /// </summary>
        private void CleanSampleAnalysisDepts(IDbConnection connection, bool isOracle)
        {
            var finalSql = isOracle ? cleanSampleAnalysisDeptOracle : cleanSampleAnalysisDeptSql;
            connection.Execute(finalSql);
        }

        /// <summary>
        /// Writes the given field values to one sample. Without a mapper, keys are read as web
        /// names and mapped to column names through SampleMapping.Map. SampleQueryGenerator fills
        /// parameters while building the statement, and also receives Hsec, user name, provider and
        /// time zone offset.
        /// </summary>
        public async Task UpdateAsync(string sampNo, IDictionary<string, object> fieldValues = null, FieldMapping<SampleField> mapper = null)
        {
            var parameters = new DynamicParameters();
            var sampleMapping = mapper ?? new FieldMapping<SampleField>(FieldMapType.WebName, FieldMapType.ColumnName, SampleMapping.Map);

            var sqlUpdt = SampleQueryGenerator.GenerateUpdateScript(parameters, sampNo, fieldValues,
                applicationContext.Hsec, applicationContext.UserName, applicationContext.ConnectionInfo.IsOracle, applicationContext.ConnectionInfo.TimeZoneInMinutes, sampleMapping);

            // An empty script means there is nothing to update, so no connection is opened.
            if (!string.IsNullOrEmpty(sqlUpdt))
            {
                using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
                {
                    connection.Open();
                    await connection.ExecuteAsync(sqlUpdt, parameters);
                }
            }
        }

        /// <summary>
        /// Evaluated on each access, so the interpolated query properties below are rebuilt with
        /// the provider of the current context.
        /// </summary>
        private bool IsOracle => applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;
        /// <summary>
        /// Dapper parameter prefix: ':' for Oracle, '@' otherwise.
        /// </summary>
        private string DapperParamIdentifier => IsOracle ? ":" : "@";

        /// <summary>
        /// Loads one sample with the photo and active flag of its login user and of its collector,
        /// plus its comment, replicate flag, collection group and latest analysis time. The LEFT
        /// JOIN to ANALYSIS feeds the ownership filter, which takes aliases s and a, and can repeat
        /// the sample once per analysis; GetAsync keeps only the first row. HasReplicates is 1 when
        /// any RESULT row has REPLNUM above 0. IsLogBatchExists is 1 when LOGBATCH names a
        /// GROUPHEADER GRPID.
        /// </summary>
        private string sqlSample => $@"
SELECT 
  s.SAMPNO AS SampNo,
  s.LOGBATCH AS LogBatch,
  s.LOCCODE AS LocationCode,
  s.LOCDESCR AS LocationDescription,
  s.COLDATE AS Collected,
  s.SUBDATE AS Submitted,
  s.MODDATE AS Modified,
  s.DUEDATE AS DueDate,
  s.PONUMBER AS PONumber,
  s.PROJECT AS Project,
  s.PRICELIST AS PriceList,
  s.DCOPY AS DCopy,
  s.DOVAL AS DOVal,
  s.DOINV AS DOInv,
  s.LOGUSER AS LoginUser,
  s.OWNER AS Owner,
  s.SREADOWNER AS SReadOwner,
  ue.DefaultPhoto AS DefaultLoginUserPhoto,
  up.Path AS ImageLink,
  CASE WHEN uh.CURRENT_STATE = 'ACTIVE' THEN 1 ELSE 0 END AS LoginUserCurrentStateIsActive,
  s.SAMPCOL AS SampleCollector,
  ue1.DefaultPhoto AS DefaultSampleCollectorPhoto,
  up1.Path AS SampleCollectorImageLink,
  CASE WHEN uh1.CURRENT_STATE = 'ACTIVE' THEN 1 ELSE 0 END AS SampleCollectorCurrentStateIsActive,
  loc.COMMENTTEXT as ""Comment"",
  s.CURRENT_STATE AS CurrentState,
  CASE WHEN EXISTS (SELECT 1 FROM RESULT WHERE SAMPNO = s.SAMPNO AND REPLNUM > 0) THEN 1 ELSE 0 END AS HasReplicates,
  s.LATITUDEEXPECTED AS LatitudeExpected,
  s.LATITUDEREAL AS LatitudeReal,
  s.LONGITUDEEXPECTED AS LongitudeExpected,
  s.LONGITUDEREAL AS LongitudeReal,
  cgs.CollectionGroupId,
  cg.Name AS CollectionGroupName,
  s.SIGNUSER as SignUser,
  s.SIGNDATE as SignDate,
  s.SIGNREASON as SignReason,
  --s.SSTATUS as SampleOwnStatus,
  CASE WHEN EXISTS (SELECT 1 FROM GROUPHEADER WHERE GRPID = s.LOGBATCH) THEN 1 ELSE 0 END AS IsLogBatchExists,
  s.Address as SampleAddress,
  s.AddressReal as SampleAddressReal,
  CASE WHEN s.IsReviewed>0 then 1 else 0 END As IsReviewed,
  s.DEPARTMENT AS Department,
  s.SPRIORITY as Spriority,
  s.NUMBEROFLABELS as NumberOfLabels,
  s.CUSTOMER as customer,
  (SELECT MAX(ASDATE) FROM ANALYSIS a WHERE a.SAMPNO = s.SAMPNO) AS Anldonetime,
  s.DEPARTMENT AS Department,
  s.LABRELEASETIME as LabReleaseTime,
  s.PRODUCTOKTIME as ProdOkTime,
  s.VALDATE as ValidateDate,
  s.OKTOCOLLECT as OkToCollect
FROM SAMPLE s
  LEFT JOIN ANALYSIS a ON s.SAMPNO = a.SAMPNO
  LEFT JOIN USERHEAD uh ON uh.INITIALS = s.LOGUSER
  LEFT JOIN CIM_UserExtensions ue ON uh.UNUMBER = ue.Id
  LEFT JOIN CIM_Uploads up ON ue.UploadId = up.Id
  LEFT JOIN USERHEAD uh1 ON uh1.INITIALS = s.SAMPCOL
  LEFT JOIN CIM_UserExtensions ue1 ON uh1.UNUMBER = ue1.Id
  LEFT JOIN CIM_Uploads up1 ON ue1.UploadId = up1.Id
  LEFT JOIN LABOBJCOMMENTS loc ON OBJTYPE = 'SAMPLE' AND OBJID = {DapperParamIdentifier}id
  LEFT JOIN CIM_CollectionGroupSamples cgs ON s.SAMPNO = cgs.SampNo
  LEFT JOIN CIM_CollectionGroups cg ON cgs.CollectionGroupId = cg.Id
WHERE
   s.SAMPNO = {DapperParamIdentifier}id 
  AND
  (
{OwnershipsQGen.GetSmpOwnSql("s", "a", DapperParamIdentifier + "UserId")}
  )
";

        /// <summary>
        /// Loads several samples by id; Dapper expands the list bound to ids into an IN list.
        /// DISTINCT collapses the rows repeated by the ANALYSIS join, which is there for the
        /// ownership filter. REPDATE and COLDUEDATE values earlier than MinValidDate come back as
        /// NULL. Only comment number 1 is joined, and SignUserInitials comes from the USERHEAD row
        /// whose UNUMBER equals SIGNUSER.
        /// </summary>
        private string sqlLoginSamples => $@"SELECT distinct
  s.SAMPNO AS SampNo,
  s.LOGBATCH AS LogBatch,
  s.LOCCODE AS LocationCode,
  s.LOCDESCR AS LocationDescription,
  s.BILLRATE as BillRate,
  s.DOSPEC as DoSpec,
  s.COLDATE AS Collected,
  s.ADDRESSREAL as AddressReal,
  s.ADDRESS as Address,
  s.INVADD1 as InvAdd1,
  s.INVADD2 as InvAdd2,
  s.INVADD3 as InvAdd3,
  s.INVADD4 as InvAdd4,
  s.INVADD5 as InvAdd5,
  s.SIGNDATE as SignDate,
  s.SIGNUSER as SignUser,
  uh2.INITIALS as SignUserInitials,
  s.REPORT as Report,
  CASE WHEN s.REPDATE < {DapperParamIdentifier}MinValidDate THEN NULL ELSE s.REPDATE END AS RepDate,
  s.REPCOPIES as RepCopies,
  s.REPNAME as RepName, 
  s.SUBDATE AS Submitted,
  s.MODDATE AS Modified,
  s.DUEDATE AS DueDate,
  s.PONUMBER AS PONumber,
  s.PROJECT AS Project,
  s.PRICELIST AS PriceList,
  s.DCOPY AS DCopy,
  s.DOVAL AS DOVal,
  s.DOINV AS DOInv,
  s.LOGUSER AS LoginUser,
  s.OWNER AS Owner,
  s.SREADOWNER AS SReadOwner,
  ue.DefaultPhoto AS DefaultLoginUserPhoto,
  up.Path AS ImageLink,
  CASE WHEN uh.CURRENT_STATE = 'ACTIVE' THEN 1 ELSE 0 END AS LoginUserCurrentStateIsActive,
  s.SAMPCOL AS SampleCollector,
  ue1.DefaultPhoto AS DefaultSampleCollectorPhoto,
  up1.Path AS SampleCollectorImageLink,
  CASE WHEN uh1.CURRENT_STATE = 'ACTIVE' THEN 1 ELSE 0 END AS SampleCollectorCurrentStateIsActive,
  loc.COMMENTTEXT as ""Comment"",
  s.CURRENT_STATE AS CurrentState,
  CASE WHEN EXISTS(SELECT 1 FROM RESULT WHERE SAMPNO = s.SAMPNO AND REPLNUM > 0) THEN 1 ELSE 0 END AS HasReplicates,
  s.LATITUDEEXPECTED AS LatitudeExpected,
  s.LATITUDEREAL AS LatitudeReal,
  s.LONGITUDEEXPECTED AS LongitudeExpected,
  s.LONGITUDEREAL AS LongitudeReal,
  s.REPADD1 as RepAdd1,
  s.REPADD2 as RepAdd2,
  s.REPADD3 as RepAdd3,
  s.REPADD4 as RepAdd4,
  s.REPADD5 as RepAdd5,
  s.INVNAME as InvName,
  s.SIGNREASON as SignReason,
  CASE WHEN s.COLDUEDATE < {DapperParamIdentifier}MinValidDate THEN NULL ELSE s.COLDUEDATE END AS ColDueDate,
  s.REQTIME as ReqTime,
  s.RDUEDATE as RDueDate,
  s.CUSTOMER as Customer,
  s.SPRIORITY as SPriority,
  s.NUMBEROFLABELS as Numberoflabels
FROM SAMPLE s
  LEFT JOIN ANALYSIS a ON s.SAMPNO = a.SAMPNO
  LEFT JOIN USERHEAD uh ON uh.INITIALS = s.LOGUSER
  LEFT JOIN CIM_UserExtensions ue ON uh.UNUMBER = ue.Id
  LEFT JOIN CIM_Uploads up ON ue.UploadId = up.Id
  LEFT JOIN USERHEAD uh1 ON uh1.INITIALS = s.SAMPCOL
  LEFT JOIN CIM_UserExtensions ue1 ON uh1.UNUMBER = ue1.Id
  LEFT JOIN CIM_Uploads up1 ON ue1.UploadId = up1.Id
  LEFT JOIN (SELECT * FROM LABOBJCOMMENTS WHERE COMMENTNUMB=1) loc ON loc.OBJTYPE = 'SAMPLE' AND loc.OBJID = s.SAMPNO
  LEFT JOIN CIM_CollectionGroupSamples cgs ON s.SAMPNO = cgs.SampNo
  LEFT JOIN USERHEAD uh2 ON s.SIGNUSER = uh2.UNUMBER
WHERE
   s.SAMPNO IN  {DapperParamIdentifier}ids
  AND
  (
{OwnershipsQGen.GetSmpOwnSql("s", "a", DapperParamIdentifier + "UserId")}
  )
";
        /// <summary>
        /// Returns the whole SUSERFLDS row of one sample, which AppendFields reads untyped as a
        /// column-to-value map.
        /// </summary>
        private string sqlUserFields => $@"SELECT * FROM SUSERFLDS sf WHERE sf.SAMPNO = {DapperParamIdentifier}id";

        /// <summary>
        /// Metadata of the SUSERFLDS user fields placed on the sample details page, with the page
        /// name matched regardless of case. AppendFields hands it to UserFieldConverter.
        /// </summary>
        private string sqlUserFieldsNames => $@"
SELECT
    f.COLUMNNAME as ColumnName,
    f.FIELDNAME as FieldName,
    f.DATALENGTH as DataLength,
    f.DATATYPE as DataType,
    f.DISPLAYMODE as DisplayMode,
    f.IsNullable
FROM
    CIM_Fields f
    JOIN CIM_PageFields pf ON f.Id = pf.FieldId
    JOIN CIM_Pages p ON pf.PageId = p.Id
WHERE
    UPPER(p.NAME) = UPPER('{CustomizablePage.TemplateSampleDetails.GetTitle()}')
    AND UPPER(f.TABLENAME) = 'SUSERFLDS'
    AND f.ISUSERFIELD = 1
";

        /// <summary>
        /// Names of the QA/QC batches whose BATSAMPS rows list the sample and that have a BATHEAD
        /// header.
        /// </summary>
        private string sqlQaQcBatches => $@"SELECT bs.BATNAME FROM BATSAMPS bs INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME WHERE bs.BSAMPNO = {DapperParamIdentifier}id";

        /// <summary>
        /// Returns the sample with its extra fields, or null when it does not exist or the
        /// ownership filter hides it from the user.
        /// </summary>
        public async Task<SampleOutputModel> GetAsync(string id)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                // @UserId is a plain C# identifier here, so Dapper binds it as UserId, the name
                // used by the ownership SQL.
                var data = await connection.QueryAsync<SampleOutputModel>(sqlSample, new { id, @UserId = applicationContext.UserId });
                var analysis = data.FirstOrDefault();
                if (analysis != null)
                {
                    // The extra queries run on this same open connection before it is closed.
                    await AppendFields(connection, analysis);
                }
                connection.Close();
                return analysis;
            }
        }

        /// <summary>
        /// Adds user fields, mail list, special fields and QA/QC batch names to a loaded sample,
        /// running every query on the caller's open connection.
        /// </summary>
        private async Task AppendFields(IDbConnection connection, SampleOutputModel result)
        {
            var userFieldsResult = await connection.QueryAsync(sqlUserFields, new { id = result.SampNo });
            // A sample with no SUSERFLDS row gets an empty map instead of null. The
            // case-insensitive copy lets the key checks below ignore column casing, and Normalize
            // receives the connection's time zone offset in minutes.
            var userFields = new Dictionary<string, object>((IDictionary<string,object>) userFieldsResult.FirstOrDefault() ?? new Dictionary<string, object>(), StringComparer.InvariantCultureIgnoreCase)
                .Normalize(applicationContext.ConnectionInfo.TimeZoneInMinutes);

            var userFieldsNames = await connection.QueryAsync<FieldModel>(sqlUserFieldsNames);

            // Drops the SAMPNO key and the columns in ExplorerColumnsExcluded. UserFieldConverter
            // then pairs each remaining value with its metadata.
            var userFieldsWithLength = userFields
                .Where(x => x.Key.ToLower() != "sampno" && !Utils.Constants.ExplorerColumnsExcluded.Contains(x.Key.ToLower()))
                .Select(x => UserFieldConverter.ToSampleUserField(x.Key, x.Value, userFieldsNames)).ToList();

            var mailList = await _mailQueries.GetAsync(connection, result.SampNo, EntityType.Sample.GetTitle());

            // Narrows the generic special-field SQL for SAMPLE to this object and orders it by
            // field number; the parameter prefix is chosen here from IsOracle.
            var specQuery = SpecialFieldsQueries.GetSpecFieldsSql(nameof(ExplorerTable.Sample).ToUpper())
                            + $" AND OBJID = {(applicationContext.ConnectionInfo.IsOracle ? ":" : "@")}objectId ORDER BY ls.FIELDNUM";
            var specFields = await connection.QueryAsync<SpecFieldModel>(specQuery, new { @objectId = result.SampNo });
            var qaTicketRespons = await connection.QueryAsync<string>(sqlQaQcBatches, new { id = result.SampNo });

            result.MailList = mailList;
            result.UserFields = userFieldsWithLength;
            result.SpecFields = specFields;
            // Batch names are returned in ascending order.
            result.QaQcBatches = qaTicketRespons?.OrderBy(x => x);
        }

        /// <summary>
        /// Loads several samples and completes them one at a time on one connection. A missing or
        /// hidden id is simply absent, and no match yields an empty list rather than null.
        /// </summary>
        public async Task<IEnumerable<SampleLoginOutputModel>> GetSamplesAsync(IEnumerable<string> ids)
        {
            var result = new List<SampleLoginOutputModel>();

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                // MinValidDate feeds the CASE expressions that blank out older REPDATE and
                // COLDUEDATE values.
                var data = await connection.QueryAsync<SampleLoginOutputModel>(sqlLoginSamples, new { ids, @UserId = applicationContext.UserId, @MinValidDate = ConfigurationConstants.MinValidDate });

                if (data != null && data.Any())
                {
                    foreach (var sample in data.ToArray())
                    {
                        await AppendFields(connection, sample);

                        // Replaces the mail list set by AppendFields, this time through the
                        // overload that takes no connection.
                        sample.MailList = await _mailQueries.GetAsync(sample.SampNo, EntityType.Sample.GetTitle());

                        result.Add(sample);
                    }
                }

                connection.Close();
            }

            return result;
        }

        /// <summary>
        /// Returns one row of the user's rights on a sample. t1 gathers the user's roles from group
        /// membership and from direct assignment. t2 keeps the highest AccessTypeId per interface
        /// item, and t3 limits that to the four sample and analysis items. t4 spreads each item
        /// into its own column, and t5 takes MAX per column to give one row. The LEFT JOIN to
        /// SAMPLE keeps that row even for an unknown id, with SampleExists 0. SYSMGR flags count as
        /// on when SYSMGRBVAL is -1.
        /// </summary>
        private string sqlSamplePermissions => $@"
SELECT
  t5.*,
  CASE WHEN s.SAMPNO IS NOT NULL THEN 1 ELSE 0 END AS SampleExists,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_ACTIVE') AS SampleOwnershipActive,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') AS SampleOwnershipPessimistic,
  CASE WHEN 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSuperOwner,
  CASE WHEN s.OWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSampleOwner,
  CASE WHEN s.SREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSampleReadOwner,
  CASE WHEN (NULLIF(RTRIM(s.OWNER), '') IS NULL AND NULLIF(RTRIM(s.SREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') = 0) THEN 1 ELSE 0 END AS UserIsSampleOptimisticOwner,
  CASE WHEN EXISTS (SELECT 1 FROM ANALYSIS a WHERE a.SAMPNO = s.SAMPNO AND
    ((SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = -1 AND
      ((a.ACODE IS NOT NULL AND NULLIF(RTRIM(a.AOWNER), '') IS NULL AND NULLIF(RTRIM(a.AREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0)
      OR a.AOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
      OR a.AREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    ))) THEN 1 ELSE 0 END AS UserIsAnalysisReadOwner
FROM
(
  SELECT
    MAX(t4.RoleSampleRead) AS RoleSampleRead,
    MAX(t4.RoleSampleEdit) AS RoleSampleEdit,
    MAX(t4.RoleAnalysisRead) AS RoleAnalysisRead,
    MAX(t4.RoleAnalysisEdit) AS RoleAnalysisEdit
  FROM
  (
    SELECT
      CASE WHEN t3.Name = '{UserInterfaceItems.SamplesDetails.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleSampleRead,
      CASE WHEN t3.Name = '{UserInterfaceItems.SamplesEdit.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleSampleEdit,
      CASE WHEN t3.Name = '{UserInterfaceItems.AnalysesDetails.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleAnalysisRead,
      CASE WHEN t3.Name = '{UserInterfaceItems.AnalysesEdit.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleAnalysisEdit
    FROM
    (
      SELECT uii.Id, uii.Name, uii.ParentId, uii.UserInterfaceItemTypeId, t2.AccessTypeId FROM
      (
        SELECT p.UserInterfaceItemId, max(p.AccessTypeId) as AccessTypeId FROM
        (
          SELECT ug.UserId, gr.RoleId FROM CIM_UserGroups ug
            LEFT JOIN CIM_GroupRoles gr ON ug.GroupName = gr.GroupName
          WHERE ug.UserId = @UserId
          UNION
          SELECT ur.UserId, ur.RoleId FROM CIM_UserRoles ur WHERE ur.UserId = @UserId
        ) t1
          LEFT JOIN CIM_Permissions p ON t1.RoleId = p.RoleId
        GROUP BY p.UserInterfaceItemId
      ) t2
        LEFT JOIN CIM_UserInterfaceItems uii ON uii.Id = t2.UserInterfaceItemId
      WHERE
        uii.Name = '{UserInterfaceItems.SamplesDetails.GetTitle()}'
        OR uii.Name = '{UserInterfaceItems.SamplesEdit.GetTitle()}'
        OR uii.Name = '{UserInterfaceItems.AnalysesDetails.GetTitle()}'
        OR uii.Name = '{UserInterfaceItems.AnalysesEdit.GetTitle()}'
    ) t3
  ) t4
) t5
  LEFT JOIN SAMPLE s ON s.SAMPNO = @sampleId
";

        /// <summary>
        /// UserIsSampleOwner and UserIsSampleReadOwner are 1 when OWNER or SREADOWNER names a group
        /// of the user. UserIsSampleOptimisticOwner is 1 when both are blank and pessimistic sample
        /// ownership is off. UserIsAnalysisReadOwner is 1 when analysis ownership is on and some
        /// analysis of the sample is either unowned under non-pessimistic mode or owned or
        /// read-owned by one of the user's groups.
        /// </summary>
        public async Task<SamplePermissionsModel> GetSamplePermissionsAsync(string sampleId)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                // The text uses '@' parameters and SQL Server syntax, so Oracle connections
                // receive it through ConvertToOracle.
                var query = IsOracle ? sqlSamplePermissions.ConvertToOracle() : sqlSamplePermissions;
                var data = await connection.QueryAsync<SamplePermissionsModel>(query, new { sampleId, @UserId = applicationContext.UserId, @UserName = applicationContext.UserName });
                var result = data.FirstOrDefault();
                connection.Close();
                return result;
            }
        }
        private string sqlSamplesPermissions => $@"
SELECT
  s.SAMPNO AS SampleId,
  t5.*,
  CASE WHEN s.SAMPNO IS NOT NULL THEN 1 ELSE 0 END AS SampleExists,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_ACTIVE') AS SampleOwnershipActive,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') AS SampleOwnershipPessimistic,
  CASE WHEN 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSuperOwner,
  CASE WHEN s.OWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSampleOwner,
  CASE WHEN s.SREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSampleReadOwner,
  CASE WHEN (NULLIF(RTRIM(s.OWNER), '') IS NULL AND NULLIF(RTRIM(s.SREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') = 0) THEN 1 ELSE 0 END AS UserIsSampleOptimisticOwner,
  CASE WHEN
    (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') = -1 AND
    EXISTS (SELECT 1 FROM ANALYSIS a WHERE a.SAMPNO = s.SAMPNO AND (
      a.ACODE IS NOT NULL AND NULLIF(RTRIM(a.AOWNER), '') IS NULL AND NULLIF(RTRIM(a.AREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0
      OR a.AOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
      OR a.AREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId)
    )) THEN 1 ELSE 0 END AS UserIsAnalysisReadOwner
FROM
(
  SELECT
    MAX(t4.RoleSampleRead) AS RoleSampleRead,
    MAX(t4.RoleSampleEdit) AS RoleSampleEdit,
    MAX(t4.RoleAnalysisRead) AS RoleAnalysisRead,
    MAX(t4.RoleAnalysisEdit) AS RoleAnalysisEdit
  FROM
  (
    SELECT
      CASE WHEN t3.Name = '{UserInterfaceItems.SamplesDetails.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleSampleRead,
      CASE WHEN t3.Name = '{UserInterfaceItems.SamplesEdit.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleSampleEdit,
      CASE WHEN t3.Name = '{UserInterfaceItems.AnalysesDetails.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleAnalysisRead,
      CASE WHEN t3.Name = '{UserInterfaceItems.AnalysesEdit.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleAnalysisEdit
    FROM
    (
      SELECT uii.Id, uii.Name, uii.ParentId, uii.UserInterfaceItemTypeId, t2.AccessTypeId FROM
      (
        SELECT p.UserInterfaceItemId, max(p.AccessTypeId) as AccessTypeId FROM
        (
          SELECT ug.UserId, gr.RoleId FROM CIM_UserGroups ug
            LEFT JOIN CIM_GroupRoles gr ON ug.GroupName = gr.GroupName
          WHERE ug.UserId = @UserId
          UNION
          SELECT ur.UserId, ur.RoleId FROM CIM_UserRoles ur WHERE ur.UserId = @UserId
        ) t1
          LEFT JOIN CIM_Permissions p ON t1.RoleId = p.RoleId
        GROUP BY p.UserInterfaceItemId
      ) t2
        LEFT JOIN CIM_UserInterfaceItems uii ON uii.Id = t2.UserInterfaceItemId
      WHERE
        uii.Name = '{UserInterfaceItems.SamplesDetails.GetTitle()}'
        OR uii.Name = '{UserInterfaceItems.SamplesEdit.GetTitle()}'
        OR uii.Name = '{UserInterfaceItems.AnalysesDetails.GetTitle()}'
        OR uii.Name = '{UserInterfaceItems.AnalysesEdit.GetTitle()}'
    ) t3
  ) t4
) t5
  LEFT JOIN SAMPLE s ON s.SAMPNO IN @sampleIds
";

        public async Task<IEnumerable<SamplePermissionsModel>> GetSamplesPermissionsAsync(IEnumerable<string> sampleIds)
        {
            // Empty input returns at once, without opening a connection or binding an empty list
            // to IN.
            if (!sampleIds.Any())
            {
                return Enumerable.Empty<SamplePermissionsModel>();
            }
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                var query = IsOracle ? sqlSamplesPermissions.ConvertToOracle() : sqlSamplesPermissions;
                var data = await connection.QueryAsync<SamplePermissionsModel>(query, new { sampleIds, @UserId = applicationContext.UserId, @UserName = applicationContext.UserName });
                connection.Close();
                return data;
            }
        }
        /// <summary>
        /// Reads the stored values of the fields a caller is about to change, plus PSSTATUS and
        /// MODDATE, for one sample the user may see. Names that are not titles of a
        /// SampleEditableField are ignored. The Comment field comes from LABOBJCOMMENTS joined on
        /// OBJID. Every other field is the SAMPLE column named by GetTitle2, aliased by GetTitle.
        /// </summary>
        public async Task<IDictionary<string, object>> GetOriginAsync(string id, IEnumerable<string> changedFieldNames)
        {
            var parameters = new DynamicParameters();
            var queryBuilder = new QBuilder(parameters, IsOracle);
            var sampleSrc = queryBuilder.AddSource(ExplorerTable.Sample.GetTitle(), SampleMapping.TablePrefix);

            // The inner join to ANALYSIS supplies the alias the ownership expression expects, so a
            // sample with no analyses returns no row.
            queryBuilder.AddSource(QJoin.Inner, ExplorerTable.Analysis.GetTitle(), AnalysisMapping.TablePrefix, $"{SampleMapping.TablePrefix}.SAMPNO = {AnalysisMapping.TablePrefix}.SAMPNO");

            if (changedFieldNames != null)
            {
                foreach (var changedFieldName in changedFieldNames)
                {
                    if (EnumUtils.TryGetByTitle(changedFieldName, out SampleEditableField editableEnum))
                    {
                        if (editableEnum == SampleEditableField.Comment)
                        {
                            var commentsLabsObjSrc = queryBuilder.AddSource(QJoin.Inner, ExplorerTable.LabObjComments.GetTitle(), "c", $"{SampleMapping.TablePrefix}.SAMPNO = c.OBJID");
                            // Quoting keeps the alias spelled exactly as the title, instead of
                            // letting the database fold its case.
                            commentsLabsObjSrc.GetField(editableEnum.GetTitle2(), $"\"{editableEnum.GetTitle()}\"").Select();
                            var objTypeColumn = commentsLabsObjSrc.GetField("OBJTYPE");
                            // Adds a condition group on OBJTYPE, joined to the other filters
                            // through QJumper.And, holding one equality to LabObjType.Sample and
                            // one IS NULL test.
                            var conditionGroup = queryBuilder.GetFilter().AddFilter(QJumper.And);
                            conditionGroup.AddEqual(objTypeColumn, LabObjType.Sample);
                            conditionGroup.AddIsNull(objTypeColumn);
                        }
                        else
                        {
                            sampleSrc.GetField(editableEnum.GetTitle2(), editableEnum.GetTitle()).Select();
                        }
                    }
                }
            }

            // Read whatever fields changed, so the caller always gets the sample's status and
            // modification time.
            sampleSrc.GetField("PSSTATUS").Select();
            sampleSrc.GetField("MODDATE").Select();

            queryBuilder.GetFilter().AddEqual(sampleSrc.GetField(SampleMapping.Map[SampleField.Sampno].ColumnName), id);
            queryBuilder.GetFilter().AddExpression(OwnershipsQGen.GetSmpOwnSql(SampleMapping.TablePrefix, AnalysisMapping.TablePrefix, "@UserId"));

            // The ownership text names @UserId, so the value goes into the same DynamicParameters
            // the builder filled.
            parameters.Add("@UserId", applicationContext.UserId);

            var query = queryBuilder.ToString();
            query = IsOracle ? query.ConvertToOracle() : query;

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                var sample = await connection.QueryAsync(query, parameters);
                connection.Close();
                // Only the first row is used, because the ANALYSIS join can return one row per
                // analysis.
                var normalized = ((IDictionary<string, object>)sample.FirstOrDefault()).Normalize(applicationContext.ConnectionInfo.TimeZoneInMinutes);
                // Returns null when Normalize yields null; otherwise returns a case-insensitive
                // copy.
                return normalized == null ? null : new Dictionary<string, object>(normalized, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        public async Task<IDictionary<string, object>> GetSampleValuesForSpecifiedFields(string sampleId, IEnumerable<SampleField> fields = null, bool includeReadonlySamples = true)
        {
            // Single-id form of the overload below; it returns null when the sample is absent or
            // hidden.
            var res = await GetSampleValuesForSpecifiedFields(new[] { sampleId }, fields, includeReadonlySamples);
            return res?.FirstOrDefault();
        }
        /// <summary>
        /// Reads the chosen sample fields for each visible id. Only the sample id is read when
        /// fields is null. includeReadonlySamples is passed to the ownership filter, which decides
        /// whether read-only ownership counts.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetSampleValuesForSpecifiedFields(IEnumerable<string> sampleId, IEnumerable<SampleField> fields = null, bool includeReadonlySamples = true)
        {
            var parameters = new DynamicParameters();
            var queryBuilder = new QBuilder(parameters, IsOracle);
            var sampleSrc = queryBuilder.AddSource(ExplorerTable.Sample.GetTitle(), SampleMapping.TablePrefix);

            // A null fields argument defaults to reading the sample id only.
            fields = fields ?? new[] { SampleField.Sampno };
            foreach (var field in fields)
            {
                // Each field is read from its mapped column under its query alias.
                sampleSrc.GetField(
                    SampleMapping.Map[field].ColumnName,
                    SampleMapping.Map[field].QueryAlias
                ).Select();
            }
            queryBuilder.GetFilter().AddIn(sampleSrc.GetField(SampleMapping.Map[SampleField.Sampno].ColumnName), sampleId);
            // This GetSmpOwnSql overload takes no analysis alias, so no ANALYSIS join is added to
            // the query.
            queryBuilder.GetFilter().AddExpression(OwnershipsQGen.GetSmpOwnSql(SampleMapping.TablePrefix, "@UserId", includeReadonlySamples));

            parameters.Add("@UserId", applicationContext.UserId);

            var query = queryBuilder.ToString();

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                var samples = await connection.QueryAsync(applicationContext.ConnectionInfo.IsOracle ? query.ConvertToOracle() : query, parameters);
                connection.Close();
                // Dapper has already buffered the rows, so the lazy Select only normalizes in
                // memory after the connection is gone. Each row becomes a case-insensitive
                // dictionary.
                return samples.Cast<IDictionary<string, object>>().Select(x => new Dictionary<string, object>(x.Normalize(applicationContext.ConnectionInfo.TimeZoneInMinutes), StringComparer.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Returns every CIM_SampleLog entry for the sample, with no ORDER BY. Dapper opens the
        /// closed connection for the call itself.
        /// </summary>
        public async Task<IEnumerable<SampleLogModel>> GetSampleStatusHistory(string sampleId)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                var query = string.Format(sqlGetSampleStatusHistory, $"WHERE SampleId = {DapperParamIdentifier}sampleId");
                return await connection.QueryAsync<SampleLogModel>(query, new { sampleId });
            }
        }

        /// <summary>
        /// Builds the sample part of the payload a mobile collector syncs: the vital sample
        /// columns, plus the SAMPLE columns flagged vital in CIM_FIELDS, for the given samples the
        /// user may see. The analyses come from IAnalysisQueries.GetAnalysesSyncInfoAsync. Row
        /// keys are upper-cased so callers see the same casing whichever provider ran the query.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetSampleSyncInfoAsync(
            IEnumerable<string> sampleIds, SampleSyncFilter sampleSyncFilter = null)
        {
            var parameters = new DynamicParameters();
            var sampleQueryBuilder = new QBuilder(parameters, applicationContext.ConnectionInfo.IsOracle);

            // Filled over a first, short-lived connection; the main query uses a second one.
            IEnumerable<FieldModel> flaggedVitalFields;

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                flaggedVitalFields = await connection.QueryAsync<FieldModel>(@"SELECT DISTINCT COLUMNNAME AS COLUMNNAME FROM CIM_FIELDS WHERE ISVITALFIELD = 1 AND TABLENAME = 'SAMPLE'");
            }

            // These columns are always synced. CIM_FIELDS can add more, matched to SampleMapping
            // by column name regardless of case.
            var vitalSampleFields = new[] { SampleField.Sampno, SampleField.Locdescr, SampleField.Loccode, SampleField.LogBatch, SampleField.Collected, SampleField.Moddate, SampleField.Project, SampleField.Owner, SampleField.Sreadowner, SampleField.CurrentState, SampleField.SampleCollector, SampleField.Submitted };
            // Example: a column flagged vital in CIM_FIELDS and spelled in another case still
            // selects its mapping. A flagged column with no SampleMapping entry is never selected,
            // because only mapped fields are iterated.
            var fieldMaps = SampleMapping.Map.Where(pair => vitalSampleFields.Contains(pair.Key) || flaggedVitalFields.Any(f => string.Equals(f.ColumnName, pair.Value.ColumnName, StringComparison.OrdinalIgnoreCase)));
            var sampleSrc = sampleQueryBuilder.AddSource(ExplorerTable.Sample.GetTitle(), SampleMapping.TablePrefix);

            foreach (var fieldMap in fieldMaps)
            {
                sampleSrc.GetField(fieldMap.Value.ColumnName, fieldMap.Value.QueryAlias).Select();
            }

            sampleQueryBuilder.GetFilter().AddIn(sampleSrc.GetField(SampleMapping.Map[SampleField.Sampno].ColumnName), sampleIds);
            // Uses the ownership overload without the includeReadonlySamples argument that other
            // calls pass.
            sampleQueryBuilder.GetFilter().AddExpression(OwnershipsQGen.GetSmpOwnSql(SampleMapping.TablePrefix, "@UserId"));
            parameters.Add("@UserId", applicationContext.UserId);

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();

                var query = sampleQueryBuilder.ToString();
                var finalQuery = IsOracle ? query.ConvertToOracle() : query;

                var data = await connection.QueryAsync(finalQuery, parameters);

                connection.Close();

                return data.Cast<IDictionary<string, object>>()
                .Select(x =>
                {
                    // Keys are upper-cased; if two column names differ only by case, ToDictionary
                    // throws on the duplicate key.
                    return new Dictionary<string, object>(x.ToDictionary(dKey => dKey.Key.ToUpper(), dValue => dValue.Value), StringComparer.InvariantCultureIgnoreCase);
                });
            }
        }

        private string GetChangedUnchangedSampleIdsSql => $@"
SELECT DISTINCT
    s.SAMPNO,
    CASE WHEN
        s.MODDATE > @modified
        OR EXISTS (SELECT 1 FROM ANALYSIS WHERE SAMPNO = s.SAMPNO AND AMODDATE > @modified)
        OR EXISTS (SELECT 1 FROM RESULT WHERE SAMPNO = s.SAMPNO AND RMODDATE > @modified)
        OR EXISTS (SELECT 1 FROM NTRLTS WHERE SAMPNO = s.SAMPNO AND RMODDATE > @modified)
        OR EXISTS (SELECT 1 FROM DOCREFERENCE WHERE REFNAME = a.ACODE AND REFTYPE = 'SOP' AND CREATEDATE > @modified)
        OR EXISTS (SELECT 1 FROM LABOBJOBJECTS WHERE OBJTYPE = 'SAMPLE' AND OBJID = s.SAMPNO AND MODDATE > @modified)
        OR EXISTS (SELECT 1 FROM LABOBJOBJECTS WHERE OBJTYPE = 'SAMP_ANALYSIS' AND OBJID = {QueryUtils.Concat(IsOracle, "s.SAMPNO", "'_|_'", "a.ACODE")} AND MODDATE > @modified)
        OR EXISTS (SELECT 1 FROM LABOBJOBJECTS WHERE OBJTYPE = 'LOCATION' AND OBJID = s.LOCCODE AND MODDATE > @modified)
        OR EXISTS (SELECT 1 FROM LABOBJSPECINFO WHERE OBJTYPE = 'SAMPLE' AND OBJID = s.SAMPNO AND MODDATE > @modified)
        OR EXISTS (SELECT 1 FROM LABOBJSPECINFO WHERE OBJTYPE = 'SAMP_ANALYSIS' AND OBJID = {QueryUtils.Concat(IsOracle, "s.SAMPNO", "'_|_'", "a.ACODE")} AND MODDATE > @modified)
    THEN
        1
    ELSE
        0
    END AS IsChanged
FROM
    SAMPLE s
    JOIN CIM_CollectionGroupSamples cgs ON s.SAMPNO = cgs.SampNo
    JOIN CIM_CollectionGroups cg ON cgs.CollectionGroupId = cg.Id
    LEFT JOIN ANALYSIS a ON s.SAMPNO = a.SAMPNO
WHERE
    (cg.OwnerId IS NULL OR cg.OwnerId = @UserId)
    AND s.IsReviewed = 0
    AND s.CURRENT_STATE IN ('SAMP_READY_TO_COLLECT','SAMP_NOT_COLLECTED','SAMP_COLLECTED')
    AND <DateRangeSubstitution>
    AND (<OwnershipsSubstitution>)
";

        /// <summary>
        /// Returns each visible candidate sample and whether it changed since filter.Modified.
        /// </summary>
        public async Task<IEnumerable<SampleChangedModel>> GetChangedUnchangedSampleIdsAsync(ChangedUnchangedSamplesFilter filter)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                // The markers are filled after ConvertToOracle, so the inserted fragments, already
                // written for the provider, are not converted again.
                var query = applicationContext.ConnectionInfo.IsOracle ? GetChangedUnchangedSampleIdsSql.ConvertToOracle() : GetChangedUnchangedSampleIdsSql;
                // A group assignment stays listed while CreatedOn plus @range days is not before
                // the value from QueryUtils.GetCurrentDateInTimezone for the connection's offset.
                // Oracle adds the days by plain addition, SQL Server by DATEADD. Example:
                // CreatedOn on day 10 with Range 3 is kept while that value is at most day 13.
                query = applicationContext.ConnectionInfo.IsOracle
                    ? query.Replace(DateRangeSubstitution, $"cgs.CreatedOn + :range >= {QueryUtils.GetCurrentDateInTimezone(applicationContext.ConnectionInfo.TimeZoneInMinutes, applicationContext.ConnectionInfo.IsOracle)} ")
                    : query.Replace(DateRangeSubstitution, $"DATEADD(day, @range, cgs.CreatedOn) >= {QueryUtils.GetCurrentDateInTimezone(applicationContext.ConnectionInfo.TimeZoneInMinutes, applicationContext.ConnectionInfo.IsOracle)}");
                // The read-only choice comes from the filter; the prefix is chosen here because
                // the substituted text skips conversion.
                query = query.Replace(OwnershipsSubstitution, OwnershipsQGen.GetSmpOwnSql("s", $"{(applicationContext.ConnectionInfo.IsOracle ? ":" : "@")}UserId", filter.IncludeReadonlySamples));

                return await connection.QueryAsync<SampleChangedModel>(query, new
                {
                    @modified = filter.Modified,
                    @range = filter.Range,
                    @UserId = applicationContext.UserId
                });
            }
        }

        /// <summary>
        /// Field metadata for SAMPLE and SUSERFLDS columns, with SAMPNO left out unless
        /// includeSampNo is true.
        /// </summary>
        public async Task<IEnumerable<FieldModel>> GetSampleFields(bool includeSampNo = false)
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                var sql = "SELECT * FROM CIM_Fields WHERE (TableName = 'SAMPLE' OR TableName = 'SUSERFLDS')";

                if (!includeSampNo)
                {
                    sql += " AND ColumnName <> 'SAMPNO'";
                }

                return await connection.QueryAsync<FieldModel>(sql);
            }
        }

        /// <summary>
        /// Resolves a scanned code to one sample. The code is upper-cased; if exactly one
        /// CONTAINER_HEADER row has that CONT_ID, its OBJID replaces the code. The code then
        /// matches any SAMPNO containing it, compared in upper case. No match or several matches
        /// give an error model, and exactly one gives the sample. Example: scanning 'ab1' with no
        /// container searches '%AB1%'; with SAMPNO 'AB1' and 'AB12' present the count is 2, so the
        /// ambiguity message is returned.
        /// </summary>
        public async Task<SampleBarcodeScanModel> GetSampleFromScan(string sampleId)
        {
            // Messages are built before upper-casing, so they quote the code as it was scanned.
            var moreThanOneSampleError = $"More than one sample was found for \"{sampleId}\" request.";
            var noSampleError = $"No sample was found for \"{sampleId}\" request.";

            // Null or empty input reports no sample without touching the database.
            if (string.IsNullOrEmpty(sampleId))
            {
                return new SampleBarcodeScanModel { ErrorText = noSampleError };
            }

            sampleId = sampleId.ToUpperInvariant();

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                var sampleForContainerQuery = $"SELECT OBJID FROM CONTAINER_HEADER WHERE UPPER(CONT_ID) = {(applicationContext.ConnectionInfo.IsOracle ? ":" : "@")}ContId";
                var sampleForContainer = await connection.QueryAsync<string>(sampleForContainerQuery, new { @ContId = sampleId });

                if (sampleForContainer.Count() == 1)
                {
                    sampleId = sampleForContainer.First();
                }

                var sampleIdParameter = $"%{sampleId}%";
                var sampleIdPlaceholder = $"{(applicationContext.ConnectionInfo.IsOracle ? ":" : "@")}SampleId";

                var sampleExistsQuery = $"SELECT COUNT(1) FROM SAMPLE WHERE UPPER(SAMPNO) LIKE {sampleIdPlaceholder}";

                var sampleExists = await connection.ExecuteScalarAsync<int>(sampleExistsQuery, new { @SampleId = sampleIdParameter });

                switch (sampleExists)
                {
                    case 0:
                        return new SampleBarcodeScanModel { ErrorText = noSampleError };
                    case 1:
                        var query = $@"SELECT
s.SAMPNO AS SampleId,
s.COLDATE AS CollectedDate,
s.SUBDATE AS SubmittedDate,
s.LOGBATCH AS LogBatch,
s.LOCCODE AS LocationCode,
s.CURRENT_STATE AS CurrentState
FROM SAMPLE s 
WHERE UPPER(s.SAMPNO) LIKE {sampleIdPlaceholder}";
                        // Repeats the LIKE match that the count above found exactly once.
                        return await connection.QueryFirstOrDefaultAsync<SampleBarcodeScanModel>(query, new { @SampleId = sampleIdParameter });
                    default:
                        return new SampleBarcodeScanModel { ErrorText = moreThanOneSampleError };
                }
            }
        }

        /// <summary>
        /// Reads the SAMPNUMBER counter from SYSMGR; QuerySingleAsync throws unless exactly one row
        /// exists.
        /// </summary>
        public async Task<long> GetSampleNumber()
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                // On SQL Server, XLOCK and ROWLOCK take an exclusive lock on that row, held to the
                // end of any enclosing transaction. A read followed by UpdateSampleNumber inside
                // one transaction therefore makes other readers wait. The Oracle text carries no
                // lock hint.
                var sql = applicationContext.ConnectionInfo.IsOracle ? "SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT ='SAMPNUMBER'" : "SELECT SYSMGRLVAL FROM SYSMGR WITH(XLOCK, ROWLOCK) WHERE SYSMGROPT ='SAMPNUMBER'";
                return await connection.QuerySingleAsync<long>(sql);
            }
        }

        /// <summary>
        /// Stores the new counter value together with the context's Hsec.
        /// </summary>
        public async Task UpdateSampleNumber(long sysMgrValue)
        {
            var isOracle = applicationContext.ConnectionInfo.IsOracle;
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                var sql = "UPDATE SYSMGR SET SYSMGRLVAL = @sysMgrValue, HSEC = @Hsec WHERE SYSMGROPT = 'SAMPNUMBER'";
                // The member applicationContext.Hsec is named Hsec in the anonymous object,
                // matching @Hsec; Oracle connections get the text through ConvertToOracle.
                await connection.ExecuteAsync(isOracle ? sql.ConvertToOracle() : sql, new { sysMgrValue, applicationContext.Hsec });
            }
        }

        /// <summary>
        /// Removes a sample and its dependent rows in one batch; a null or empty id returns without
        /// doing anything.
        /// </summary>
        public async Task Delete(string sampNo)
        {
            if (string.IsNullOrEmpty(sampNo))
            {
                return;
            }

            var bulkQuery = new QBulk(applicationContext.ConnectionInfo.IsOracle);

            // Every statement goes through one QBulk executed inside this scope. The scope is
            // completed only after the executor returns, so an exception leaves it uncompleted and
            // it rolls back on dispose.
            using (var tran = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions {IsolationLevel = IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 30, 0)}, TransactionScopeAsyncFlowOption.Enabled))
            {
                // Tables whose rows carry the sample id in a SAMPNO column.
                var tablesForDeletion =
                    new[]
                    {
                        "CIM_CollectionGroupSamples","SAMPLE", "ANALYSIS", "NTRLTS", "RESULT", "RLSMPHED", "RLSMPANL",
                        "REPLICATEGRAPHCONFIG", "SUSERFLDS"
                    };

                // Object tables keyed by OBJID and matched by prefix, so keys built from the
                // sample id are removed too; for example 'S1' matches OBJID 'S1_|_PH' for the
                // listed OBJTYPEs.
                var specificTablesForDeletion =
                    new[] { "LABOBJCOMMENTS", "LABOBJSPECINFO", "LABOBJMAILLIST", "LABOBJOBJECTS" };

                // Keyed by OBJECTTYPE 'SAMPLE' and OBJECTID.
                var resultSpecsTablesForDeletion = new[] { "RESULTSPECS" };

                // Keyed by OBJECTTYPE 'SAMPLE' and OBJECTSTRINGID.
                var labTablesForDeletion = new[]
                {
                    "CIM_TOPVIEWEDOBJECTS",
                    "CIM_LASTVIEWEDOBJECTS"
                };

                // One parameter shared by every statement in the batch.
                bulkQuery.DynamicParameters.Add("@sampNo", sampNo);

                foreach (var table in tablesForDeletion)
                {
                    var sql = "DELETE FROM " + table + " WHERE SAMPNO = @sampNo";
                    bulkQuery.Add(sql);
                }

                foreach (var table in specificTablesForDeletion)
                {
                    var sql = "DELETE FROM " + table + " WHERE OBJID LIKE (CONCAT(@sampNo, '%')) AND OBJTYPE IN('SAMPLE', 'SAMPLE_ANALYSIS', 'SAMP_ANALYSIS', 'SAMP_ANALYSIS_REPL')";
                    bulkQuery.Add(sql);
                }

                foreach (var table in resultSpecsTablesForDeletion)
                {
                    var sql = "DELETE FROM " + table + " WHERE OBJECTTYPE = 'SAMPLE' AND OBJECTID = @sampNo";
                    bulkQuery.Add(sql);
                }

                foreach (var table in labTablesForDeletion)
                {
                    var sql = "DELETE FROM " + table + " WHERE OBJECTTYPE = 'SAMPLE' AND OBJECTSTRINGID = @sampNo";
                    bulkQuery.Add(sql);
                }

                // Added before the header delete, because its subquery finds the containers
                // through the CONTAINER_HEADER rows that the next statement removes.
                var deleteContainerAnalysisQuery =
                    "DELETE FROM CONTAINER_ANALYSIS WHERE CONT_NO IN (SELECT CONT_NO FROM CONTAINER_HEADER WHERE OBJID = @sampNo)";
                bulkQuery.Add(deleteContainerAnalysisQuery);

                var deleteContainerHeaderQuery = "DELETE FROM CONTAINER_HEADER WHERE OBJID = @sampNo";
                bulkQuery.Add(deleteContainerHeaderQuery);

                // PSCONTAINER rows point to the sample through PSSAMPNO.
                var psDeleteQuery =
                    "DELETE FROM PSCONTAINER  WHERE PSSAMPNO = @sampNo";
                bulkQuery.Add(psDeleteQuery);

                await _queryExecutor.ExecuteAsync(bulkQuery);
                tran.Complete();
            }
        }

    }
}
