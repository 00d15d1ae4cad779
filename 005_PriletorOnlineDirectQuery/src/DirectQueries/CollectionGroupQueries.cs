/*
 * Reads and writes collection groups and their sample memberships in CIM_CollectionGroups and
 * CIM_CollectionGroupSamples, emitting either Oracle or non-Oracle SQL depending on the
 * connection's provider. Each public query opens its own connection from the factory using the
 * application context's connection info. The same context supplies the current user id and time
 * zone offset that are stamped on writes. Reads are built with QBuilder or as raw SQL passed
 * through QueryUtils.ConvertToOracle, and writes are built with QUpdater, with bind values
 * collected in a DynamicParameters bag. The Generate*Script methods execute nothing: they return
 * SQL and add its bind values to the caller's bag, so the caller must run the SQL with that same
 * bag.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.CollectionGroups;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class CollectionGroupQueries : ICollectionGroupQueries
    {
        /// <summary>
        /// Opens a fresh connection for every call; no connection is kept between methods.
        /// </summary>
        private readonly IConnectionFactory _connectionFactory;
        /// <summary>
        /// Per-request settings: connection info (provider, IsOracle, TimeZoneInMinutes) and the
        /// nullable UserId used for audit columns and ownership.
        /// </summary>
        private readonly IApplicationContext _applicationContext;

        public CollectionGroupQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext)
        {
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Returns one page of groups, filtered and sorted by GenerateSearchQuery; skip and take
        /// are bound as Offset and Limit.
        /// </summary>
        public async Task<IEnumerable<CollectionGroupInfoModel>> Search(int skip, int take,
            CollectionGroupFilter filter = null, Models.Enums.CollectionGroupFields? sortField = Models.Enums.CollectionGroupFields.CreatedDate,
            Priletor.Online.Common.Enums.SortOrder sortOrder = Priletor.Online.Common.Enums.SortOrder.Asc)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                // Search and GetByIdAsync compare Provider to Oracle, while the other methods read
                // ConnectionInfo.IsOracle; either way the flag picks the SQL dialect.
                var isOracle = _applicationContext.ConnectionInfo.Provider == Priletor.Online.Common.DBConnection.DbProvider.Oracle;

                // Offset and Limit go into the same bag that GenerateSearchQuery then fills, so
                // the generated SQL and all of its bind values reach QueryAsync together.
                var parameters = new DynamicParameters();
                parameters.Add("Offset", skip);
                parameters.Add("Limit", take);

                var result = await connection.QueryAsync<CollectionGroupInfoModel>(
                    GenerateSearchQuery(parameters, isOracle, filter, sortField, sortOrder), parameters);

                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Returns null when no group has this id, because QuerySingleOrDefaultAsync yields the
        /// default for zero rows.
        /// </summary>
        public async Task<CollectionGroupInfoModel> GetByIdAsync(long id)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var isOracle = _applicationContext.ConnectionInfo.Provider == Priletor.Online.Common.DBConnection.DbProvider.Oracle;

                var parameters = new DynamicParameters();
                var sql = GenerateGetByIdQuery(parameters, isOracle, id);

                var result = await connection.QuerySingleOrDefaultAsync<CollectionGroupInfoModel>(sql, parameters);

                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Looks up, for each given sample number, its state, review flag and batch, plus the group
        /// it belongs to, if any.
        /// </summary>
        public async Task<IEnumerable<CollectionGroupSampleInfoModel>> GetBySamplesAsync(IEnumerable<string> samples)
        {
            // Null or empty input returns an empty array without opening a connection, so the IN
            // filter below always has at least one value.
            if (samples == null || !samples.Any())
            {
                return new CollectionGroupSampleInfoModel[0];
            }

            var dynamicParameters = new DynamicParameters();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var sql = new QBuilder(dynamicParameters, _applicationContext.ConnectionInfo.IsOracle);
                var sampleTable = sql.AddSource("SAMPLE", "s");
                // Both joins are LEFT joins, so a sample in no group is still returned, with null
                // CollectionGroupId and CollectionGroupName. Sample numbers that are missing from
                // SAMPLE produce no row at all.
                var collectionGroupSampleTable = sql.AddSource(QJoin.Left, "CIM_CollectionGroupSamples", "cgs", "s.SAMPNO = cgs.SampNo");
                // Despite the variable name userTable, this source is CIM_CollectionGroups, which
                // supplies the group name.
                var userTable = sql.AddSource(QJoin.Left, "CIM_CollectionGroups", "cg", "cgs.CollectionGroupId = cg.Id");

                var sampleId = sampleTable.GetField("SAMPNO", "SampleId").Select();
                sampleTable.GetField("CURRENT_STATE", "CurrentState").Select();
                sampleTable.GetField("IsReviewed", "IsReviewed").Select();
                sampleTable.GetField("LogBatch", "SampleLogBatch").Select();
                collectionGroupSampleTable.GetField("CollectionGroupId").Select();
                userTable.GetField("Name", "CollectionGroupName").Select();

                sql.GetFilter()
                    .AddIn(sampleId, samples);

                connection.Open();
                return await connection.QueryAsync<CollectionGroupSampleInfoModel>(sql.ToString(), dynamicParameters);
            }
        }

        /// <summary>
        /// Inserts a group and returns its new Id. The Id comes back through an output parameter on
        /// Oracle and as a single scalar row otherwise.
        /// </summary>
        public async Task<int> CreateAsync(CollectionGroupCreateModel model)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var dynamicParameters = new DynamicParameters();
                var updater = new QUpdater(dynamicParameters, _applicationContext.ConnectionInfo.IsOracle, "CIM_CollectionGroups", MergeType.Insert, "Id");
                updater.AddChange("Name", model.CollectionGroupName);
                updater.AddChange("Description", model.CollectionGroupDescription);
                // With no owner, OwnerId is left out of the insert entirely rather than written
                // explicitly.
                if (model.CollectionGroupOwner != null)
                {
                    updater.AddExpression("OwnerId", model.CollectionGroupOwner.ToString());
                }
                // A missing user becomes 0 through GetValueOrDefault. For example, a null UserId
                // gives CreatedBy = 0.
                updater.AddExpression("CreatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
                // The timestamp is a SQL expression for the current date shifted by
                // TimeZoneInMinutes, not a value computed in .NET.
                updater.AddExpression("CreatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes,
                _applicationContext.ConnectionInfo.IsOracle));
                
                // The output parameter named Id matches the key column passed to QUpdater. On
                // Oracle it is the only way the new key is returned.
                dynamicParameters.Add("Id", null, DbType.Int32, ParameterDirection.Output);

                if (_applicationContext.ConnectionInfo.IsOracle)
                {
                    await connection.ExecuteAsync(updater.ToString(), dynamicParameters);
                    return dynamicParameters.Get<int>("Id");
                }

                return await connection.QuerySingleAsync<int>(updater.ToString(), dynamicParameters);
            }
        }

        /// <summary>
        /// Overwrites Name, Description and OwnerId of the group identified by CollectionGroupId,
        /// and stamps UpdatedBy and UpdatedOn.
        /// </summary>
        public async Task UpdateAsync(CollectionGroupUpdateModel model)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();
                var updater = new QUpdater(parameters, _applicationContext.ConnectionInfo.IsOracle, "CIM_CollectionGroups", MergeType.Update);
                updater.AddKey("Id", model.CollectionGroupId);
                updater.AddChange("Name", model.CollectionGroupName);
                updater.AddChange("Description", model.CollectionGroupDescription);
                // Unlike CreateAsync, a null owner is written as the literal NULL, so an update
                // without an owner clears any existing owner.
                updater.AddExpression("OwnerId", model.CollectionGroupOwner == null ? "NULL" : model.CollectionGroupOwner.ToString());
                updater.AddExpression("UpdatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
                updater.AddExpression("UpdatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes,
                _applicationContext.ConnectionInfo.IsOracle));
                await connection.ExecuteAsync(updater.ToString(), parameters);
                connection.Close();
            }
        }

        /// <summary>
        /// Makes the current user the owner of every listed group in one UPDATE. An empty list does
        /// nothing and opens no connection.
        /// </summary>
        public async Task ClaimOwnershipAsync(IEnumerable<long> collectionGroupIds)
        {
            if (collectionGroupIds.Any())
            {
                var parameters = new DynamicParameters();
                
                // The whole id list is bound under a single parameter name, and the SQL places it
                // directly after IN.
                var collectionGroupIdsParameter = QueryUtils.Param(parameters, "collectionGroupIds", collectionGroupIds, _applicationContext.ConnectionInfo.IsOracle);
                var userIdParameter = QueryUtils.Param(parameters, "userId", _applicationContext.UserId, _applicationContext.ConnectionInfo.IsOracle);
                var currentDate = QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes,
                _applicationContext.ConnectionInfo.IsOracle);

                // The same user parameter fills both OwnerId and UpdatedBy, so ownership and the
                // audit column always match.
                var sql = $"UPDATE CIM_CollectionGroups SET OwnerId = {userIdParameter}, UpdatedBy = {userIdParameter}, UpdatedOn = {currentDate} WHERE Id IN {collectionGroupIdsParameter}";
                
                using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
                {
                    connection.Open();
                    await connection.ExecuteAsync(sql, parameters);
                }
            }
        }

        /// <summary>
        /// Lists groups that have no owner or are owned by the current user, each with a computed
        /// IsReviewed flag.
        /// </summary>
        public async Task<IEnumerable<CollectionGroupModel>> GetAvailableCollectionGroupsAsync()
        {
            var dynamicParameters = new DynamicParameters();
            var userIdParameter = QueryUtils.Param(dynamicParameters, "ownerId", _applicationContext.UserId, _applicationContext.ConnectionInfo.IsOracle);
            // IsReviewed is 1 only when the group has at least one sample and no member joins a
            // Sample row with ISREVIEWED = 0. An empty group gets 0. A group with three samples,
            // one of them unreviewed, also gets 0.
            var sql = $@"SELECT CIM_CollectionGroups.*, CASE WHEN NOT EXISTS(select (cgs.SampNo) from CIM_CollectionGroupSamples cgs left join Sample s
            on cgs.SampNo = s.SAMPNO where cgs.CollectionGroupId = CIM_CollectionGroups.Id and s.ISREVIEWED = 0) 
            AND EXISTS(select SampNo from CIM_CollectionGroupSamples where CollectionGroupId = CIM_CollectionGroups.Id) THEN 1 else 0 END AS IsReviewed
            FROM CIM_CollectionGroups WHERE OwnerId IS NULL OR OwnerId = {userIdParameter}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                return await connection.QueryAsync<CollectionGroupModel>(sql, dynamicParameters);
            }
        }

        /// <summary>
        /// Builds an upsert of one sample's membership row, keyed on SampNo. Since SampNo is the
        /// key, a sample is in at most one group. With insertOnly, the statement is an insert only.
        /// </summary>
        public string GenerateAddSampleToGroupScript(DynamicParameters dynamicParameters, string sampNo, long groupId,
            bool insertOnly = false)
        {
            var updater = new QUpdater(dynamicParameters, _applicationContext.ConnectionInfo.IsOracle, "CIM_CollectionGroupSamples", insertOnly ? MergeType.Insert : MergeType.Insert | MergeType.Update);

            var groupIdParameter = QueryUtils.Param(dynamicParameters, "сollectionGroupId", groupId, _applicationContext.ConnectionInfo.IsOracle);
            // The new sample goes to the end of its group: for existing SampOrder values 1, 2 and
            // 5 it gets 6, and in an empty group ISNULL turns the missing MAX into 0, giving 1.
            var orderFieldQuery = $"SELECT ISNULL(MAX(SampOrder), 0) + 1 FROM CIM_CollectionGroupSamples WHERE CollectionGroupId = {groupIdParameter}";
            // ISNULL is written in the non-Oracle dialect, so on Oracle the subquery text goes
            // through ConvertToOracle before it is embedded.
            if (_applicationContext.ConnectionInfo.IsOracle)
            {
                orderFieldQuery = QueryUtils.ConvertToOracle(orderFieldQuery);
            }

            updater.AddKey("SampNo", sampNo);
            // SampNo is added both as the key and as a change, so the inserted row carries it as a
            // column value too.
            updater.AddChange("SampNo", sampNo);
            updater.AddChange("CollectionGroupId", groupId);
            // The order value is a parenthesised subquery evaluated by the database when the
            // statement runs, not a number computed here.
            updater.AddExpression("SampOrder", "(" + orderFieldQuery + ")");
            updater.AddExpression("CreatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes,
                _applicationContext.ConnectionInfo.IsOracle));
            updater.AddChange("CreatedBy", _applicationContext.UserId);

            return updater.ToString();
        }

        /// <summary>
        /// Reassigns an existing membership row, keyed on SampNo, to another group. SampOrder and
        /// CreatedOn are left as they were.
        /// </summary>
        public string GenerateMoveSampleToGroupScript(DynamicParameters dynamicParameters, string sampleId, long groupId) 
        {
            var updater = new QUpdater(dynamicParameters, _applicationContext.ConnectionInfo.IsOracle, "CIM_CollectionGroupSamples", MergeType.Update);


            updater.AddChange("CollectionGroupId", groupId);
            updater.AddExpression("UpdatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes,
                _applicationContext.ConnectionInfo.IsOracle));
            updater.AddChange("UpdatedBy", _applicationContext.UserId);
            updater.AddKey("SampNo", sampleId);

            return updater.ToString();
        }

        /// <summary>
        /// Removes only the membership row, which leaves the sample ungrouped; the SAMPLE row is
        /// untouched.
        /// </summary>
        public string GenerateRemoveSampleFromGroupScript(DynamicParameters dynamicParameters, string sampNo)
        {
            var sampNoParameter = QueryUtils.Param(dynamicParameters, "sampNo", sampNo, _applicationContext.ConnectionInfo.IsOracle);

            return $"DELETE FROM CIM_CollectionGroupSamples WHERE SampNo = {sampNoParameter}";
        }

        /// <summary>
        /// Deletes every membership row of the group. The CIM_CollectionGroups row itself is not
        /// deleted by this script.
        /// </summary>
        public string GenerateRemoveGroupScript(DynamicParameters dynamicParameters, string groupId)
        {
            var groupIdParameter = QueryUtils.Param(dynamicParameters, "groupId", groupId, _applicationContext.ConnectionInfo.IsOracle);

            return $"DELETE FROM CIM_CollectionGroupSamples WHERE CollectionGroupId = {groupIdParameter}";
        }

        /// <summary>
        /// Summarises samples that belong to no group, returning the same counters as a group's
        /// detail so the caller can show them as one more pseudo-group.
        /// </summary>
        public async Task<CollectionGroupInfoModel> GetUngroupedSamplesInfo()
        {
            // The LEFT JOIN plus "cgs.SampNo IS NULL" keeps only samples with no membership row.
            // With no such samples, the aggregates still return one row, but its sums and max are
            // NULL rather than 0.
            string sql = $@"SELECT
                sum(1) AS TotalCount,
                sum(CASE WHEN s.CURRENT_STATE = 'SAMP_READY_TO_COLLECT' THEN 1 ELSE 0 END) AS PendingSamples,
                sum(CASE WHEN s.CURRENT_STATE = 'SAMP_COLLECTED' THEN 1 ELSE 0 END) AS CollectedSamples,
                sum(CASE WHEN s.CURRENT_STATE = 'SAMP_NOT_COLLECTED' THEN 1 ELSE 0 END) AS NotCollectedSamples,
                max(s.MODDATE) as MaxModDate
            from
                SAMPLE s
                left join CIM_CollectionGroupSamples cgs on s.Sampno = cgs.SampNo
            where
                cgs.SampNo IS NULL";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryFirstOrDefaultAsync<CollectionGroupInfoModel>(_applicationContext.ConnectionInfo.IsOracle ? QueryUtils.ConvertToOracle(sql) : sql);
            }
        }

        /// <summary>
        /// Builds the detail query for one group. It has the same two-level shape as
        /// GenerateSearchQuery and adds a comma-separated SAMPLES list.
        /// </summary>
        private string GenerateGetByIdQuery(DynamicParameters dynamicParameters, bool isOracle, long id)
        {
            // Non-Oracle form: FOR XML PATH('') concatenates ", " + SAMPNO for every member of the
            // group, and STUFF deletes the first character of the result, the leading comma.
            var forXmlPathSamples = @"(SELECT STUFF((SELECT ', ' + SAMPNO FROM CIM_CollectionGroupSamples a WHERE a.CollectionGroupId = cgs.CollectionGroupId group by SAMPNO ORDER BY SAMPNO ASC FOR XML PATH('') ), 1, 1, N'')) AS SAMPLES";
            // Oracle form: LISTAGG builds the sorted list inside the GROUP BY of the subquery
            // below.
            var oracleListaggSamples = "LISTAGG(cgs.SAMPNO, ', ') WITHIN GROUP (ORDER BY cgs.SAMPNO ASC) AS SAMPLES";

            var sql = new QBuilder(dynamicParameters, isOracle);
            var mainTable = sql.AddSource("CIM_CollectionGroups", "cg");
            sql.AddSelect("cg.*");

            // Per-group aggregates from members joined to SAMPLE. Because the join is inner,
            // members with no SAMPLE row are not counted, and a group with no members gets null
            // cgss columns.
            var collectionGroupSamplesTable = sql.AddSource(QJoin.Left, $@"(SELECT
      cgs.CollectionGroupId,
      SUM(1) AS TotalSamples,
      SUM(CASE WHEN ds.CURRENT_STATE = 'SAMP_READY_TO_COLLECT' THEN 1 ELSE 0 END) AS PendingSamples,
      SUM(CASE WHEN ds.CURRENT_STATE = 'SAMP_COLLECTED' THEN 1 ELSE 0 END) AS CollectedSamples,
      SUM(CASE WHEN ds.CURRENT_STATE = 'SAMP_NOT_COLLECTED' THEN 1 ELSE 0 END) AS NotCollectedSamples,
      MAX(ds.MODDATE) as MaxModDate,
      {(isOracle ? oracleListaggSamples : forXmlPathSamples)}
    FROM CIM_CollectionGroupSamples cgs join SAMPLE ds on cgs.SampNo = ds.SAMPNO group by cgs.CollectionGroupId
  )", "cgss", "cgss.CollectionGroupId = cg.Id");
            sql.AddSelect("cgss.*");
            // Status codes: 3 when the group has members and none of them is unreviewed, 0 when
            // all are pending, 2 when none are pending, otherwise 1. For example, 5 samples with 2
            // pending and one unreviewed give 1. An empty group gets 1, because its null counts
            // make both comparisons fail. The subqueries refer to the bind name Id, not to
            // cgss.CollectionGroupId, so a parameter with that name must be in dynamicParameters
            // when the query runs.
            sql.AddSelect($@"(CASE WHEN NOT EXISTS(select cgsi.SampNo from CIM_CollectionGroupSamples cgsi left join Sample s
            on cgsi.SampNo = s.SAMPNO where cgsi.CollectionGroupId ={(isOracle ? ":" : "@")}Id and s.ISREVIEWED = 0)  
            AND EXISTS(select SampNo from CIM_CollectionGroupSamples where CollectionGroupId = {(isOracle ? ":" : "@")}Id) THEN 3 
            ELSE CASE WHEN cgss.PendingSamples = cgss.TotalSamples THEN 0 ELSE CASE WHEN cgss.PendingSamples = 0 THEN 2 ELSE 1 END END END) AS Status");
            
            // Joins the owner's user data under the cgous alias; the owner's INITIALS are exposed
            // below as Owner.
            DatamartExtensions.AddUserExtension(sql, "cg", "OwnerId", "cgous", "cgoex", "cgoup", "UNUMBER");
            sql.AddSelect("cgous.INITIALS AS Owner");

            // The outer query selects named columns of the subquery t, so every name listed below
            // must be a column that the inner query outputs.
            var outerQuery = new QBuilder(dynamicParameters, isOracle);
            var subTable = outerQuery.AddSource(sql, "t");
            var id_State = subTable.GetField("Id").Select();
            subTable.GetField("Name").Select();
            subTable.GetField("Description").Select();
            subTable.GetField("Owner").Select();
            subTable.GetField("OwnerId").Select();
            subTable.GetField("OwnerIdCurrentState").Select();
            subTable.GetField("OwnerIdPhoto").Select();
            subTable.GetField("OwnerIdLink").Select();
            subTable.GetField("CreatedOn").Select();
            subTable.GetField("UpdatedOn").Select();
            subTable.GetField("Status").Select();
            subTable.GetField("PendingSamples").Select();
            subTable.GetField("CollectedSamples").Select();
            subTable.GetField("NotCollectedSamples").Select();
            subTable.GetField("SAMPLES", "Samples").Select();

            var filter = outerQuery.GetFilter();
            // The id filter sits on the outer query and compares against t.Id.
            filter.AddEqual(id_State, id);

            return outerQuery.ToString();
        }
        /// <summary>
        /// Wrapping innerQuery as t turns the computed Status and Owner into ordinary columns, so
        /// the filters and sorts below can refer to them by name.
        /// </summary>
        private string GenerateSearchQuery(DynamicParameters dynamicParameters, bool isOracle, CollectionGroupFilter filter = null,
            Models.Enums.CollectionGroupFields? sortField = Models.Enums.CollectionGroupFields.CreatedDate, Priletor.Online.Common.Enums.SortOrder sortOrder = Priletor.Online.Common.Enums.SortOrder.Asc)
        {
            var innerQuery = new QBuilder(dynamicParameters, isOracle);
            var mainTable = innerQuery.AddSource("CIM_CollectionGroups", "cg");
            innerQuery.AddSelect("cg.*");

            // Same aggregates as in GenerateGetByIdQuery, but without the SAMPLES list, so search
            // rows carry no sample numbers.
            var collectionGroupSamplesTable = innerQuery.AddSource(QJoin.Left, $@"(SELECT
      cgs.CollectionGroupId,
      SUM(1) AS TotalSamples,
      SUM(CASE WHEN ds.CURRENT_STATE = 'SAMP_READY_TO_COLLECT' THEN 1 ELSE 0 END) AS PendingSamples,
      SUM(CASE WHEN ds.CURRENT_STATE = 'SAMP_COLLECTED' THEN 1 ELSE 0 END) AS CollectedSamples,
      SUM(CASE WHEN ds.CURRENT_STATE = 'SAMP_NOT_COLLECTED' THEN 1 ELSE 0 END) AS NotCollectedSamples,
      MAX(ds.MODDATE) AS MaxModDate
    FROM CIM_CollectionGroupSamples cgs join SAMPLE ds on cgs.SampNo = ds.SAMPNO group by cgs.CollectionGroupId
  )", "cgss", "cgss.CollectionGroupId = cg.Id");
            innerQuery.AddSelect("cgss.*");
            // Same Status rule as the detail query, correlated through cgss.CollectionGroupId
            // instead of a bind parameter.
            innerQuery.AddSelect(@"(CASE WHEN NOT EXISTS(select (cgsi.SampNo) from CIM_CollectionGroupSamples cgsi left join Sample s
            on cgsi.SampNo = s.SAMPNO where cgsi.CollectionGroupId = cgss.CollectionGroupId and s.ISREVIEWED = 0) 
            AND EXISTS(select SampNo from CIM_CollectionGroupSamples where CIM_CollectionGroupSamples.CollectionGroupId = cgss.CollectionGroupId ) THEN 3 ELSE
            CASE WHEN cgss.PendingSamples = cgss.TotalSamples THEN 0 ELSE CASE WHEN cgss.PendingSamples = 0 THEN 2 ELSE 1 END END END) AS Status");

            DatamartExtensions.AddUserExtension(innerQuery, "cg", "OwnerId", "cgous", "cgoex", "cgoup", "UNUMBER");
            innerQuery.AddSelect("cgous.INITIALS AS Owner");

            var query = new QBuilder(dynamicParameters, isOracle);
            var subTable = query.AddSource(innerQuery, "t");

            var id = subTable.GetField("Id").Select();
            var name = subTable.GetField("Name").Select();
            var descrtiption = subTable.GetField("Description").Select();
            var owner = subTable.GetField("Owner").Select();
            subTable.GetField("OwnerId").Select();
            subTable.GetField("OwnerIdCurrentState").Select();
            subTable.GetField("OwnerIdPhoto").Select();
            subTable.GetField("OwnerIdLink").Select();
            var createdOn = subTable.GetField("CreatedOn").Select();
            var updatedOn = subTable.GetField("UpdatedOn").Select();
            var status = subTable.GetField("Status").Select();
            var pendingSamples = subTable.GetField("PendingSamples").Select();
            var collectedSamples = subTable.GetField("CollectedSamples").Select();
            var notCollectedSamples = subTable.GetField("NotCollectedSamples").Select();

            var queryFilter = query.GetFilter();

            // Each text filter is applied only when it is non-empty, and a null filter object
            // skips all of them through the ?. checks.
            if (!string.IsNullOrEmpty(filter?.CollectionGroupName))
            {
                queryFilter.AddLike(name, filter.CollectionGroupName);
            }

            if (!string.IsNullOrEmpty(filter?.CollectionGroupDescription))
            {
                queryFilter.AddLike(descrtiption, filter.CollectionGroupDescription);
            }

            if (!string.IsNullOrEmpty(filter?.CollectionGroupOwner))
            {
                queryFilter.AddLike(owner, filter.CollectionGroupOwner);
            }

            if (!string.IsNullOrEmpty(filter?.CollectionGroupStatus))
            {
                // The status filter goes through AddLike on the computed numeric Status column,
                // the same way as the text fields.
                queryFilter.AddLike(status, filter.CollectionGroupStatus);
            }

            // The created-date range applies only when both From and To are given. With only one
            // bound set, no date filter is added.
            if (filter?.CollectionGroupCreatedDateFrom != null)
            {
                if (filter.CollectionGroupCreatedDateTo != null)
                {
                    queryFilter.AddBetween(createdOn, filter.CollectionGroupCreatedDateFrom.Value, filter.CollectionGroupCreatedDateTo.Value);
                }
             
            }
            // With no sort field, groups are ordered newest first. The method's default parameter
            // asks for CreatedDate ascending instead.
            if (sortField != null)
            {
                // Exactly one sort column is set. An enum value not listed in the cases falls to
                // the default branch and sorts by CreatedOn descending.
                switch (sortField)
                {
                    case Models.Enums.CollectionGroupFields.Id:
                        id.Sort(sortOrder.GetTitle());
                        break;
                    case Models.Enums.CollectionGroupFields.Name:
                        name.Sort(sortOrder.GetTitle());
                        break;
                    case Models.Enums.CollectionGroupFields.Description:
                        descrtiption.Sort(sortOrder.GetTitle());
                        break;
                    // Sorting by Owner orders by the owner's initials, not by the numeric id.
                    case Models.Enums.CollectionGroupFields.Owner:
                        owner.Sort(sortOrder.GetTitle());
                        break;
                    case Models.Enums.CollectionGroupFields.CreatedDate:
                        createdOn.Sort(sortOrder.GetTitle());
                        break;
                    case Models.Enums.CollectionGroupFields.UpdatedDate:
                        updatedOn.Sort(sortOrder.GetTitle());
                        break;
                    case Models.Enums.CollectionGroupFields.PendingSamples:
                        pendingSamples.Sort(sortOrder.GetTitle());
                        break;
                    case Models.Enums.CollectionGroupFields.CollectedSamples:
                        collectedSamples.Sort(sortOrder.GetTitle());
                        break;
                    case Models.Enums.CollectionGroupFields.NotCollectedSamples:
                        notCollectedSamples.Sort(sortOrder.GetTitle());
                        break;
                    case Models.Enums.CollectionGroupFields.Status:
                        status.Sort(sortOrder.GetTitle());
                        break;
                    default:
                        createdOn.Sort(Priletor.Online.Common.Enums.SortOrder.Desc.GetTitle());
                        break;
                }
                
            }
            else
            {
                createdOn.Sort(Priletor.Online.Common.Enums.SortOrder.Desc.GetTitle());
            }
            // Both wraps are applied after every filter and sort has been set on query, and in
            // this order: WrapTotal, then WrapPaging.
            query.WrapTotal();
            query.WrapPaging();

            return query.ToString();
        }
    }
}
