/*
 * Looks up a user's INITIALS in USERHEAD by user number, opening and disposing the connection from
 * ConnectionInfo on each call and converting the SQL when the database is Oracle.
 */
using Dapper;
using CalroTec.Models;
using System.Data;

namespace CalroTec.DataAccess
{
    internal class UserHeadQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public UserHeadQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public string GetInitialsByUserNumber(int userNumber)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@userNumber", userNumber);

            var sql = $@"SELECT INITIALS FROM USERHEAD WHERE UNUMBER = @userNumber";
            using (IDbConnection db = _connectionInfo.Connection)
            {
                db.Open();
                if (_connectionInfo.IsOracle)
                    sql = Utils.DatabaseUtils.ConvertToOracle(sql);
                // Null when no user has that number; more than one match throws.
                return db.QuerySingleOrDefault<string>(sql, parameters);
            }
        }
    }
}
