/*
 * Appends one row to CIM_SampleLog recording a sample's state, stamped with the time from the
 * database's GETLOCALDATE function rather than the client clock.
 */
using Dapper;
using CalroTec.Models;
using CalroTec.Utils;

namespace CalroTec.DataAccess
{
    internal class SampleLogQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public SampleLogQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public void InsertLogEntry(string sampleId, string currentState)
        {
            var parameters = new Dapper.DynamicParameters();
            parameters.Add("@sampno", sampleId);
            parameters.Add("@currentState", currentState);
            // The dbo. schema prefix is added only for SQL Server; for Oracle, GETLOCALDATE is
            // written unqualified before the conversion runs.
            var sql = "INSERT INTO CIM_SampleLog (SampleId, ChangedOn, CurrentState) VALUES(@sampno, " + (_connectionInfo.IsOracle ? "" : "dbo.") + "GETLOCALDATE(), @currentState)";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                connection.Execute(sql, parameters);
            }
        }
    }
}
