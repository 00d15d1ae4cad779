/*
 * Reads options from the SYSMGR table by option name with Dapper: flags from SYSMGRBVAL, text from
 * SYSMGRVAL, and five alias labels as one pivoted row. Each method opens the connection it gets
 * from ConnectionInfo, rewrites the SQL for Oracle when IsOracle is set, runs one query and
 * disposes the connection when the using block ends.
 */
using Dapper;
using CalroTec.Models;
using System.Data;

namespace CalroTec.DataAccess
{
    internal class SysMgrQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public SysMgrQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        /// <summary>
        /// A missing row or a NULL value returns defaultValue, which is true unless given; any
        /// number maps to a bool, so 0 gives false and 1 or -1 gives true.
        /// </summary>
        public bool GetBoolByName(string name, bool defaultValue = true)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@optName", name);

            var sql = $@"SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = @optName";
            using (IDbConnection db = _connectionInfo.Connection)
            {
                db.Open();
                if (_connectionInfo.IsOracle)
                    sql = Utils.DatabaseUtils.ConvertToOracle(sql);
                // QuerySingleOrDefault throws if more than one row has this option name.
                int? res = db.QuerySingleOrDefault<int?>(sql, parameters);

                if (res == null)
                    return defaultValue;

                return res != 0;
            }
        }

        public string GetStringByName(string name)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@optName", name);

            var sql = $@"SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = @optName";
            using (IDbConnection db = _connectionInfo.Connection)
            {
                db.Open();
                if (_connectionInfo.IsOracle)
                    sql = Utils.DatabaseUtils.ConvertToOracle(sql);
                // Null when no row matches; more than one match throws.
                return db.QuerySingleOrDefault<string>(sql, parameters);
            }
        }

        public DesktopAliasesModel GetDesktopAliases()
        {
            // Each MAX(CASE ...) keeps the value of its own option and ignores the other rows,
            // folding up to five rows into one; an absent option leaves its column NULL.
            string sql = @"
SELECT
    MAX(CASE SYSMGROPT WHEN 'SCNAME1' THEN SYSMGRVAL ELSE NULL END) AS SampleCollector,
    MAX(CASE SYSMGROPT WHEN 'LRFNAME1' THEN SYSMGRVAL ELSE NULL END) AS LogBatch,
    MAX(CASE SYSMGROPT WHEN 'PONAME1' THEN SYSMGRVAL ELSE NULL END) AS PONumber,
    MAX(CASE SYSMGROPT WHEN 'PJNAME1' THEN SYSMGRVAL ELSE NULL END) AS Project,
    MAX(CASE SYSMGROPT WHEN 'LNAME1' THEN SYSMGRVAL ELSE NULL END) AS LocationCode
FROM
    SYSMGR
WHERE
    SYSMGROPT IN ('SCNAME1', 'LRFNAME1', 'PONAME1', 'PJNAME1', 'LNAME1')
";
            using (IDbConnection db = _connectionInfo.Connection)
            {
                db.Open();
                if (_connectionInfo.IsOracle)
                    sql = Utils.DatabaseUtils.ConvertToOracle(sql);
                return db.QueryFirstOrDefault<DesktopAliasesModel>(sql);
            }
        }
    }
}
