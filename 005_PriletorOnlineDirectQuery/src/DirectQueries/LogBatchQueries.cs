/*
 * Reads and writes batches, which are header rows in GROUPHEADER together with the LOGBATCH column
 * of SAMPLE rows, and the batch settings kept in SYSMGR and DATASTORE. Most public methods open
 * their own connection from the factory using the application context's connection info, build SQL
 * with QBuilder or QUpdater or as literal text, and run it through Dapper with a DynamicParameters
 * bag. The Oracle flag comes from the connection provider and is passed to every builder; literal
 * SQL, and some built queries, also go through QueryUtils.ConvertToOracle. CreateAsync rereads its
 * new row through GetAsync, and ApplyUpdateScrypt only appends a statement to a QBulk that the
 * caller owns and runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Extensions;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.BatchesModels;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class LogBatchQueries : ILogBatchQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;
        private readonly ISpecialFieldsQueries _specialFieldsQueries;
        private readonly IGroupIdGeneratorExtension _groupIdGeneratorExtension;
        public const string OBJTYPE = "GROUP";

        /// <summary>
        /// The sort names GetLogBatchSamples accepts. The comparison is case-insensitive, and a
        /// requested sort field missing from this set adds no ORDER BY column at all.
        /// </summary>
        private static readonly HashSet<string> LogBatchSampleSortFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "LogBatch", "LocationCode", "Collected", "Submitted", "Modified", "SampleId", "LogUser",
            "CurrentState", "stateSortOrder", "LOGUSERCurrentState", "LOGUSERPhoto", "LOGUSERLink"
        };

        public LogBatchQueries(IConnectionFactory connectionFactory,
            IApplicationContext applicationContext,
            IGroupIdGeneratorExtension groupIdGeneratorExtension,
            ISpecialFieldsQueries specialFieldsQueries)
        {
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
            _specialFieldsQueries = specialFieldsQueries;
            _groupIdGeneratorExtension = groupIdGeneratorExtension;
        }

        /// <summary>
        /// Returns a page of batches built as a UNION ALL of two sets. The first takes batch names
        /// from SAMPLE.LOGBATCH, with the latest modification date and the sample count for each
        /// name. The second takes GROUPHEADER ids that no sample references and gives them a count
        /// of 0. Filters and sorting run on an outer query over the union, so both sets are treated
        /// alike.
        /// </summary>
        public async Task<IEnumerable<BatchModel>> Search(PageRequest<BatchFilter> request)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var isOracle = _applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

                var parameters = new DynamicParameters();
                // All three builders share this one parameter bag. Values that the outer filters
                // and the paging wrapper add therefore end up in the same set handed to Dapper.
                parameters.Add("Offset", request.Skip);
                parameters.Add("Limit", request.Take);

                var batchesQB = new QBuilder(parameters, isOracle);
                var batchSource = batchesQB.AddSource("SAMPLE", "s");

                // Grouping on LOGBATCH turns all samples of a batch into one row. Samples with a
                // null LOGBATCH form a single null group, which the outer IS NOT NULL filter later
                // drops.
                batchSource.GetField("LOGBATCH", "BatchName").Select().Group();

                batchesQB.AddSelect("MAX(s.MODDATE) AS LastModifiedDate");
                batchesQB.AddSelect("COUNT(*) AS SamplesCount");

                var emptyBatchesQb = new QBuilder(parameters, isOracle);
                var emptyBatchSource = emptyBatchesQb.AddSource("GROUPHEADER", "gh");
                
                emptyBatchSource.GetField("GRPID", "BatchName").Select();

                emptyBatchesQb.AddSelect("MODDATE AS LastModifiedDate");
                emptyBatchesQb.AddSelect("0 AS SamplesCount");
                // Excludes headers that the first branch already reports, so a batch with samples
                // never appears twice. The IS NOT NULL inside the subquery is needed because NOT
                // IN against a list that holds a null matches no rows in SQL.
                emptyBatchesQb.GetFilter().AddExpression("gh.GRPID NOT IN (SELECT DISTINCT LOGBATCH FROM SAMPLE WHERE LOGBATCH IS NOT NULL) ");

                var qBuilder = new QBuilder(parameters, isOracle);
                // Both branches are embedded as a derived table aliased q. Their aliases
                // BatchName, LastModifiedDate and SamplesCount become the field names that the
                // outer filters and sort refer to.
                var qSource = qBuilder.AddSource($"({batchesQB} UNION ALL {emptyBatchesQb})", "q");
                var samplesCount = qSource.GetField("SamplesCount").Select();
                var modifiedDate = qSource.GetField("LastModifiedDate").Select();
                var batchName = qSource.GetField("BatchName").Select();


                var qFilter = qBuilder.GetFilter();
                qFilter.AddIsNotNull(batchName);
                if (request.Filter != null)
                {
                    if (!string.IsNullOrEmpty(request.Filter.BatchName))
                        qFilter.AddLike(batchName, request.Filter.BatchName);
                    if (request.Filter.LastModifiedDate != null)
                        qFilter.AddBetween(modifiedDate, request.Filter.LastModifiedDate.From, request.Filter.LastModifiedDate.To);
                    // Only the first MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE checked names go into the
                    // IN list. Any beyond that count are dropped without error.
                    if (request.Filter.Checked != null && request.Filter.Checked.Any())
                        qFilter.AddIn(batchName, request.Filter.Checked.Take(ConfigurationConstants.MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE).ToArray());
                    
                    if (request.Filter.SamplesCount != null)
                        qBuilder.GetFilter().AddBetween(samplesCount, request.Filter.SamplesCount.From, request.Filter.SamplesCount.To);
                      
                }

                // The value that TryGetByTitle leaves in the out variable picks the case below. If
                // no case matches, sorting stays on the batch name.
                EnumUtils.TryGetByTitle(request.SortField, out LogBatchSortFields logBatchSortFields);
                var sortField = batchName;
                switch (logBatchSortFields)
                {
                    case LogBatchSortFields.Name:
                        sortField = batchName;
                        break;
                    case LogBatchSortFields.SamplesCount:
                        sortField = samplesCount;
                        break;
                    case LogBatchSortFields.LastModifiedDate:
                        sortField = modifiedDate;
                        break;
                }

                // Only an explicit Asc sorts ascending; every other SortOrder value sorts
                // descending.
                if (request.SortOrder == Priletor.Online.Common.Enums.SortOrder.Asc)
                    sortField.Sort("ASC");
                else
                    sortField.Sort(Priletor.Online.Common.Enums.SortOrder.Desc.GetTitle());

                // The total is always wrapped here, and it comes before paging, the same order
                // GetLogBatchSamples uses once Offset and Limit are set.
                qBuilder.WrapTotal();
                qBuilder.WrapPaging();

                var query = qBuilder.ToString();
                var samples = await connection.QueryAsync<BatchModel>(query, parameters);

                connection.Close();

                return samples;
            }
        }

        /// <summary>
        /// Loads one header by id, joining user details for both the modifying and the creating
        /// user. Returns null when no row matches, and QuerySingleOrDefaultAsync throws if more
        /// than one row does.
        /// </summary>
        public async Task<LogBatchModel> GetAsync(string id)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var isOracle = _applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

                var parameters = new DynamicParameters();

                var qBuilder = new QBuilder(parameters, isOracle);
                var grpHeaderSource = qBuilder.AddSource("GROUPHEADER", "gh");
                var grpId = grpHeaderSource.GetField("grpId", "GroupId").Select();
                grpHeaderSource.GetField("grpType", "GrpType").Select();
                grpHeaderSource.GetField("title", "Name").Select();
                grpHeaderSource.GetField("createDate", "CreatedDate").Select();
                grpHeaderSource.GetField("createdBy", "CreatedBy").Select();
                grpHeaderSource.GetField("modDate", "ModDate").Select();
                grpHeaderSource.GetField("modUser", "ModUser").Select();
                grpHeaderSource.GetField("current_State", "CurrentState").Select();

                // Each user extension gets its own set of aliases, so the modUser join and the
                // createdBy join can both appear in one query without clashing.
                qBuilder.AddUserExtension("gh", "modUser", "mdus", "mdex", "mdup");
                qBuilder.AddUserExtension("gh", "createdBy", "crus", "croex", "croup");

                qBuilder.GetFilter().AddEqual(grpId, id);

                var query = qBuilder.ToString();
                var logBatch = await connection.QuerySingleOrDefaultAsync<LogBatchModel>(query, parameters);

                connection.Close();

                return logBatch;
            }
        }

        /// <summary>
        /// Read again from the current connection info on every access. It applies the same
        /// provider test that Search and GetAsync compute into a local variable.
        /// </summary>
        private bool IsOracle =>
            _applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

        /// <summary>
        /// Overwrites the type, state and title of the header with key GroupId, and stamps modUser
        /// and modDate. A null user name is stored as an empty string.
        /// </summary>
        public async Task UpdateAsync(LogBatchUpdateModel model)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();

                var qUpdate = new QUpdater(parameters, IsOracle, "GROUPHEADER", MergeType.Update);
                qUpdate.AddKey("grpId", model.GroupId);
                qUpdate.AddChange("grpType", model.GrpType);
                qUpdate.AddChange("current_State", model.CurrentState);
                qUpdate.AddChange("title", model.Name);
                qUpdate.AddChange("modUser", _applicationContext.UserName ?? "");
                // modDate is passed through AddExpression, so it is written as the SQL expression
                // that QueryUtils builds for the current time in the configured timezone, not as a
                // bound value.
                qUpdate.AddExpression("modDate", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));

                var query = qUpdate.ToString();
                await connection.ExecuteAsync(query, parameters);
            }
        }

        /// <summary>
        /// Adds an update to the bulk without running it; the update touches only MODDATE and
        /// MODUSER of the given header. It writes into the bulk's own parameter bag, so its values
        /// run together with the caller's other statements. Unlike UpdateAsync, it passes a null
        /// user name as it is.
        /// </summary>
        public void ApplyUpdateScrypt(string id, QBulk qBulk)
        {
            var qUpdate = new QUpdater(qBulk.DynamicParameters, IsOracle, "GROUPHEADER", MergeType.Update);
            qUpdate.AddKey("GRPID", id);
            qUpdate.AddExpression("MODDATE", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
            qUpdate.AddChange("MODUSER", _applicationContext.UserName);
            qBulk.Add(qUpdate.ToString());
        }

        /// <summary>
        /// Builds the same statement as ApplyUpdateScrypt but runs it at once on a connection of
        /// its own.
        /// </summary>
        public async Task UpdateLogBatchModDate(string id)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();

                var qUpdate = new QUpdater(parameters, IsOracle, "GROUPHEADER", MergeType.Update);
                qUpdate.AddKey("GRPID", id);
                qUpdate.AddExpression("MODDATE", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                qUpdate.AddChange("MODUSER", _applicationContext.UserName);

                var query = qUpdate.ToString();
                await connection.ExecuteAsync(query, parameters);
            }
        }

        /// <summary>
        /// Inserts a header and then rereads it through GetAsync, so the returned model carries the
        /// joined user details. The insert and the reread use separate connections.
        /// </summary>
        public async Task<LogBatchModel> CreateAsync(LogBatchBaseModel createModel)
        {
            // A null model or a null type stops here, before any id is generated.
            if (createModel?.GrpType == null)
                throw new ArgumentNullException("Group type cant be null");

            var grpId = createModel.GroupId;
            if (string.IsNullOrEmpty(grpId))
                grpId = await _groupIdGeneratorExtension.GetNextGroupId("LOGINBATCHNAME");

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var parameters = new DynamicParameters();

                var qUpdate = new QUpdater(parameters, IsOracle, "GROUPHEADER", MergeType.Insert);
                qUpdate.AddChange("grpId", grpId);
                qUpdate.AddChange("grpType", createModel.GrpType);
                qUpdate.AddChange("current_State", createModel.CurrentState);
                qUpdate.AddChange("title", createModel.Name);
                qUpdate.AddChange("createdBy", _applicationContext.UserName ?? "");
                qUpdate.AddChange("modUser", _applicationContext.UserName ?? "");
                // One expression feeds both createDate and modDate, so both columns of a new
                // header get the same timestamp expression.
                var currentTimezoneDate = QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle);
                qUpdate.AddExpression("createDate", currentTimezoneDate);
                qUpdate.AddExpression("modDate", currentTimezoneDate);

                var query = qUpdate.ToString();
                await connection.ExecuteAsync(query, parameters);
            }

            return await GetAsync(grpId);
        }

        /// <summary>
        /// Moves the listed samples into a batch by setting LOGBATCH to the group id, and restamps
        /// HSEC, MODUSER and MODDATE on those sample rows. GROUPHEADER is not read or changed here.
        /// </summary>
        public async Task MoveToLogBatchAsync(LogBatchMoveToModel updateModel)
        {
            if (updateModel?.GroupId == null)
                throw new ArgumentNullException("LogBatchId or UpdateModel cant be null");
            // An empty or null sample list is rejected, which keeps the IN clause below from
            // getting an empty list.
            if (updateModel.Samples == null || !updateModel.Samples.Any())
                throw new ArgumentException("Samples cant be empty");

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var parameters = new DynamicParameters();

                var qUpdate = new QUpdater(parameters, IsOracle, "SAMPLE");
                // Dapper expands a list parameter such as @samples into one parameter per element,
                // so the appended IN condition matches each sample number.
                parameters.Add("@samples", updateModel.Samples);
                qUpdate.AddChange("LOGBATCH", updateModel.GroupId);
                if (qUpdate.HasChanges())
                {
                    qUpdate.AddChange("HSEC", _applicationContext.Hsec);
                    qUpdate.AddChange("MODUSER", _applicationContext.UserName);
                    qUpdate.AddExpression("MODDATE", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, IsOracle));
                    // The sample-number condition is appended as raw text after the updater's
                    // output, and the whole statement is then converted for Oracle when needed.
                    var query = qUpdate + " SAMPNO in @samples";
                    await connection.ExecuteAsync(IsOracle ? QueryUtils.ConvertToOracle(query) : query, parameters);
                }

            }
        }

        /// <summary>
        /// Reads the SYSMGR options for the batch id format and the last batch number, one row for
        /// each matching option. The list is empty when neither option exists.
        /// </summary>
        public async Task<List<LogBatchSysCgfModel>> GetLastLogBatchNumberAndFormat()
        {
            var result = new List<LogBatchSysCgfModel>();
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var query =
                    "SELECT SYSMGROPT, SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LOGBATCHIDFORMAT' OR SYSMGROPT='LOGINBATCHNAME'";
                query = IsOracle ? QueryUtils.ConvertToOracle(query) : query;
                result = (await connection.QueryAsync<LogBatchSysCgfModel>(query)).ToList();
            }
            return result;
        }

        public async Task UpdateLogBatchNumberAsync(string logBatchNumber)
        {
            // Overwrites the stored last batch number under LOGINBATCHNAME, the option name that
            // CreateAsync passes to the id generator.
            var query = "UPDATE SYSMGR SET SYSMGRVAL=@LogBatch WHERE SYSMGROPT='LOGINBATCHNAME'";
            query = _applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(query) : query;
            var parameters = new DynamicParameters();
            parameters.Add("logBatch", logBatchNumber);
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                await connection.ExecuteAsync(query, parameters);
            }
        }

        /// <summary>
        /// Returns the DATA of the CONFIG row for the given type in KEY3, with KEY2 set to PGMA or,
        /// when the flag is set, to PGMA_DEFAULT. Returns null when no row exists and the first row
        /// when several match.
        /// </summary>
        public async Task<string> GetLogBatchConfiguration(string logBatchType, bool isDefaultGrp = false)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                // Only the fixed KEY2 literal, picked by the flag, is written into the SQL text;
                // the caller's type is always bound as a parameter.
                var query = $"SELECT DATA FROM DATASTORE WHERE KEY1 = 'CONFIG' AND KEY2 = {(isDefaultGrp ? "'PGMA_DEFAULT'" : "'PGMA'")} AND KEY3 = @logBatchType";
                query = IsOracle ? QueryUtils.ConvertToOracle(query) : query;
                return await connection.QueryFirstOrDefaultAsync<string>(query, new { logBatchType = logBatchType });
            }
        }

        /// <summary>
        /// Lists the samples of one batch in two layers. The inner query selects sample columns,
        /// details of the logging user, a state sort order, and only samples owned by the current
        /// user. The outer query wraps it as q, so its filters, sort and paging work on the inner
        /// aliases.
        /// </summary>
        public async Task<IEnumerable<SampleCoreModel>> GetLogBatchSamples(PageRequest<SampleCoreFilterModel> request)
        {
            // Both a null request and a null filter end up here, so request is never null below
            // this check.
            if (string.IsNullOrEmpty(request?.Filter?.LogBatchDetails))
                throw new ArgumentNullException("Log Batch Id cant be null");

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();
                parameters.Add("@UserId", _applicationContext.UserId);

                var qBuilder = new QBuilder(parameters, IsOracle);
                var mainSource = qBuilder.AddSource("Sample", "s");
                mainSource.GetField("LOGBATCH", "LogBatch").Select();
                mainSource.GetField("LOCCODE", "LocationCode").Select();
                mainSource.GetField("COLDATE", "Collected").Select();
                mainSource.GetField("SUBDATE", "Submitted").Select();
                mainSource.GetField("MODDATE", "Modified").Select();
                mainSource.GetField("SAMPNO", "SampleId").Select();
                mainSource.GetField("LOGUSER", "LogUser").Select();
                mainSource.GetField("CURRENT_STATE", "CurrentState").Select();
                qBuilder.AddUserExtension("s", "LOGUSER", "mdus", "mdex", "mdup");
                // The ownership check sits on the inner query. Samples the user does not own never
                // reach the outer filters, the total or the page.
                qBuilder.GetFilter().AddExpression(OwnershipsQGen.GetSmpOwnSql("s", "@UserId"));

                // A correlated subquery that looks up the numeric order of each sample's state.
                // Sorting by currentState is mapped to this column, so states follow that order
                // instead of alphabetical order.
                qBuilder.AddSelect(
                    $"(SELECT SortOrder FROM STATEMASTER where StateName = s.CURRENT_STATE AND OBJECTTYPE = 'SAMPLE' ) as stateSortOrder");

                var qQbuilder = new QBuilder(parameters, IsOracle);
                var bdMainSource = qQbuilder.AddSource($"({qBuilder})", "q");
                var currentStateField = bdMainSource.GetField("CurrentState").Select();
                var sampleIdField = bdMainSource.GetField("SampleId").Select();
                var logBatchField = bdMainSource.GetField("LogBatch").Select();
                var locationCodeField = bdMainSource.GetField("LocationCode").Select();
                var collectedField = bdMainSource.GetField("Collected").Select();
                var submittedField = bdMainSource.GetField("Submitted").Select();
                var modifiedField = bdMainSource.GetField("Modified").Select();
                var logUserField = bdMainSource.GetField("LogUser").Select();
                // These three columns have to exist in the inner result. The only inner step that
                // can supply them is the user extension added on LOGUSER.
                bdMainSource.GetField("LOGUSERCurrentState").Select();
                bdMainSource.GetField("LOGUSERPhoto").Select();
                bdMainSource.GetField("LOGUSERLink", "LogUserPath").Select();
                bdMainSource.GetField("stateSortOrder").Select();

                var qFilter = qQbuilder.GetFilter();
                // The batch id is a required exact match. The optional LogBatch text filter below
                // can only narrow results within that batch.
                qFilter.AddEqual(logBatchField, request.Filter.LogBatchDetails);
                if (!string.IsNullOrEmpty(request?.Filter?.LogBatch))
                    qFilter.AddFilterEntry(logBatchField,new Priletor.Online.Common.Filters.FilterEntry()
                    { FilterType = Priletor.Online.Common.Filters.FilterType.StartContains, EqualOrLikeFilterValue = request.Filter.LogBatch});
                if (!string.IsNullOrEmpty(request?.Filter?.SampleId))
                    qFilter.AddFilterEntry(sampleIdField, new Priletor.Online.Common.Filters.FilterEntry()
                    { FilterType = Priletor.Online.Common.Filters.FilterType.StartContains, EqualOrLikeFilterValue = request.Filter.SampleId});
                if (!string.IsNullOrEmpty(request?.Filter?.LocationCode))
                    qFilter.AddFilterEntry(locationCodeField, new Priletor.Online.Common.Filters.FilterEntry()
                    { FilterType = Priletor.Online.Common.Filters.FilterType.StartContains, EqualOrLikeFilterValue = request.Filter.LocationCode });
                if (request?.Filter?.CollectedDate != null)
                    qFilter.AddBetween(collectedField, request?.Filter?.CollectedDate.From, request?.Filter?.CollectedDate.To);
                if (request?.Filter?.SubmittedDate != null)
                    qFilter.AddBetween(submittedField, request?.Filter?.SubmittedDate.From, request?.Filter?.SubmittedDate.To);
                if (request?.Filter?.ModifiedDate != null)
                    qFilter.AddBetween(modifiedField, request?.Filter?.ModifiedDate.From, request?.Filter?.ModifiedDate.To);
                if (!string.IsNullOrEmpty(request?.Filter?.LoginUser))
                    qFilter.AddFilterEntry(logUserField, new Priletor.Online.Common.Filters.FilterEntry()
                    { FilterType = Priletor.Online.Common.Filters.FilterType.StartContains, EqualOrLikeFilterValue = request.Filter.LoginUser });
                if (!string.IsNullOrEmpty(request?.Filter?.CurrentState))
                    qFilter.AddFilterEntry(currentStateField, new Priletor.Online.Common.Filters.FilterEntry()
                    { FilterType = Priletor.Online.Common.Filters.FilterType.Equal, EqualOrLikeFilterValue = request.Filter.CurrentState });

                if (request != null)
                {
                    if (!string.IsNullOrEmpty(request.SortField))
                    {
                        // Maps client names to column aliases. This comparison is case-sensitive,
                        // unlike the whitelist check that follows.
                        if (request.SortField.Equals("loginUser"))
                            request.SortField = "logUser";
                        if (request.SortField.Equals("currentState"))
                            request.SortField = "stateSortOrder";
                        var field = LogBatchSampleSortFields.Contains(request.SortField)
                            ? bdMainSource.GetField(request.SortField)
                            : null;
                        if (field != null)
                        {
                            field.Sort(request.SortOrder == Priletor.Online.Common.Enums.SortOrder.Asc ? "ASC" : Priletor.Online.Common.Enums.SortOrder.Desc.GetTitle());
                        }    
                    }
                    else
                    {
                        // With no sort field given, results sort by sample id ascending. A sort
                        // field that is given but not whitelisted leaves the query with no sort.
                        sampleIdField.Sort("ASC");
                    }
                    parameters.Add("Offset", request.Skip);
                    parameters.Add("Limit", request.Take);
                    // Here the total is wrapped only on request, whereas Search always wraps it.
                    if (request.IncludeTotal)
                        qQbuilder.WrapTotal();
                    qQbuilder.WrapPaging();
                }

                var query = qQbuilder.ToString();

                var samples =
                   await connection.QueryAsync<SampleCoreModel>(IsOracle ? QueryUtils.ConvertToOracle(query) : query, parameters);

                if (samples == null)
                    return null;

                connection.Close();

                return samples;
            }
        }

        /// <summary>
        /// Returns each distinct KEY3 of the CONFIG/PGMA rows, which are the type values
        /// GetLogBatchConfiguration takes. Types that exist only under PGMA_DEFAULT are not listed.
        /// </summary>
        public async Task<IEnumerable<string>> GetLogBatchTypes()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var query =
                    @"SELECT  distinct Key3
                FROM DATASTORE where key1 = 'CONFIG' and key2 = 'PGMA'";
                query = IsOracle ? QueryUtils.ConvertToOracle(query) : query;

                var configTypes =
                    await connection.QueryAsync<string>(query);
                return configTypes;
            }
        }    
    }
}
