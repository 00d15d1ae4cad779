/*
 * Reads the samples and analyses that belong to a named batch in BATCHSAMPS. The first method
 * lists the batch's distinct BATCH_ANALYSES values. The second joins the batch rows to SAMPLE and
 * ANALYSIS to list each sample and analysis code pair, narrowed by an optional caller-supplied
 * filter and code list.
 */
using Dapper;
using CalroTec.Models;
using CalroTec.Utils;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace CalroTec.DataAccess
{
    internal class BatchSampsQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public BatchSampsQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public IEnumerable<string> GetDistinctAnalysesByBatchName(string batchName)
        {
            var analysesCodes = new string[0];
            var parameters = new DynamicParameters();
            parameters.Add("@batchName", batchName);

            var sql = "SELECT DISTINCT BATCH_ANALYSES AS BatchAnalyses FROM BATCHSAMPS WHERE BATCH_NAME = @batchName";

            using (IDbConnection connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                // Returns an empty array when the batch has no rows.
                var result = connection.Query<string>(sql, parameters);

                if (result != null)
                    analysesCodes = result.ToArray();
            }

            return analysesCodes;
        }

        public IEnumerable<SampleAnalysisModel> GetSamplesAnalysesByBatchName(string batchName, string additionalFilter = null, string[] analysesCodes = null)
        {
            var results = new SampleAnalysisModel[0];
            var parameters = new DynamicParameters();

            parameters.Add("@batchName", batchName);

            var sql = new StringBuilder("SELECT BATCH_SAMPNO AS SampleId, ANALYSIS.ACODE AS AnalysisCode FROM BATCHSAMPS " +
                            "INNER JOIN SAMPLE ON BATCHSAMPS.BATCH_SAMPNO = SAMPLE.SAMPNO " +
                            "INNER JOIN ANALYSIS ON ANALYSIS.SAMPNO = SAMPLE.SAMPNO " +
                            "WHERE BATCH_NAME = @batchName");

            // The filter text is inserted as SQL inside parentheses, so an OR in it stays grouped
            // and cannot widen the batch condition.
            if (!string.IsNullOrEmpty(additionalFilter))
                sql.Append(" AND (" + additionalFilter + ")");

            // Codes are inlined as quoted literals with quotes doubled, so PH and O'X give ACODE
            // IN ('PH','O''X'); a null or empty array adds no code condition, and every analysis
            // of the batch is returned.
            if (analysesCodes != null && analysesCodes.Length > 0)
                sql.Append(string.Format(" AND (ANALYSIS.ACODE IN ({0}))", string.Join(",", analysesCodes.Select(x => $"'{x?.Replace("'", "''")}'"))));

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                var queryText = sql.ToString();

                if (_connectionInfo.IsOracle)
                    queryText = DatabaseUtils.ConvertToOracle(queryText);

                var samples = connection.Query<SampleAnalysisModel>(queryText, parameters);

                if (samples != null)
                    results = samples.ToArray();
            }

            return results;
        }
    }
}
