/*
 * Reads, updates and deletes the ANALYSIS rows of one sample through Dapper, and on delete also
 * clears rows of related tables. Each method opens its own connection from the shared
 * ConnectionInfo inside a using block. It writes its SQL in SQL Server form and passes it through
 * DatabaseUtils.ConvertToOracle only when IsOracle is set. The existence check and the row query
 * for not-validated analyses apply the same condition.
 */
using Dapper;
using CalroTec.Models;
using CalroTec.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CalroTec.DataAccess
{
    internal class AnalysisQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public AnalysisQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        /// <summary>
        /// MIN over no rows still yields one row holding NULL, so a sample with no analyses, or
        /// with only NULL statuses, returns null; statuses 3 and 5 return 3.
        /// </summary>
        public int? GetMinimumStatusBySampno(string sampno)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@sampno", sampno);

            var sql = "SELECT MIN(ASTATUS) FROM ANALYSIS WHERE SAMPNO = @sampno";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                return connection.QuerySingleOrDefault<int?>(sql, parameters);
            }
        }

        public bool SampHasTest(string sampno)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@sampno", sampno);

            var sql = "SELECT 1 FROM ANALYSIS WHERE SAMPNO = @sampno";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                var result = connection.Query<int>(sql, parameters);

                return result != null && result.Any();
            }
        }

        public bool SampleHasNotValidatedAnalysis(string sampno)
        {
            var parameters = new DynamicParameters();
            // An analysis is not validated when its validation date is NULL or earlier than 1
            // January 1970, or when its validation user is NULL or empty, which NULLIF folds into
            // one test; a row dated 1960-05-01 with user AB therefore counts.
            var sql = "SELECT 1 FROM ANALYSIS WHERE SAMPNO = @sampno AND (AVALDATE IS NULL OR AVALDATE < @minValidDate OR NULLIF(AVALUSER, '') IS NULL)";

            parameters.Add("@sampno", sampno);
            parameters.Add("@minValidDate", new DateTime(1970, 1, 1));

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                var result = connection.Query<int>(sql, parameters);

                return result != null && result.Any();
            }
        }

        public void DeleteAnalysesBySampno(string sampno)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@sampno", sampno);
            // For sample S1 the LIKE pattern built below is S1_|_% and in LIKE each underscore
            // matches any single character while % matches any tail.
            parameters.Add("@extSampno", sampno + "_|_");

            using (var connection = _connectionInfo.Connection)
            {
                // The deletions run one by one with no transaction in this method: if one throws,
                // the later ones are skipped and the earlier ones stay done.
                connection.Open();

                var tables = new[] { "ANALYSIS", "NTRLTS", "RESULT", "REPLICATEGRAPHCONFIG", "RLSMPANL" };
                foreach (var table in tables)
                {
                    var query = "DELETE FROM " + table + " WHERE SAMPNO = @sampno";

                    if (_connectionInfo.IsOracle)
                        query = DatabaseUtils.ConvertToOracle(query);

                    connection.Execute(query, parameters);
                }

                var labObjectTables = new[] { "LABOBJCOMMENTS", "LABOBJMAILLIST", "LABOBJOBJECTS", "LABOBJSPECINFO" };
                foreach (var labObjectTable in labObjectTables)
                {
                    var query = "DELETE FROM " + labObjectTable + " WHERE OBJID LIKE CONCAT(@extSampno,'%') AND OBJTYPE IN ('SAMP_ANALYSIS','SAMP_ANALYSIS_REPL')";

                    if (_connectionInfo.IsOracle)
                        query = DatabaseUtils.ConvertToOracle(query);

                    connection.Execute(query, parameters);
                }

                // Runs before CONTAINER_HEADER is cleared because the subquery finds the container
                // numbers through those header rows; in the other order it would match nothing.
                var sql = "DELETE FROM CONTAINER_ANALYSIS WHERE CONT_NO IN (SELECT CONT_NO FROM CONTAINER_HEADER WHERE OBJID = @sampno)";

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                connection.Execute(sql, parameters);

                sql = "DELETE FROM CONTAINER_HEADER WHERE OBJID = @sampno";

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                connection.Execute(sql, parameters);

                sql = "DELETE FROM RESULTSPECS WHERE ObjectType = 'SAMPLE' AND ObjectID = @sampno";

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                connection.Execute(sql, parameters);
            }
        }

        public IEnumerable<AnalysisModel> GetAnalysesBySampno(string sampno)
        {
            var analyses = Enumerable.Empty<AnalysisModel>();
            var parameters = new DynamicParameters();
            parameters.Add("@sampno", sampno);

            // Codes starting with # are left out. The columns fill AnalysisModel properties by
            // name, and the rows are copied to an array while the connection is still open, giving
            // an empty array when none match.
            var sql = "SELECT ACODE, ADUEDATE, RADUEDATE FROM ANALYSIS WHERE ACODE NOT LIKE '#%' AND SAMPNO = @sampno";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                var result = connection.Query<AnalysisModel>(sql, parameters);

                if (result != null)
                    analyses = result.ToArray();
            }

            return analyses;
        }

        public IEnumerable<AnalysisModel> GetNotValidAnalysesBySampno(string sampno)
        {
            var analyses = Enumerable.Empty<AnalysisModel>();
            var parameters = new DynamicParameters();
            parameters.Add("@sampno", sampno);
            parameters.Add("@minValidDate", new DateTime(1970, 1, 1));

            // Same not-validated condition as SampleHasNotValidatedAnalysis, but unlike
            // GetAnalysesBySampno, codes starting with # are not excluded, and the validation date
            // and user are read as well.
            var sql = "SELECT ACODE, ADUEDATE, RADUEDATE, AVALDATE, AVALUSER FROM ANALYSIS WHERE SAMPNO = @sampno AND (AVALDATE IS NULL OR AVALDATE < @minValidDate OR NULLIF(AVALUSER, '') IS NULL)";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                var result = connection.Query<AnalysisModel>(sql, parameters);

                if (result != null)
                    analyses = result.ToArray();
            }

            return analyses;
        }

        internal void SaveAnalysisChanges(string sampno, string acode, IDictionary<WFEntityColumnModel, object> analysisChanges)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@sampno", sampno);
            parameters.Add("@acode", acode);

            // Assignments are ordered by column name, so the same set of changes always gives the
            // same statement text.
            var columnNames = new List<string>();

            foreach (var analysisChange in analysisChanges.OrderBy(x => x.Key.Name))
            {
                // A SqlExpressionValue carries SQL text that is written into the statement as is,
                // such as the text from SqlExpressionValue.GetNow. Any other value becomes a
                // parameter named @p plus the column name, so column ASTATUS is set through
                // @pASTATUS.
                var val = analysisChange.Value as SqlExpressionValue;

                if (val == null)
                {
                    columnNames.Add(analysisChange.Key.Name + " = @p" + analysisChange.Key.Name);
                    parameters.Add("@p" + analysisChange.Key.Name, analysisChange.Value);
                }
                else
                    columnNames.Add(analysisChange.Key.Name + " = " + val.Value);
            }

            var query = "UPDATE ANALYSIS SET " + string.Join(", ", columnNames) + " WHERE SAMPNO = @sampno AND ACODE = @acode";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    query = DatabaseUtils.ConvertToOracle(query);

                connection.Execute(query, parameters);
            }
        }
    }
}
