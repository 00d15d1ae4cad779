/*
 * Tells whether a sample has at least one violated result, counting only result rows whose
 * RESULTPART is MEAN_AVG or empty.
 */
using Dapper;
using CalroTec.Models;
using CalroTec.Utils;
using System.Data;
using System.Linq;

namespace CalroTec.DataAccess
{
    internal class ResultQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public ResultQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public bool SampleHasViolatedResult(string sampno)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@sampno", sampno);

            // A violation is any VIOLTYPE above 0; rows with another RESULTPART value are ignored
            // even when violated.
            var sql = "SELECT 1 FROM RESULT WHERE SAMPNO = @sampno AND VIOLTYPE > 0 AND RESULTPART IN ('MEAN_AVG', '')";

            using (IDbConnection connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                var result = connection.Query<int>(sql, parameters);

                return result != null && result.Any();
            }
        }
    }
}
