/*
 * Keeps the CIM_Departments and CIM_DepartmentGroups lookup tables in step with the ANALYSIS rows,
 * either by rebuilding them or by applying a delta, all inside one transaction. A full rebuild
 * empties the tables and then inserts departments before groups, because the group queries join on
 * the new department Ids. A delta inserts only departments and groups that are missing for
 * analyses modified in the window after lastUpdateDate up to updateDate. Clean then removes groups
 * that no analysis still matches, and after that any department left without a group. For Oracle,
 * '@' parameter markers become ':'.
 */
using Dapper;
using Priletor.Online.Common;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class DepartmentQueries : IDepartmentQueries
    {
        #region Variables
        /// <summary>
        /// Full load: every distinct non-empty ADEPT from analyses that have no modification date
        /// or were modified at or before updateDate. There is no existence check, so it relies on
        /// the table having been emptied first.
        /// </summary>
        private readonly string sqlDepartmentsInsertQuery = @"
INSERT INTO CIM_Departments(Department)
SELECT DISTINCT ADEPT
FROM ANALYSIS
WHERE (AMODDATE IS NULL OR AMODDATE <= @updateDate) AND NULLIF(ADEPT, '') IS NOT NULL
";
        /// <summary>
        /// Delta window is lastUpdateDate &lt; AMODDATE &lt;= updateDate: a row modified exactly at
        /// lastUpdateDate is skipped, one at updateDate is included, and rows with NULL AMODDATE
        /// never match. The LEFT JOIN with ed.Id IS NULL keeps departments that already exist from
        /// being inserted twice.
        /// </summary>
        private readonly string sqlDepartmentsUpdateQuery = @"
INSERT INTO CIM_Departments(Department)
SELECT DISTINCT a.ADEPT AS Department
FROM
	(SELECT ADEPT
	 FROM ANALYSIS
	 WHERE @lastUpdateDate < AMODDATE AND AMODDATE <= @updateDate AND NULLIF(ADEPT, '') IS NOT NULL) a
LEFT JOIN CIM_Departments ed ON a.ADEPT = ed.Department
WHERE ed.Id IS NULL";
        /// <summary>
        /// One group per distinct AREADOWNER and AOWNER of each department, with empty names stored
        /// as NULL; UNION merges an owner that appears in both columns into one row. The join finds
        /// no Ids unless the departments were inserted first.
        /// </summary>
        private readonly string sqlDepartmentGroupsInsertQuery = @"
INSERT INTO CIM_DepartmentGroups(DepartmentId, GroupName)
SELECT a.DepartmentId, a.GroupName
FROM (
  SELECT anl.GroupName, ed.Id AS DepartmentId
  FROM (
    SELECT DISTINCT ADEPT, NULLIF(AREADOWNER, '') AS GroupName
    FROM ANALYSIS
    WHERE (AMODDATE IS NULL OR AMODDATE <= @updateDate) AND NULLIF(ADEPT, '') IS NOT NULL
    UNION
    SELECT DISTINCT ADEPT, NULLIF(AOWNER, '') AS GroupName
    FROM ANALYSIS
    WHERE (AMODDATE IS NULL OR AMODDATE <= @updateDate) AND NULLIF(ADEPT, '') IS NOT NULL
  ) anl
    JOIN CIM_Departments ed ON ed.Department = anl.ADEPT
) a
";
        /// <summary>
        /// Same source as the full group load, but restricted to the delta window. Groups that
        /// already exist are skipped, and two NULL names count as a match so the NULL group is not
        /// inserted again.
        /// </summary>
        private readonly string sqlDepartmentGroupsUpdateQuery = @"
INSERT INTO CIM_DepartmentGroups(DepartmentId, GroupName)
SELECT a.DepartmentId, a.GroupName
FROM (
  SELECT anl.GroupName, ed.Id AS DepartmentId, edg.Id
  FROM (
    SELECT DISTINCT ADEPT, NULLIF(AREADOWNER, '') AS GroupName
    FROM ANALYSIS
    WHERE @lastUpdateDate < AMODDATE AND AMODDATE <= @updateDate AND NULLIF(ADEPT, '') IS NOT NULL

    UNION

    SELECT DISTINCT ADEPT, NULLIF(AOWNER, '') AS GroupName
    FROM ANALYSIS
    WHERE @lastUpdateDate < AMODDATE AND AMODDATE <= @updateDate AND NULLIF(ADEPT, '') IS NOT NULL
  ) anl
    JOIN CIM_Departments ed ON ed.Department = anl.ADEPT
    LEFT JOIN CIM_DepartmentGroups edg ON edg.DepartmentId = ed.Id AND (edg.GroupName = anl.GroupName OR (edg.GroupName IS NULL AND anl.GroupName IS NULL))
  WHERE edg.Id IS NULL
) a
";
        /// <summary>
        /// Finds groups whose department has no analysis with that name as AOWNER or AREADOWNER,
        /// blanks read as NULL. There is no date filter, so all analyses are checked.
        /// </summary>
        private readonly string sqlDepartmentGroupGetDataToRemove = @"
SELECT DISTINCT
    g.Id AS DepartmentGroupId
FROM
    CIM_DepartmentGroups g 
    JOIN CIM_Departments d ON  d.id = g.DepartmentId
    LEFT JOIN ANALYSIS a1 ON a1.ADEPT = d.Department AND " + QueryUtils.Equality("NULLIF(a1.AOWNER, '')", "g.GroupName") + @"
    LEFT JOIN ANALYSIS a2 ON a2.ADEPT = d.Department AND " + QueryUtils.Equality("NULLIF(a2.AREADOWNER, '')", "g.GroupName") + @"
WHERE
    a1.ACODE IS NULL
    AND a2.ACODE IS NULL
";
        /// <summary>
        /// Must run after the group deletes, because it removes departments that no longer have any
        /// group.
        /// </summary>
        private readonly string sqlDepartmentRemove = @"
DELETE CIM_Departments WHERE NOT EXISTS (SELECT 1 FROM CIM_DepartmentGroups WHERE CIM_Departments.Id = DepartmentId)
";
        /// <summary>
        /// {0} receives a comma-separated list of group Ids.
        /// </summary>
        private readonly string sqlDepartmentGroupRemove = "DELETE FROM CIM_DepartmentGroups WHERE Id IN ({0})";
        #endregion

        #region IDepartmentQueries Implementation

        private readonly IConnectionFactory connectionFactory;

        public DepartmentQueries(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Update the departments and department-groups based on the modified date (updateDate is the global update and the lastUpdateDate is the delta)
        /// </summary>
        public void UpdateAndClean(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            // ReadCommitted with a 30-minute timeout. No step commits until scope.Complete; an
            // exception disposes the scope uncompleted and rolls everything back.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 30, 0) }, TransactionScopeAsyncFlowOption.Enabled))
            using (var connection = connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();

                var isOracle = connectionInfo.Provider == DbProvider.Oracle;

                // A null lastUpdateDate selects the full rebuild.
                if (lastUpdateDate != null)
                {
                    //Update the Department and DepartmentGroup lists taking into account only the analyses modified since the last update.
                    connection.Execute(isOracle ? sqlDepartmentsUpdateQuery.Replace('@', ':') : sqlDepartmentsUpdateQuery, new { updateDate, lastUpdateDate });
                    connection.Execute(isOracle ? sqlDepartmentGroupsUpdateQuery.Replace('@', ':') : sqlDepartmentGroupsUpdateQuery, new { updateDate, lastUpdateDate });
                    // Cleaning happens only on the delta path; a full rebuild leaves no stale
                    // rows.
                    Clean(connection, isOracle);
                }
                else
                {
                    //Rebuilt all department/department-groups data instantly
                    connection.Execute("DELETE FROM CIM_AggrSampleADept");
                    connection.Execute("DELETE FROM CIM_DepartmentGroups");
                    connection.Execute("DELETE FROM CIM_Departments");
                    connection.Execute(isOracle ? sqlDepartmentsInsertQuery.Replace('@', ':') : sqlDepartmentsInsertQuery, new { updateDate });
                    connection.Execute(isOracle ? sqlDepartmentGroupsInsertQuery.Replace('@', ':') : sqlDepartmentGroupsInsertQuery, new { updateDate });
                }

                scope.Complete();
            }
        }

        #endregion

        private void Clean(IDbConnection connection, bool isOracle)
        {
            // Rows are copied into case-insensitive dictionaries, so the "DepartmentGroupId"
            // lookup works whatever casing the provider gives the column name.
            var query = connection.Query(isOracle ? sqlDepartmentGroupGetDataToRemove.ConvertToOracle() : sqlDepartmentGroupGetDataToRemove, buffered: true).Select(x => new Dictionary<string, object>((IDictionary<string, object>)x, StringComparer.InvariantCultureIgnoreCase));
            if (!query.Any())
                return;

            var allIds = query.Select(x => x["DepartmentGroupId"].ToString()).Distinct().ToList();
            //Avoid too array too long error
            var splittedAllIds = allIds.SplitList(ConfigurationConstants.MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE);

            foreach (var ids in splittedAllIds)
            {
                //Separate by comas
                var idsString = string.Join<string>(", ", ids);
                connection.Execute(string.Format(sqlDepartmentGroupRemove, idsString));
            }

            connection.Execute(sqlDepartmentRemove);
        }
    }
}
