/*
 * Reads location-list data through Dapper, either from fixed SQL texts or from a query builder
 * that collects sources, selected fields, filters, sorting and paging before rendering SQL. Each
 * method gets its own connection from the factory using the application context's connection info,
 * and the context's Oracle flag decides whether SQL text goes through ConvertToOracle and which
 * dialect the builder emits. A shared ownership condition, driven by SYSMGR settings and the
 * user's groups, is used both as a per-row flag and as a filter, and it needs a userId parameter
 * bound with it. The available-locations method also post-processes each row: it restores Oracle's
 * upper-cased keys to their mapped spelling, turns 0/1 flags into booleans and shifts the
 * modification date to UTC.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Filters;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Filters.SampleLogin;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.DirectQueryLib.QueryBuilder;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// DirectQuery provider with LocationList related queries methods
    /// </summary>
    public class LocationListQueries : ILocationListQueries
    {
        #region Private members

        /// <summary>
        /// Direct database connection provider
        /// </summary>
        private readonly IConnectionFactory _connectionFactory;

        /// <summary>
        /// <see cref="IApplicationContext"/>
        /// </summary>
        private readonly IApplicationContext _applicationContext;

        /// <summary>
        /// Query for locations ownerships
        /// </summary>
        private readonly string locationOwnershipsQuery = @"(NULLIF(RTRIM(l.OWNER), '') IS NULL AND NULLIF(RTRIM(l.LREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'LOCCODE_OWNERSHIP_PESSIMISTIC') = 0)
OR (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'LOCCODE_OWNERSHIP_ACTIVE') <> -1
OR 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @userId)
OR l.OWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @userId)
OR l.LREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @userId)";

        /// <summary>
        /// Query for getting user fields descriptions
        /// </summary>
        private readonly string getUserFieldsDescriptionsQuery =
            @"SELECT f.ColumnName, f.FieldName FROM CIM_Fields f WHERE f.TableName = 'SUSERFLDS'
AND IsUserField = 1
AND {userFieldExistenceClause}";

        /// <summary>
        /// Query for locations codes by owners
        /// </summary>
        private readonly string getLocationCodesByOwnersQuery =
            @"
SELECT
    UPPER(LOCCODE) AS LocationCode
FROM
    LOCLIST
WHERE
    OWNER IN @owners
";

        /// <summary>
        /// Query for due options by location codes
        /// </summary>
        private readonly string getDueOptionsByLocationCodesQuery =
            @"
SELECT
    UPPER(LOCCODE) AS LocationCode,
    ASCII(UPPER(DUEOPT)) AS DueDateOption,
    CHOLDMINS AS ContractualHoldMinutes,
    RHOLDMINS AS RegulatoryHoldMinutes
FROM
    LOCLIST
WHERE
    LOCCODE IN @locationCodes
";
        #endregion

        /// <summary>
        /// Initializes a new instance of <see cref="LocationListQueries"/>
        /// </summary>
        public LocationListQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext)
        {
            // Both dependencies are kept for the instance's lifetime; every query method passes
            // the context's connection info to the factory and disposes the connection it gets
            // back.
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// <see cref="ILocationListQueries.GetDueDateOptionsByLocationCodes"/>
        /// </summary>
        public async Task<IEnumerable<DueDateOptionModel>> GetDueDateOptionsByLocationCodes(IEnumerable<string> locationCodes)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // On Oracle the SQL text is converted first; Dapper expands the locationCodes list
                // into one parameter per code for the IN clause. Codes come back upper-cased, and
                // DUEOPT is returned as the character code of its upper-cased letter, so 'd'
                // yields 68.
                var connectionString = _applicationContext.ConnectionInfo.IsOracle
                    ? getDueOptionsByLocationCodesQuery.ConvertToOracle()
                    : getDueOptionsByLocationCodesQuery;
                return await connection.QueryAsync<DueDateOptionModel>(connectionString, new { locationCodes });
            }
        }

        /// <summary>
        /// <see cref="ILocationListQueries.GetLocationCodesByOwners"/>
        /// </summary>
        public async Task<IEnumerable<string>> GetLocationCodesByOwners(IEnumerable<string> owners)
        {
            // An empty owners list returns an empty array before any connection is opened.
            if (!owners.Any())
            {
                return new string[] { };
            }
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var connectionString = _applicationContext.ConnectionInfo.IsOracle
                    ? getLocationCodesByOwnersQuery.ConvertToOracle()
                    : getLocationCodesByOwnersQuery;
                // Matching codes are returned upper-cased, one string per LOCLIST row whose OWNER
                // is in the list.
                return await connection.QueryAsync<string>(connectionString, new { owners });
            }
        }

        /// <summary>
        /// <see cref="ILocationListQueries.GetLocListSyncInfoAsync"/>
        /// </summary>
        public async Task<IEnumerable<LocListSyncModel>> GetLocListSyncInfoAsync(int skip, int take, SyncFilter filter = null, bool includeTotal = false)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // The builder-based query runs on a connection opened explicitly here.
                connection.Open();
                var parameters = new DynamicParameters();
                // QBuilder writes its values into the shared parameter bag, and ToString renders
                // SQL in the dialect chosen by the Oracle flag.
                var query = new DirectQueryLib.QueryBuilder.QBuilder(parameters, _applicationContext.ConnectionInfo.IsOracle);
                //Source fields
                var locListSource = query.AddSource("LOCLIST", "l");
                // LOCCODE is both selected and used as the ascending sort key, so pages follow
                // location-code order.
                locListSource.GetField("LOCCODE").Select().Sort("ASC");
                locListSource.GetField("DESCR").Select();
                locListSource.GetField("MODDATE").Select();
                locListSource.GetField("DUEOPT").Select();
                locListSource.GetField("CHOLDMINS").Select();
                locListSource.GetField("RHOLDMINS").Select();
                locListSource.GetField("LSAMPOWNER").Select();
                //Ownership field
                query.AddSelect($"CASE WHEN " + (_applicationContext.ConnectionInfo.IsOracle ? locationOwnershipsQuery.ConvertToOracle() : locationOwnershipsQuery) + " THEN 1 ELSE 0 END AS CurrentUserIsOwner");
                // The ownership condition refers to @userId, so this parameter must be bound
                // before the query runs.
                parameters.Add("userId", _applicationContext.UserId.Value);
                //Filtering
                if (filter?.Modified != null)
                {
                    // When a Modified date is given, only rows whose MODDATE is larger than it are
                    // kept; without it every location is returned.
                    query.GetFilter().AddLarger(locListSource.GetField("MODDATE"), filter.Modified.Value);
                }
                //Paging
                parameters.Add("Offset", skip);
                parameters.Add("Limit", take);
                if (includeTotal)
                {
                    // The total wrapper is applied before the paging wrapper, and that order is
                    // kept in both builder-based methods.
                    query.WrapTotal();
                }
                query.WrapPaging();
                var queryString = query.ToString();
                return await connection.QueryAsync<LocListSyncModel>(queryString, parameters);
            }
        }

        /// <summary>
        /// <see cref="ILocationListQueries.GetAvailableLocationsList"/>
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetAvailableLocationsList(IEnumerable<LocationFields> columns, PageRequest<LocationsFilter> request, bool ignoreOwnershipsAndCodeLimiting = false, FieldMapType mapDirection = FieldMapType.WebName)
        {
            // With no requested columns, an empty sequence is returned without querying.
            if (!columns.Any())
            {
                return Enumerable.Empty<Dictionary<string, object>>();
            }
            var parameters = new DynamicParameters();
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // Lists user fields declared in CIM_Fields for SUSERFLDS that also exist as real
                // USERFLDS columns, checked through USER_TAB_COLS on Oracle or
                // INFORMATION_SCHEMA.COLUMNS otherwise. HSEC is excluded in any letter case.
                var userFieldsDescriptionsQuery = getUserFieldsDescriptionsQuery.Replace("{userFieldExistenceClause}", _applicationContext.ConnectionInfo.IsOracle ? "EXISTS (SELECT 1 FROM USER_TAB_COLS col WHERE col.TABLE_NAME = 'USERFLDS' AND col.COLUMN_NAME = f.ColumnName)" : "EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS col WHERE col.COLUMN_NAME = f.ColumnName AND col.TABLE_NAME = 'USERFLDS')") + " AND UPPER(f.ColumnName) != 'HSEC'";
                // Each row maps by position to a (ColumnName, FieldName) tuple used later for
                // selection and key renaming.
                var userFieldDescriptions = await connection.QueryAsync<(string, string)>(userFieldsDescriptionsQuery);
                var query = new QBuilder(parameters, _applicationContext.ConnectionInfo.IsOracle);
                //Query params
                parameters.Add("userId", _applicationContext.UserId.Value);
                //Select fields
                var locListSource = query.AddSource("LOCLIST", "l");
                // User fields and comments are left-joined on the location code column, so a
                // location without a USERFLDS row or comment still appears with nulls. Only
                // comment number 0 of objects typed LOCATION is joined.
                var userFldsSource = query.AddSource(QJoin.Left, "USERFLDS", "uf", $"l.{LocationMapping.Map[LocationFields.Code].ColumnName} = uf.{LocationMapping.Map[LocationFields.Code].ColumnName}");
                var commentSource = query.AddSource(QJoin.Left, "LABOBJCOMMENTS", "c", $"OBJID = l.{LocationMapping.Map[LocationFields.Code].ColumnName} AND OBJTYPE = 'LOCATION' AND COMMENTNUMB = 0");
                foreach (var field in columns)
                {
                    // Each requested field is selected by its database column name and aliased
                    // with its mapped name for mapDirection.
                    locListSource.GetField(LocationMapping.Map[field].ColumnName, LocationMapping.Map[field][mapDirection]).Select();
                }
                foreach (var (columnName, fieldName) in userFieldDescriptions)
                {
                    // Every user field found above is selected with its FieldName as the alias.
                    userFldsSource.GetField(columnName, fieldName).Select();
                }
                // The quoted alias keeps "comment" in lower case on Oracle, which would otherwise
                // return unquoted aliases upper-cased.
                commentSource.GetField("COMMENTTEXT", "\"comment\"").Select();
                //Filtering
                if (request?.Filter != null)
                {
                    // Only filters on fields among the requested columns are applied.
                    foreach (var (filterField, filterEntry) in request.Filter.GetFiltersForSpecifiedFields(columns))
                    {
                        query.GetFilter().AddFilterEntry(locListSource.GetField(LocationMapping.Map[filterField].ColumnName), filterEntry);
                    }
                }
                //Code and ownership limits
                if (!ignoreOwnershipsAndCodeLimiting)
                {
                    // SL_LOCCODE_LIMITING holds comma-separated prefixes; each trimmed prefix
                    // excludes codes that start with it. For example "TMP, QA" adds NOT LIKE
                    // 'TMP%' and NOT LIKE 'QA%'. A null or empty setting adds no exclusion.
                    var slLocCodeLimiting = await connection.ExecuteScalarAsync<string>("SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SL_LOCCODE_LIMITING'");
                    foreach (var like in string.IsNullOrEmpty(slLocCodeLimiting) ? Enumerable.Empty<string>() : slLocCodeLimiting.Split(',').Select(x => x.Trim()))
                    {
                        query.GetFilter().AddExpression($"l.LOCCODE NOT LIKE '{QueryUtils.EscapeSymbolsForVarchar(like)}%'");
                    }
                    // The same ownership condition is used here as a filter, so only locations it
                    // allows for the user are returned.
                    query.GetFilter().AddExpression(_applicationContext.ConnectionInfo.IsOracle ? locationOwnershipsQuery.ConvertToOracle() : locationOwnershipsQuery);
                }
                //Sorting
                if (request != null)
                {
                    // The requested sort name is matched against the mapped field names for the
                    // current map direction. If nothing matches, or the match is not among the
                    // selected columns, sorting falls back to the code, so the ORDER BY always
                    // uses a selected column.
                    var sortField = LocationMapping.Map.Keys.FirstOrDefault(x => LocationMapping.Map[x][mapDirection] == request.SortField);
                    if (!columns.Contains(sortField))
                    {
                        sortField = LocationFields.Code;
                    }
                    var sortEntry = locListSource.GetField(LocationMapping.Map[sortField][mapDirection]);
                    // Asc sorts ascending; any other value sorts by the title of SortOrder.Desc.
                    if (request.SortOrder == SortOrder.Asc)
                    {
                        sortEntry.Sort("ASC");
                    }
                    else
                    {
                        sortEntry.Sort(SortOrder.Desc.GetTitle());
                    }
                    //Paging
                    parameters.Add("Offset", request.Skip);
                    parameters.Add("Limit", request.Take);
                    if (request.IncludeTotal)
                    {
                        query.WrapTotal();
                    }
                    query.WrapPaging();
                }
                //Exec query
                var queryString = query.ToString();
                // Dapper's untyped rows implement IDictionary<string, object>; ToList materialises
                // them so each row can be changed in place below.
                var result = (await connection.QueryAsync(queryString, parameters)).Select(x => (IDictionary<string, object>)x).ToList();
                //Oracle response conversions
                foreach (var row in result)
                {
                    //Column names conversion from UPPER case to PascalCase (default, lower), for Id child parent's cell value link
                    if (_applicationContext.ConnectionInfo.IsOracle)
                    {
                        // Oracle returns unquoted aliases upper-cased, so for each requested
                        // mapped name and user-field name an upper-case key is moved to the
                        // expected spelling, e.g. "locationCode" from "LOCATIONCODE". A key
                        // already present in the expected case is left alone.
                        foreach (var column in columns.Select(x => LocationMapping.Map[x][mapDirection]).Union(userFieldDescriptions.Select(x => x.Item2)))
                        {
                            if (!row.ContainsKey(column) && row.ContainsKey(column.ToUpperInvariant()))
                            {
                                row.Add(column, row[column.ToUpperInvariant()]);
                                row.Remove(column.ToUpperInvariant());
                            }
                        }
                        if (request != null && request.IncludeTotal)
                        {
                            // The total column is renamed to "Total" on Oracle so both dialects
                            // expose the same key.
                            row.Add("Total", row["TOTAL"]);
                            row.Remove("TOTAL");
                        }
                        // The sort helper column is dropped from every row; its key is upper-case
                        // on Oracle and "sortValue" otherwise.
                        row.Remove("SORTVALUE");
                    }
                    else
                    {
                        row.Remove("sortValue");
                    }
                    //0/1 to bool conversion
                    foreach (var field in new[] { LocationFields.DoInv, LocationFields.DoSpec, LocationFields.DoVal, LocationFields.DCopy })
                    {
                        // Each of the four flag fields, when selected, becomes false for "0", true
                        // for any other value such as 1, and null when the database value is null.
                        if (row.ContainsKey(LocationMapping.Map[field][mapDirection]))
                        {
                            row[LocationMapping.Map[field][mapDirection]] = row[LocationMapping.Map[field][mapDirection]]?.ToString() is string flagValue ? flagValue != "0" : (bool?)null;
                        }
                    }
                    //Timezone conversion
                    if (row[LocationMapping.Map[LocationFields.Moddate][mapDirection]] is DateTime modifiedValue)
                    {
                        // The modification date is shifted back by the connection's
                        // TimeZoneInMinutes and marked as UTC; with 120, 14:00 becomes 12:00 UTC.
                        // Non-DateTime values such as null stay unchanged.
                        row[LocationMapping.Map[LocationFields.Moddate][mapDirection]] = DateTime.SpecifyKind(modifiedValue.AddMinutes(-1 * _applicationContext.ConnectionInfo.TimeZoneInMinutes), DateTimeKind.Utc);
                    }
                }
                // The caller receives the converted rows as dictionaries keyed by mapped and
                // user-field names.
                return result;
            }
        }
    }
}
