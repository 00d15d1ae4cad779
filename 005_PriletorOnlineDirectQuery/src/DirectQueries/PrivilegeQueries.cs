/*
 * Reads, reports and toggles a user's privileges, which are stored as URESOURCE rows of the PRIV
 * type. Both the report and the toggle first load the user's held privilege names as a set through
 * the private reader. The report compares that set with the Privilege enum names, and the toggle
 * uses it to choose a DELETE or an INSERT. The toggle's read and write run one after the other on
 * separate connections.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// User privileges: a held privilege is a URESOURCE row of type PRIV whose value is the
    /// privilege name. The privileges known to this application are the Privilege names.
    /// </summary>
    public class PrivilegeQueries : IPrivilegeQueries
    {
        /// <summary>
        /// Every read, insert and delete here filters on or writes URTYPE with this value, so the
        /// user's other resource types are not touched.
        /// </summary>
        private const string PRIVILEGE_TYPE = "PRIV";

        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public PrivilegeQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Every known privilege, each marked with whether the user holds it.
        /// </summary>
        public async Task<IEnumerable<PrivilegeModel>> GetPrivileges(int userId)
        {
            var held = await GetUserPrivilegesAsync(userId);

            // The list follows Enum.GetNames, so it has each enum name once; held values that
            // match no enum name are not reported.
            return Enum.GetNames(typeof(Privilege))
                .Select(name => new PrivilegeModel { Name = name, Value = held.Contains(name) })
                .ToList();
        }

        /// <summary>
        /// Grants the privilege when the user lacks it and withdraws it when the user holds it.
        /// </summary>
        public async Task SwitchPrivilege(string privilegeName, int userId)
        {
            var isOracle = _applicationContext.ConnectionInfo.IsOracle;
            var held = await GetUserPrivilegesAsync(userId);
            var parameters = new DynamicParameters();
            var userParam = parameters.Param("userId", userId, isOracle);
            var typeParam = parameters.Param("urType", PRIVILEGE_TYPE, isOracle);
            var valueParam = parameters.Param("urValue", privilegeName, isOracle);

            string sql;
            // The set uses the default string comparer, so a name that differs only in case counts
            // as not held and is inserted.
            if (held.Contains(privilegeName))
            {
                sql = $"DELETE FROM URESOURCE WHERE UNUMBER = {userParam} AND URTYPE = {typeParam} AND URVALUE = {valueParam}";
            }
            else
            {
                // hSec and the modification date are written only on insert; the date is computed
                // from the configured timezone offset and placed in the statement text, not passed
                // as a parameter.
                var hsecParam = parameters.Param("hSec", _applicationContext.Hsec, isOracle);
                var now = _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(isOracle);
                sql = $"INSERT INTO URESOURCE (UNUMBER, URTYPE, URVALUE, UMODDATE, hSec) VALUES ({userParam}, {typeParam}, {valueParam}, {now}, {hsecParam})";
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(sql, parameters);
            }
        }

        public Task<bool> IsPrivilegeExists(string privilegeName)
        {
            // Checks only against the enum names, case-sensitively, with no database access.
            return Task.FromResult(Enum.GetNames(typeof(Privilege)).Contains(privilegeName));
        }

        private async Task<HashSet<string>> GetUserPrivilegesAsync(int userId)
        {
            var isOracle = _applicationContext.ConnectionInfo.IsOracle;
            var parameters = new DynamicParameters();
            var sql = $"SELECT URVALUE FROM URESOURCE WHERE UNUMBER = {parameters.Param("userId", userId, isOracle)} AND URTYPE = {parameters.Param("urType", PRIVILEGE_TYPE, isOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // A HashSet collapses duplicate rows and gives both callers fast lookups by name.
                return new HashSet<string>(await connection.QueryAsync<string>(sql, parameters));
            }
        }
    }
}
