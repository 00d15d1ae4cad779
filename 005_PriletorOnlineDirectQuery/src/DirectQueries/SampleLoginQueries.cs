/*
 * Reads and writes sample-login templates, pre-login groups, document report settings and sample
 * report links through Dapper. The SQL is written in one dialect and passed through
 * ConvertToOracle when the connection is Oracle. Almost every method opens its own connection from
 * the factory with the application context's ConnectionInfo, so those methods need the
 * two-argument constructor. Template reads add a shared ownership clause that needs a @userId
 * parameter. Paged listing and saving hand SQL generation to QBuilder and QUpdater, which write
 * parameters into a DynamicParameters bag that is then passed to Dapper. The three sample-grouping
 * methods share one private helper.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.SampleLoginModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class SampleLoginQueries : ISampleLoginQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        private readonly string _getSampleNumbersWithLocationsQuery = "SELECT SAMPNO AS SampleId, LOCCODE AS GroupCode FROM SAMPLE WHERE SAMPNO IN @sampleIds";
        private readonly string _getSampleNumbersWithAdeptsQuery = "SELECT SAMPNO AS SampleId, ADEPT AS GroupCode FROM ANALYSIS WHERE SAMPNO IN @sampleIds";
        private readonly string _getSampleNumbersWithAcodesQuery = "SELECT SAMPNO AS SampleId, ACODE AS GroupCode FROM ANALYSIS WHERE SAMPNO IN @sampleIds";
        private readonly string _setSamplesReportLinkQuery = "UPDATE SAMPLE SET CTReport = @reportId WHERE SAMPNO IN @samples";
        private readonly string _setCollectionGroupReportLinkQuery = "UPDATE CIM_CollectionGroups SET CTReport = @reportId WHERE Id = @cgId";

        private readonly string sqlCheckOwnership = $@" AND (KEY2 IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @userId)
                OR 'SUPER_OWNER' IN(SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @userId)
                OR ((KEY2 IS NULL Or KEY2 = '') AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'LOGIN_TEMPLATE_OWNERSHIP_PESSIMISTIC') = 0)
                OR ((SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'LOGIN_TEMPLATE_OWNERSHIP_ACTIVE') = 0))";
        /// <summary>
        /// Leaves _applicationContext null. With this constructor, only
        /// GetPreLoginGroupConfigurations can run, because every other method reads the context.
        /// </summary>
        public SampleLoginQueries(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public SampleLoginQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext)
        {
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Returns the stored XML of the named group, or null when no row has that name.
        /// </summary>
        public async Task<string> GetPreLoginGroupConfiguration(string preloginGroupName)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);
            string sqlGetPreLoginGroup = "SELECT PRELOGGROUPXML FROM SAMPRELOGINGRP WHERE PRELOGGROUPNAME = @preloginGroupName";
            sqlGetPreLoginGroup = _applicationContext.ConnectionInfo.IsOracle ? sqlGetPreLoginGroup.ConvertToOracle() : sqlGetPreLoginGroup;
            return await connection.QueryFirstOrDefaultAsync<string>(
                sqlGetPreLoginGroup,
                new { preloginGroupName }
            );
        }

        /// <summary>
        /// Returns one page of pre-login group headers: skip rows are passed over and at most take
        /// rows come back. Any filter field that is null or empty is ignored, and a null filter
        /// ignores all of them.
        /// </summary>
        public async Task<IEnumerable<SamplePreLoginGroupHeaderModel>> GetPreLoginGroups(int skip, int take, SamplePreLoginGroupHeaderFilter filter = null, SamplePreLoginGroupHeaderFields? sortField = SamplePreLoginGroupHeaderFields.ModDate, SortOrder sortOrder = SortOrder.Desc)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);
            // The connection is opened here, while the other methods leave opening to Dapper.
            connection.Open();
            
            // This bag is shared with QBuilder, which adds its own filter values to it. Offset and
            // Limit go in first so the whole query runs against one parameter set.
            var sqlGetPreLogGroups = new DynamicParameters();
            // put offset/limit for paging
            sqlGetPreLogGroups.Add("Offset", skip);
            sqlGetPreLogGroups.Add("Limit", take);
            
            // initialize query builder
            var query = new QBuilder(sqlGetPreLogGroups, _applicationContext.ConnectionInfo.IsOracle);
            
            // add basic source
            var src = query.AddSource("SAMPRELOGINGRP", "slg");
            
            // select fields
            var name = src.GetField("PreLogGroupName", "Name").Select();
            var description = src.GetField("Description").Select();
            var category = src.GetField("PreLogGroupCategory", "Category").Select();
            var modDate = src.GetField("ModDate").Select();
            var modUser = src.GetField("ModUser").Select();
            // STATUS is not selected. It is only used for the filter below.
            var status = src.GetField("STATUS");
            
            // add ModUser full name extension
            query.AddUserExtension("slg", "ModUser", "slgus", "slgex", "slgup", "INITIALS");
            
            // process filters
            var filters = query.GetFilter();
            
            // add filter by actual status
            filters.AddIsNull(status);
            
            // Each text filter adds a LIKE condition only when its value is non-empty. The
            // null-conditional access keeps a null filter from throwing.
            if (!string.IsNullOrEmpty(filter?.Name))
            {
                filters.AddLike(name, filter.Name);
            }

            if (!string.IsNullOrEmpty(filter?.Description))
            {
                filters.AddLike(description, filter.Description);
            }

            if (!string.IsNullOrEmpty(filter?.Category))
            {
                filters.AddLike(category, filter.Category);
            }

            if (!string.IsNullOrEmpty(filter?.ModUser))
            {
                filters.AddLike(modUser, filter.ModUser);
            }

            // The date bounds are independent, so giving only ModDateFrom leaves the range open at
            // the top.
            if (filter?.ModDateFrom is not null)
            {
                filters.AddLarger(modDate, filter.ModDateFrom.Value);
            }
            
            if (filter?.ModDateTo is not null)
            {
                filters.AddLess(modDate, filter.ModDateTo.Value);
            }
            
            // add sorting parameter
            if (sortField.HasValue)
            {
                // For example, sortField Name with sortOrder Asc sorts by name using Asc's title.
                // An enum value not listed here falls back to ModDate descending, the same as a
                // null sortField.
                switch (sortField.Value)
                {
                    case SamplePreLoginGroupHeaderFields.Name:
                        name.Sort(sortOrder.GetTitle());
                        break;
                    case SamplePreLoginGroupHeaderFields.Description: 
                        description.Sort(sortOrder.GetTitle());
                        break;
                    case SamplePreLoginGroupHeaderFields.Category:
                        category.Sort(sortOrder.GetTitle());
                        break;
                    case SamplePreLoginGroupHeaderFields.ModUser:
                        modUser.Sort(sortOrder.GetTitle());
                        break;
                    case SamplePreLoginGroupHeaderFields.ModDate:
                        modDate.Sort(sortOrder.GetTitle());
                        break;
                    default:
                        modDate.Sort(SortOrder.Desc.GetTitle());
                        break;
                }
            }
            else
            {
                modDate.Sort(SortOrder.Desc.GetTitle());
            }
            
            // add wrappers
            query.WrapTotal();
            query.WrapPaging();

            return await connection.QueryAsync<SamplePreLoginGroupHeaderModel>(query.ToString(), sqlGetPreLogGroups);
        }

        public async Task<string> GetSampleLoginConfiguration(string templateName)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);

            string sqlGetDataStore = $"SELECT DATA FROM DATASTORE WHERE KEY1= 'WSLTEST' AND KEY3 = @templateName";
            sqlGetDataStore += sqlCheckOwnership;

            sqlGetDataStore = _applicationContext.ConnectionInfo.IsOracle
                ? sqlGetDataStore.ConvertToOracle()
                : sqlGetDataStore;

            return await connection.QueryFirstOrDefaultAsync<string>(
                sqlGetDataStore,
                new { templateName, userId = _applicationContext.UserId }
            );
        }

        /// <summary>
        /// Lists template names with the date the current user last viewed each one.
        /// </summary>
        public async Task<IEnumerable<SampleLoginTemplateModel>> GetTemplateNames(SampleLoginTemplateFilter filter)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);

            var sqlGetTemplates = new DynamicParameters();
            sqlGetTemplates.Add("userId", _applicationContext.UserId);

            string sqlGetDataStore = $"SELECT d.KEY3 as Name, lvo.ViewedOn AS LastViewed FROM DATASTORE d ";

            string conditionalOrderBy = string.Empty;
            //Bind new table to get last accessed date
            // Same object type as the sample login logic writes: the template entity, "-" and the
            // referer's name.
            string objType = EntityType.SampleLoginTemplate.GetTitle() + "-" + (filter?.Referer?.ToString() ?? SampleLoginTemplateReferers.SampleLogin.ToString());
            // With ShowLastViewed, an inner JOIN keeps only templates the user has viewed under
            // this object type, newest first. Otherwise a LEFT JOIN keeps every template, sorted
            // by name, with LastViewed null for those never viewed. For example, a null referer
            // gives an object type of the template entity's title followed by "-SampleLogin".
            sqlGetDataStore += (filter != null && filter.ShowLastViewed ? " JOIN " : " LEFT JOIN") +
                $" CIM_LastViewedObjects lvo ON lvo.ObjectStringId = d.Key3 AND lvo.UserId = @userId AND lvo.ObjectType = '{objType}'";

            conditionalOrderBy = filter != null && filter.ShowLastViewed ? "ORDER BY lvo.ViewedOn DESC" : "ORDER BY d.Key3";

            // The WHERE has to come before sqlCheckOwnership, because that clause begins with AND.
            sqlGetDataStore += $" WHERE KEY1 = 'WSLTEST' ";
            sqlGetDataStore += sqlCheckOwnership;

            if (filter != null && !string.IsNullOrEmpty(filter.Name))
            {
                // Case-insensitive substring match. For example, "temp" matches "MyTemplate". The
                // nested CONCAT calls take two arguments each.
                sqlGetDataStore += $" AND UPPER(d.KEY3) LIKE UPPER(CONCAT('%', CONCAT(@name, '%')))";
                sqlGetTemplates.Add("name", filter.Name);
            }
            sqlGetDataStore += conditionalOrderBy;

            sqlGetDataStore = _applicationContext.ConnectionInfo.IsOracle ? sqlGetDataStore.ConvertToOracle() : sqlGetDataStore;
            return await connection.QueryAsync<SampleLoginTemplateModel>(sqlGetDataStore, sqlGetTemplates);
        }

        /// <summary>
        /// Inserts or updates the DATASTORE row for a sample-login template as a DRAFT. The created
        /// and modified columns come from the context's user name and clock.
        /// </summary>
        public async Task SaveSampleLoginConfiguration(string templateName, string xml)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);

            var sqlAddConfig = new DynamicParameters();
            var query = new QUpdater(sqlAddConfig, _applicationContext.ConnectionInfo.IsOracle, "DATASTORE", MergeType.Insert | MergeType.Update);
            query.AddChange("KEY1", "WSLTEST", true, true);
            query.AddChange("KEY2", "USERFLDS", true, true);
            // KEY3 is stored upper-cased, so "my template" is saved as "MY TEMPLATE". KEY2 is
            // stored as USERFLDS.
            query.AddChange("KEY3", templateName.ToUpperInvariant(), true, true);
            // The value is written as a quoted SQL literal, so VERSION receives the string '0'.
            query.AddExpression("VERSION", "'0'");
            query.AddChange("DATA", xml.Replace("'", "''"), false, false);
            // Timestamps are built as SQL for the current date, shifted by the connection's
            // time-zone offset in minutes and written in the Oracle or non-Oracle form.
            query.AddExpression("DATETIME_CREATED", _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.IsOracle), true);
            query.AddChange("CREATED_BY", _applicationContext.UserName, true, false);
            query.AddExpression("DATETIME_MODIFIED", _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.IsOracle));
            query.AddChange("MODIFIED_BY", _applicationContext.UserName, false, false);
            query.AddChange("HSEC", _applicationContext.Hsec, false, false);
            query.AddExpression("CURRENT_STATE", "'DRAFT'");

            await connection.ExecuteAsync(query.ToString(), sqlAddConfig);
        }

        /// <summary>
        /// Deletes the group with this exact name. A name that matches nothing affects zero rows
        /// and raises no error.
        /// </summary>
        public async Task DeletePreLoginGroupAsync(string preloginGroupName)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);

            string sqlDeletePreLoginGroup = "DELETE FROM SAMPRELOGINGRP WHERE PreLogGroupName = @preloginGroupName";
            if(_applicationContext.ConnectionInfo.IsOracle)
            {
                sqlDeletePreLoginGroup = sqlDeletePreLoginGroup.ConvertToOracle();
            }
            await connection.ExecuteAsync(sqlDeletePreLoginGroup, new { preloginGroupName });
        }

        /// <summary>
        /// Renames every row whose name equals oldName. Nothing happens when no row has oldName.
        /// </summary>
        public async Task RenamePreLoginGroupAsync(string oldName, string newName)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);

            string sqlRenamePreLoginGroup = "UPDATE SAMPRELOGINGRP SET PreLogGroupName = @newName WHERE PreLogGroupName = @oldName";
            if (_applicationContext.ConnectionInfo.IsOracle)
            {
                sqlRenamePreLoginGroup = sqlRenamePreLoginGroup.ConvertToOracle();
            }
            await connection.ExecuteAsync(sqlRenamePreLoginGroup, new { oldName, newName });
        }

        /// <summary>
        /// Inserts or updates a pre-login group by name, recording the modification date, the user
        /// and HSEC.
        /// </summary>
        public async Task SavePreLoginGroupConfiguration(string preloginGroupName, string xml, string description, string category)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);

            var sqlSaveConfig = new DynamicParameters();
            var query = new QUpdater(sqlSaveConfig, _applicationContext.ConnectionInfo.IsOracle, "SAMPRELOGINGRP", MergeType.Insert | MergeType.Update);
            query.AddChange("PreLogGroupName", preloginGroupName, true, true);
            // When xml is null or empty, PreLogGroupXML is left out of the change list.
            if (!string.IsNullOrEmpty(xml))
            {
                query.AddChange("PreLogGroupXML", xml.Replace("'","''"), false, false);
            }
            query.AddExpression("MODDATE", _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.IsOracle));
            query.AddChange("MODUSER", _applicationContext.UserName, false, false);
            query.AddChange("HSEC", (int)_applicationContext.Hsec, false, false);
            query.AddChange("DESCRIPTION", description, false, false);
            query.AddChange("PreLogGroupCategory", category, false, false);

            await connection.ExecuteAsync(query.ToString(), sqlSaveConfig);
        }

        /// <summary>
        /// Looks up a document-configuration row by report name, narrowed by KEY3 for receipts,
        /// route sheets and worksheets.
        /// </summary>
        public async Task<string> GetDocReportSettingXmlAsync(string reportName, CrystalReportTypes reportType)
        {
            string sqlGetDataStore = "SELECT DATA FROM DATASTORE WHERE KEY1 = 'DOCUMENT_CONFIG' AND KEY2 = @reportName";

            switch (reportType)
            {
                 case CrystalReportTypes.Receipt:
                    sqlGetDataStore += " AND KEY3 = 'RECEIPTS'";
                    break;
                case CrystalReportTypes.Routesheet:
                    sqlGetDataStore += " AND KEY3 = 'ROUTESHEETS'";
                    break;
                case CrystalReportTypes.Worksheet:
                    sqlGetDataStore += " AND KEY3 = 'WORKSHEETS'";
                    break;
                // Any other report type adds no KEY3 condition, so any DOCUMENT_CONFIG row with
                // this KEY2 can match.
                default:
                    break;
            }

            var sqlParameters = new DynamicParameters();
            // On Oracle the report name is upper-cased before binding. On other databases it is
            // bound as given.
            sqlParameters.Add("reportName", _applicationContext.ConnectionInfo.IsOracle ? reportName.ToUpperInvariant() : reportName);

            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);
            // ExecuteScalarAsync returns the DATA of the first matching row, or null when there is
            // none.
            return await connection.ExecuteScalarAsync<string>(_applicationContext.ConnectionInfo.IsOracle ? sqlGetDataStore.ConvertToOracle() : sqlGetDataStore, sqlParameters);
        }

        /// <summary>
        /// Groups the given samples by the LOCCODE of their SAMPLE rows.
        /// </summary>
        public async Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByLocationsAsync(IEnumerable<string> sampleIds)
        {
           return await this.GetSampleNumbersGroupedByGroupCodeAsync(this._getSampleNumbersWithLocationsQuery, sampleIds);
        }

        /// <summary>
        /// Groups the given samples by the ADEPT of their ANALYSIS rows.
        /// </summary>
        public async Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByAnalysesDepartmentsAsync(IEnumerable<string> sampleIds)
        {
            return await this.GetSampleNumbersGroupedByGroupCodeAsync(this._getSampleNumbersWithAdeptsQuery, sampleIds);
        }

        /// <summary>
        /// Groups the given samples by the ACODE of their ANALYSIS rows.
        /// </summary>
        public async Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByAnalysesCodesAsync(IEnumerable<string> sampleIds)
        {
            return await this.GetSampleNumbersGroupedByGroupCodeAsync(this._getSampleNumbersWithAcodesQuery, sampleIds);
        }

        /// <summary>
        /// Writes the report id into CTReport of the collection group with this Id.
        /// </summary>
        public async Task SetCollectionGroupReportLink(string reportObjId, long collectionGroupId)
        {
            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);
            var sqlSetCgLink = _applicationContext.ConnectionInfo.IsOracle ? _setCollectionGroupReportLinkQuery.ConvertToOracle() : _setCollectionGroupReportLinkQuery;
            var sqlParameters = new DynamicParameters();
            sqlParameters.Add("cgId", collectionGroupId);
            sqlParameters.Add("reportId", reportObjId);
            await connection.ExecuteAsync(sqlSetCgLink, sqlParameters);
        }

        /// <summary>
        /// Sets CTReport on every listed sample in a single UPDATE.
        /// </summary>
        public async Task SetSamplesReportLink(string reportObjId, string[] sampleIds)
        {
            // A null or empty array returns before any connection is opened, so no empty IN list
            // is ever sent.
            if (sampleIds is null || !sampleIds.Any())
            {
                return;
            };

            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);
            var sqlSetSampleLink = _applicationContext.ConnectionInfo.IsOracle ? _setSamplesReportLinkQuery.ConvertToOracle() : _setSamplesReportLinkQuery;
            var sqlParameters = new DynamicParameters();
            sqlParameters.Add("samples", sampleIds);
            sqlParameters.Add("reportId", reportObjId);
            await connection.ExecuteAsync(sqlSetSampleLink, sqlParameters);
        }

        /// <summary>
        /// Uses the ConnectionInfo passed in rather than the context's, and returns the XML of
        /// every pre-login group without applying ConvertToOracle.
        /// </summary>
        public async Task<IEnumerable<string>> GetPreLoginGroupConfigurations(ConnectionInfo connectionInfo)
        {
            using var connection = _connectionFactory.GetConnection(connectionInfo);
            string sqlGetPreLoginGroup = "SELECT PRELOGGROUPXML FROM SAMPRELOGINGRP";
            return await connection.QueryAsync<string>(sqlGetPreLoginGroup);
        }

        /// <summary>
        /// For example, rows (S1, L1), (S2, L1) and (S3, null) give {"L1": [S1, S2], "": [S3]}. A
        /// sample appears once per returned row, so under the ANALYSIS queries it can repeat within
        /// one group.
        /// </summary>
        private async Task<Dictionary<string, string[]>> GetSampleNumbersGroupedByGroupCodeAsync(string query, IEnumerable<string> sampleIds)
        {
            var result = new Dictionary<string, string[]>();
            // A null or empty input returns an empty dictionary without touching the database.
            if(sampleIds is null || !sampleIds.Any())
            {
                return result;
            }

            var sqlParameters = new DynamicParameters();
            sqlParameters.Add("sampleIds", sampleIds);

            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);
            // Null group codes are grouped under the empty string. GroupBy yields distinct keys,
            // so Add cannot hit a duplicate.
            foreach (var gr in (await connection.QueryAsync<(string sampleId, string groupCode)>(_applicationContext.ConnectionInfo.IsOracle ? query.ConvertToOracle() : query, sqlParameters)).ToList().GroupBy(x => x.groupCode ?? string.Empty))
            {
                result.Add(gr.Key, gr.Select(x => x.sampleId).ToArray());
            }
            
            return result;
        }

        /// <summary>
        /// Returns SAMPNO, MODDATE and REPDATE for each given sample, each row as a
        /// column-name-to-value dictionary. A null or empty input gives an empty array.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetSampleModDates(IEnumerable<string> sampleIds)
        {
            if (sampleIds is null || !sampleIds.Any())
            {
                return new Dictionary<string, object>[0];
            }

            // The placeholder prefix is picked here, ":" for Oracle and "@" otherwise, instead of
            // passing the SQL through ConvertToOracle.
            var sqlQuery = "SELECT SAMPNO, MODDATE, REPDATE FROM SAMPLE WHERE SAMPNO IN " + (_applicationContext.ConnectionInfo.IsOracle ? ":" : "@") + "sampleIds";

            using var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo);
            // The untyped QueryAsync returns Dapper's dynamic rows, which implement
            // IDictionary<string, object>, so the Cast succeeds.
            return (await connection.QueryAsync(sqlQuery, new { sampleIds })).Cast<IDictionary<string, object>>();
        }
        
    }
}
