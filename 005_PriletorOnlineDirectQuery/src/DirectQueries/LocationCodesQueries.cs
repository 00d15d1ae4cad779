/*
 * Keeps a table of location codes and a table of their group rows in step with the location codes
 * found on samples, and answers paged and ranked location-code lookups for the current user.
 * UpdateAndClean runs in one transaction. It empties a staging table and refills it from samples:
 * all of them up to the update date, or only those modified since the last update. It then
 * refreshes descriptions, adds missing codes and group rows, and on the incremental path calls
 * Clean to drop group rows and codes that no sample backs any more. The read methods take
 * provider-specific SQL (Oracle or SQL Server) from properties; GetPagingEngine sets the filter
 * and sort fields that the Sql property reads, so they must be set before Sql is evaluated.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Transactions;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class LocationCodesQueries : ILocationCodesQueries
    {
        /// <summary>
        /// Used by every method to open connections for the given or current connection info.
        /// </summary>
        private readonly IConnectionFactory connectionFactory;
        /// <summary>
        /// Set only by the two-argument constructor; the read methods and the Sql properties
        /// dereference it, so they need that constructor.
        /// </summary>
        private readonly IApplicationContext applicationContext;

        private readonly string sqlInitLocationCodeStaging =
            @"INSERT INTO CIM_LocationCodeStaging
SELECT * FROM
(
    SELECT DISTINCT UPPER(RTRIM(LOCCODE)) AS LOCCODE, MAX(LOCDESCR) AS LOCDESCR, OWNER, SREADOWNER FROM SAMPLE WHERE NULLIF(RTRIM(LOCCODE), '') IS NOT NULL AND (MODDATE IS NULL OR MODDATE <= @updateDate) GROUP BY UPPER(RTRIM(LOCCODE)), OWNER, SREADOWNER
) data";

        private readonly string sqlInsertNewLocationCodeStaging =
@"INSERT INTO CIM_LocationCodeStaging
SELECT * FROM
(
    SELECT DISTINCT UPPER(RTRIM(LOCCODE)) AS LOCCODE, MAX(LOCDESCR) AS LOCDESCR, OWNER, SREADOWNER FROM SAMPLE WHERE NULLIF(RTRIM(LOCCODE), '') IS NOT NULL AND MODDATE > @lastUpdateDate AND MODDATE <= @updateDate GROUP BY UPPER(RTRIM(LOCCODE)), OWNER, SREADOWNER
) data
";

        /// <summary>
        /// SQL Server form: takes the greatest staged description per code and writes it only where
        /// it differs from the stored one.
        /// </summary>
        private readonly string sqlUpdateLocationCodeMsSql =
@"UPDATE oldLcode
SET oldLcode.Description = newLcode.LOCDESCR
FROM CIM_LocationCodes oldLcode
JOIN
(SELECT LOCCODE, MAX(LOCDESCR) AS LOCDESCR from CIM_LocationCodeStaging GROUP BY LOCCODE) newLcode ON oldLcode.LocationCode = newLcode.LOCCODE
WHERE newLcode.LOCDESCR != oldLcode.Description";

        /// <summary>
        /// Oracle form of the same update: a correlated subquery supplies the greatest description,
        /// and EXISTS limits the update to codes whose staged value differs.
        /// </summary>
        private readonly string sqlUpdateLocationCodeOracle =
@"UPDATE CIM_LocationCodes oldLcode
SET oldLcode.Description = (SELECT MAX(LOCDESCR)
FROM CIM_LOCATIONCODESTAGING cl
WHERE cl.LOCCODE = oldLcode.LocationCode
GROUP BY LOCCODE)
WHERE EXISTS (SELECT newLcode.LOCDESCR
FROM
(SELECT LOCCODE, MAX(LOCDESCR) AS LOCDESCR from CIM_LocationCodeStaging GROUP BY LOCCODE) newLcode
WHERE newLcode.LOCDESCR != oldLcode.Description AND oldLcode.LocationCode = newLcode.LOCCODE)";

        /// <summary>
        /// The left join with lc.Id IS NULL keeps only codes not yet stored; grouping stores one
        /// row per code with its greatest description.
        /// </summary>
        private readonly string sqlInsertNewLocationCodes =
@"INSERT INTO CIM_LocationCodes(LocationCode, Description)
SELECT LOCCODE, MAX(LOCDESCR)
FROM CIM_LocationCodeStaging lcs 
LEFT JOIN CIM_LocationCodes lc ON lc.LocationCode = lcs.LOCCODE
 WHERE lc.Id IS NULL
 GROUP BY lcs.LOCCODE";

        /// <summary>
        /// Three branches add owner groups, read-owner groups, and one NULL-group row for a code
        /// whose staged rows have neither and that has no group row yet. Each branch skips pairs
        /// already present, and UNION drops duplicate pairs.
        /// </summary>
        private readonly string sqlInsertNewLocationCodeGroups =
@"INSERT INTO CIM_LocationCodeGroups(LocationCodeId, GroupName)
 SELECT lc.Id, lcs.SOWNER
 FROM CIM_LocationCodeStaging lcs
 JOIN CIM_LocationCodes lc ON lc.LocationCode = lcs.LOCCODE
 LEFT JOIN CIM_LocationCodeGroups lcg ON lcs.SOWNER = lcg.GroupName AND lcg.LocationCodeId = lc.Id
 WHERE NULLIF(RTRIM(lcs.SOWNER), '') IS NOT NULL
 AND lcg.Id IS NULL

 UNION

 SELECT lc.Id, lcs.SREADOWNER
 FROM CIM_LocationCodeStaging lcs
 JOIN CIM_LocationCodes lc ON lc.LocationCode = lcs.LOCCODE
 LEFT JOIN CIM_LocationCodeGroups lcg ON lcs.SREADOWNER = lcg.GroupName AND lcg.LocationCodeId = lc.Id
 WHERE NULLIF(RTRIM(lcs.SREADOWNER), '') IS NOT NULL
 AND lcg.Id IS NULL

 UNION

 SELECT lc.Id, NULL
 FROM CIM_LocationCodeStaging lcs
 JOIN CIM_LocationCodes lc ON lc.LocationCode = lcs.LOCCODE
 LEFT JOIN CIM_LocationCodeGroups lcg ON lc.Id = lcg.LocationCodeId
 WHERE lcg.Id IS NULL AND NULLIF(RTRIM(lcs.SREADOWNER), '') IS NULL AND NULLIF(RTRIM(lcs.SOWNER), '') IS NULL";

        /// <summary>
        /// Finds group rows that no sample supports: the left join matches each code and group name
        /// against every sample's owner and read-owner pairs, and rows with no match (SAMPNO null)
        /// are returned with the group id and the code id. This scan is not limited by date.
        /// </summary>
        private readonly string sqlLocationCodeGroupsGetDataToRemove =
            $@"
SELECT
    g.Id AS GroupId,
    g.LocationCodeId
FROM
    CIM_LocationCodeGroups g
    JOIN CIM_LocationCodes c ON g.LocationCodeId = c.Id
    LEFT JOIN
        (SELECT DISTINCT SAMPNO, UPPER(RTRIM(LOCCODE)) AS LocationCode, NULLIF(RTRIM(OWNER), '') AS GroupName FROM SAMPLE WHERE NULLIF(RTRIM(LOCCODE), '') IS NOT NULL
        UNION
        SELECT DISTINCT SAMPNO, UPPER(RTRIM(LOCCODE)) AS LocationCode, NULLIF(RTRIM(SREADOWNER), '') AS GroupName FROM SAMPLE WHERE NULLIF(RTRIM(LOCCODE), '') IS NOT NULL
    ) s ON c.LocationCode = s.LocationCode AND {QueryUtils.Equality("g.GroupName", "s.GroupName", false)}
WHERE
    s.SAMPNO IS NULL
";

        /// <summary>
        /// Extra WHERE text for the Sql property, empty for no filter.
        /// </summary>
        private string filterOfQuery = "";
        /// <summary>
        /// ORDER BY text for the Sql property.
        /// </summary>
        private string sortOfQuery = "LocationCode";

        public LocationCodesQueries(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        public LocationCodesQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            this.applicationContext = applicationContext;
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// A null lastUpdateDate rebuilds both tables from scratch; any other value applies only
        /// samples changed since that date.
        /// </summary>
        public void UpdateAndClean(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            // Required joins an ambient transaction if one exists; the 30-minute timeout covers
            // the full-rebuild path.
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions()
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                Timeout = new TimeSpan(0, 30, 0)
            }, TransactionScopeAsyncFlowOption.Enabled))
            {
                // The connection is opened inside the scope so it can enlist in the ambient
                // transaction.
                using (var connection = connectionFactory.GetConnection(connectionInfo))
                {
                    connection.Open();

                    // Emptied first so the statements below see only this run's rows.
                    connection.Execute("TRUNCATE TABLE CIM_LocationCodeStaging");

                    var isOracle = connectionInfo.Provider == DbProvider.Oracle;
                    if (lastUpdateDate != null)
                    {
                        // Oracle binds parameters with ':'; the statement uses '@' only before
                        // parameter names, so swapping every '@' is enough.
                        connection.Execute(isOracle
                                ? sqlInsertNewLocationCodeStaging.Replace('@', ':')
                                : sqlInsertNewLocationCodeStaging,
                            new { lastUpdateDate, updateDate });
                        // Descriptions are refreshed before inserts so only codes that existed
                        // already are compared.
                        connection.Execute(isOracle ? sqlUpdateLocationCodeOracle : sqlUpdateLocationCodeMsSql);
                        connection.Execute(sqlInsertNewLocationCodes);
                        connection.Execute(sqlInsertNewLocationCodeGroups);

                        // Clean runs only here; the full rebuild has nothing stale to remove.
                        Clean(connection, isOracle);
                    }
                    else
                    {
                        // Group rows are emptied before the codes they point to.
                        connection.Execute("TRUNCATE TABLE CIM_LocationCodeGroups");
                        connection.Execute("TRUNCATE TABLE CIM_LocationCodes");

                        connection.Execute(isOracle
                                ? sqlInitLocationCodeStaging.Replace('@', ':')
                                : sqlInitLocationCodeStaging,
                            new { updateDate });
                        connection.Execute(sqlInsertNewLocationCodes);
                        connection.Execute(sqlInsertNewLocationCodeGroups);
                    }
                }
                
                // Reached only when every statement has succeeded; if an exception skips it,
                // disposing the scope rolls all of it back.
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Oracle numbers the ordered rows with ROWNUM and keeps RN in (Offset, Offset + Limit], so
        /// Offset 20 and Limit 10 give rows 21 to 30. SQL Server pages with OFFSET/FETCH. In both,
        /// count(*) over() is computed before paging, so Total is the full match count.
        /// </summary>
        protected string Sql => applicationContext.ConnectionInfo.Provider == DbProvider.Oracle
            ?
            $@"
SELECT * FROM
    (SELECT ROWNUM RN, count(*) over() AS Total, res0.*
    FROM
        (SELECT DISTINCT l.LocationCode, l.Description
        FROM
            CIM_LocationCodeGroups g
            JOIN CIM_LocationCodes l ON g.LocationCodeId = l.Id
        WHERE
            (
{OwnershipsQGen.GetLocCodeOwnSql("g", ":UserId")}
            )
            {this.filterOfQuery}
        ORDER BY {this.sortOfQuery} NULLS FIRST) res0
    ) res1
WHERE res1.RN > :Offset AND res1.RN <= (:Offset + :Limit)
"
            :
            $@"
  SELECT DISTINCT
    l.LocationCode,
    l.Description,
    count(*) over() AS Total
  FROM
    CIM_LocationCodeGroups g
    JOIN CIM_LocationCodes l ON g.LocationCodeId = l.Id
  WHERE
        (
{OwnershipsQGen.GetLocCodeOwnSql("g", "@UserId")}
        )
    {this.filterOfQuery}
  GROUP BY l.LocationCode, l.Description
  ORDER BY {this.sortOfQuery}
  OFFSET @Offset ROWS FETCH NEXT @Limit ROWS ONLY
";

        /// <summary>
        /// Counts samples per code submitted between DateFrom and DateTo that the ownership clause
        /// lets the user see, takes the greatest description, and returns the Top codes with the
        /// most samples first.
        /// </summary>
        protected string SqlTop => applicationContext.ConnectionInfo.Provider == DbProvider.Oracle
            ? $@"
SELECT * FROM
    (SELECT
        LocCode, MAX(Description) AS Description, count(*) as CountResult
    FROM
        (SELECT
            s.LOCCODE AS LocCode,
            s.LOCDESCR AS Description
        FROM
            (SELECT * FROM SAMPLE WHERE SUBDATE >= :DateFrom AND SUBDATE <= :DateTo) s
        WHERE
{OwnershipsQGen.GetSmpOwnSql("s", ":UserId", true)}
        ) t
    GROUP BY LocCode
    ORDER BY CountResult DESC) t2
WHERE
    ROWNUM <= :Top
"
            : $@"
SELECT TOP (@Top) * FROM
    (SELECT
        LocCode, MAX(Description) AS Description, count(*) as CountResult
    FROM
        (SELECT
            s.LOCCODE AS LocCode,
            s.LOCDESCR AS Description
        FROM
            (SELECT * FROM SAMPLE WHERE SUBDATE >= @DateFrom AND SUBDATE <= @DateTo) s
        WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
        ) t
    GROUP BY LocCode) t2
ORDER BY t2.CountResult DESC
";

        /// <summary>
        /// Counts only samples that have a log entry in the date window whose state is a retired
        /// state for samples; DISTINCT SampleId counts each sample once even with several such
        /// entries.
        /// </summary>
        protected string SqlTopCompleted => applicationContext.ConnectionInfo.Provider == DbProvider.Oracle ?
            $@"
SELECT * FROM
    (SELECT
        t1.LocCode, MAX(Description) AS Description,
        COUNT(*) AS CountResult
    FROM
        (
        SELECT
            s.LOCCODE AS LocCode,
            s.LOCDESCR AS Description
        FROM
            (SELECT DISTINCT
                SampleId
            FROM
                CIM_SAMPLELOG
            WHERE 
                CHANGEDON > :DateFrom AND CHANGEDON <= :DateTo
                AND CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
            ) cs
            LEFT JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
        WHERE
{OwnershipsQGen.GetSmpOwnSql("s", ":UserId", true)}
        ) t1
    GROUP BY
        t1.LocCode
    ORDER BY
        COUNT(*) DESC)
WHERE
    ROWNUM <= :Top
"
            :
            $@"
SELECT TOP (@Top)
    t1.LocCode, MAX(Description) AS Description,
    COUNT(*) AS CountResult
FROM
    (
        SELECT
            s.LOCCODE AS LocCode,
            s.LOCDESCR AS Description
        FROM
            (SELECT DISTINCT
                SampleId
            FROM
                CIM_SAMPLELOG
            WHERE
                CHANGEDON BETWEEN @DateFrom AND @DateTo
                AND CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
            ) cs
            LEFT JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
        WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
    ) t1
GROUP BY
    t1.LocCode
ORDER BY
    COUNT(*) DESC
";

        public IEnumerable<LocationCodeModel> GetPagingEngine(int skip, int take, string sortField, SortOrder sortOrder, LocListFilter filter)
        {
            // The filter and sort are held in fields, so each call first sets them back to no
            // filter and an ascending sort on the code; nothing carries over from an earlier call.
            this.filterOfQuery = "";
            this.sortOfQuery = "LocationCode";
            // The filter is added only for a non-empty code; the provider flag is passed so the
            // LIKE text suits the database.
            if (filter != null && !string.IsNullOrEmpty(filter.LocCode))
                this.filterOfQuery =
                    "AND "
                    + QueryUtils.Like(
                        filter,
                        f => f.LocCode,
                        "l.LocationCode",
                        applicationContext.ConnectionInfo.Provider == DbProvider.Oracle,
                        true
                    );

            // Only a descending sort on the code field adds anything: " DESC" after the code.
            if (string.Equals(sortField, LocationSortFields.Name.GetTitle(), StringComparison.InvariantCultureIgnoreCase) && sortOrder == SortOrder.Desc)
                this.sortOfQuery += " DESC";

            // Dapper's Query buffers results by default, so the rows are already read before the
            // connection is closed below.
            using (IDbConnection connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                IEnumerable<LocationCodeModel> res = connection.Query<LocationCodeModel>(Sql, new
                {
                    applicationContext.UserId,
                    LocCode = filter?.LocCode,
                    Offset = skip,
                    Limit = take
                });
                connection.Close();

                return res;
            }
        }

        /// <summary>
        /// completedSamplesOnly chooses between counting retired samples by log date and all
        /// samples by submission date.
        /// </summary>
        public async Task<IEnumerable<LocListModel>> Top(DateTime from, DateTime to, bool completedSamplesOnly, int limit)
        {
            using (IDbConnection connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                connection.Open();
                IEnumerable<LocListModel> res = await connection.QueryAsync<LocListModel>(
                    completedSamplesOnly ? this.SqlTopCompleted : this.SqlTop,
                    new
                    {
                        applicationContext.UserId,
                        Top = limit,
                        DateFrom = from,
                        DateTo = to
                    });
                connection.Close();

                // ToList hands back a list rather than the enumerable Dapper returned.
                return res.ToList();
            }
        }

        /// <summary>
        /// Called inside UpdateAndClean's transaction on the incremental path, after the new group
        /// rows are inserted.
        /// </summary>
        private void Clean(IDbConnection connection, bool isOracle)
        {
            // Rows are copied into dictionaries with case-insensitive keys, so "GroupId" is found
            // whether the provider returns the alias as written or upper-cased.
            var selectedGroups = connection.Query(
                    isOracle ? sqlLocationCodeGroupsGetDataToRemove.ConvertToOracle() : sqlLocationCodeGroupsGetDataToRemove)
                .Select(x => new Dictionary<string, object>((IDictionary<string, object>)x, StringComparer.InvariantCultureIgnoreCase));

            if (!selectedGroups.Any()) 
                return;

            // Distinct ids are split into chunks no larger than the IN-clause limit; with a limit
            // of 1000, 2500 ids would give three deletes of 1000, 1000 and 500.
            foreach (var list in selectedGroups.Select(x => x["GroupId"].ToString()).Distinct().ToList().SplitList(ConfigurationConstants.MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE))
            {
                // An empty chunk becomes IN (NULL), which matches no row.
                var argString = list.Count > 0 ? string.Join(", ", list) : "NULL";
                connection.Execute("DELETE FROM CIM_LocationCodeGroups WHERE Id IN (" + argString + ")");
            }
            // A location code whose group rows were selected for removal is deleted only once it
            // has no group rows left; a code whose other groups still have samples stays.
            foreach (var list in selectedGroups.Select(x => x["LocationCodeId"].ToString()).Distinct().ToList().SplitList(ConfigurationConstants.MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE))
            {
                // Runs after the group deletes above, so the NOT EXISTS check sees those rows
                // gone.
                var argString = list.Count > 0 ? string.Join(", ", list) : "NULL";
                connection.Execute("DELETE FROM CIM_LocationCodes WHERE Id IN (" + argString + ") AND NOT EXISTS (SELECT 1 FROM CIM_LocationCodeGroups g WHERE g.LocationCodeId = CIM_LocationCodes.Id)");
            }
        }
    }
}
