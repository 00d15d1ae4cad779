/*
 * Reads and updates single rows of the SAMPLE table, keyed by sample number, using Dapper over the
 * connection held in a ConnectionInfo. Each method writes its SQL in SQL Server syntax with
 * @-prefixed parameters and opens the connection. When IsOracle is set, it rewrites the text with
 * DatabaseUtils.ConvertToOracle. The call runs inside a using block, so the connection is disposed
 * when the call ends. The methods share no state besides that ConnectionInfo and can be called in
 * any order.
 */
using Dapper;
using CalroTec.Exceptions;
using CalroTec.Models;
using CalroTec.Utils;
using CalroTec.Utils.Enums;
using CalroTec.Utils.Mappings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CalroTec.DataAccess
{
    internal class SampleQueries
    {
        /// <summary>
        /// Supplies the connection and the Oracle flag. Every method reads Connection once and
        /// disposes what it gets at the end of the call.
        /// </summary>
        private readonly ConnectionInfo _connectionInfo;

        public SampleQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        /// <summary>
        /// Returns null when no row has this sample number or when REPCOPIES is null. Dapper's
        /// QuerySingleOrDefault throws if more than one row matches.
        /// </summary>
        public int? GetRepCopiesBySampno(string sampno)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            var query = @"SELECT REPCOPIES FROM SAMPLE WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                // Only the SQL text is rewritten for Oracle. The same parameter bag is passed to
                // the query either way.
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                return conn.QuerySingleOrDefault<int?>(query, parms);
            }
        }

        /// <summary>
        /// Follows the same lookup pattern as the REPCOPIES read. It returns null for a missing row
        /// or a null DOINV.
        /// </summary>
        public int? GetDoInvBySampno(string sampno)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            var query = @"SELECT DOINV FROM SAMPLE WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                return conn.QuerySingleOrDefault<int?>(query, parms);
            }
        }

        public int? GetDoValBySampno(string sampno)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            var query = @"SELECT DOVAL FROM SAMPLE WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                return conn.QuerySingleOrDefault<int?>(query, parms);
            }
        }

        /// <summary>
        /// Returns null both for an unknown sample and for a null INITIALSTATE, so callers cannot
        /// tell the two apart from the result alone.
        /// </summary>
        public string GetInitialStateBySampno(string sampno)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            var query = @"SELECT INITIALSTATE FROM SAMPLE WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                return conn.QuerySingleOrDefault<string>(query, parms);
            }
        }

        public string GetLocCodeBySampno(string sampno)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            var query = @"SELECT LOCCODE FROM SAMPLE WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                return conn.QuerySingleOrDefault<string>(query, parms);
            }
        }

        public SampleModel GetSampleBySampno(string sampno)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            // The CASE turns ISREVIEWED into 0 or 1 under the alias IsReviewed so Dapper can map
            // it by name. A NULL ISREVIEWED fails the = 0 test and becomes 1.
            var query = @"SELECT SAMPNO, REPCOPIES, DOINV, DOVAL, PSSTATUS, LOCCODE, SAMPCOL, COLDATE, SUBDATE, DUEDATE, RDUEDATE, REQTIME, COLOKTIME,
OKTOCOLLECT, SSTATUS, SHIPTIME, SIGNUSER, COMPLETEDATE, REPDATE, REPNAME, INVDATE, INVNAME, VALDATE, VALUSER, LABRELEASETIME, PRODUCTOKTIME,
CASE WHEN ISREVIEWED = 0 THEN 0 ELSE 1 END AS IsReviewed
FROM SAMPLE WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                // Columns map to SampleModel members by name. An unknown sample number gives null.
                return conn.QuerySingleOrDefault<SampleModel>(query, parms);
            }
        }

        public void SaveSampleChanges(string sampno, IDictionary<WFEntityColumnModel, object> sampleChanges)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            var setClauses = new List<string>();
            // Sorting by column name gives the same statement text for the same set of columns,
            // whatever order the dictionary enumerates in.
            foreach(var kvp in sampleChanges.OrderBy(x => x.Key.Name))
            {
                if(kvp.Value is SqlExpressionValue sqlExpr) // value is raw sql and should not be parameterized
                    setClauses.Add($"{kvp.Key.Name} = {sqlExpr.Value}");
                else
                {
                    // The @p prefix keeps each change parameter apart from @sampno, even when the
                    // changed column is SAMPNO itself (@pSAMPNO).
                    setClauses.Add($"{kvp.Key.Name} = @p{kvp.Key.Name}");
                    parms.Add($"@p{kvp.Key.Name}", kvp.Value);
                }
            }
            var query = $@"UPDATE SAMPLE SET {string.Join(", ", setClauses)} WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                conn.Execute(query, parms);
            }
        }

        public bool SampReportHasPassed(string sampno)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            parms.Add("@minValidDate", new DateTime(1970, 1, 1)); // this is what existing workflow does.
            // NULLIF maps an empty REPNAME to NULL, so a blank name counts the same as no name.
            var query = @"SELECT CASE WHEN REPDATE IS NOT NULL AND REPDATE > @minValidDate AND NULLIF(REPNAME,'') IS NOT NULL THEN 1 ELSE 0 END FROM SAMPLE WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                return conn.QuerySingleOrDefault<int?>(query, parms) == 1;
            }
        }

        /// <summary>
        /// Applies the same test as SampReportHasPassed to INVDATE and INVNAME.
        /// </summary>
        public bool SampInvoiceHasPassed(string sampno)
        {
            var parms = new DynamicParameters();
            parms.Add("@sampno", sampno);
            parms.Add("@minValidDate", new DateTime(1970, 1, 1)); // this is what existing workflow does.
            var query = @"SELECT CASE WHEN INVDATE IS NOT NULL AND INVDATE > @minValidDate AND NULLIF(INVNAME,'') IS NOT NULL THEN 1 ELSE 0 END FROM SAMPLE WHERE SAMPNO = @sampno";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);
                return conn.QuerySingleOrDefault<int?>(query, parms) == 1;
            }
        }
    }
}
