/*
 * Reads the current date and time from the database server by calling a GETLOCALDATE function. It
 * uses separate query text for Oracle and for SQL Server.
 */
using Dapper;
using CalroTec.Exceptions;
using CalroTec.Models;
using CalroTec.Utils;
using System;

namespace CalroTec.DataAccess
{
    internal class ServiceQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public ServiceQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public DateTime GetDatabaseServerTime()
        {
            // Both texts are written out directly, so no ConvertToOracle step is needed. The
            // Oracle form selects from DUAL and casts the result to DATE.
            var query = _connectionInfo.IsOracle ? "SELECT CAST(GETLOCALDATE() AS DATE) FROM DUAL" : "SELECT dbo.GETLOCALDATE()";
            using (var conn = _connectionInfo.Connection)
            {
                conn.Open();
                var result = conn.QuerySingleOrDefault<DateTime?>(query);
                if(result == null)
                    throw new CalroTecException($"Error getting server time.");
                return result.Value;
            }
        }
    }
}
