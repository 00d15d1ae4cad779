/*
 * Reads and updates system manager options in SYSMGR, and reads calendar data from HOLIDAYS and
 * WORKINGDAYTIME, all on the application context's connection. Option reads share the sqlOptions
 * column list and append a WHERE clause per call. Every option statement goes through Sql, which
 * converts it when the current connection is Oracle. The three typed update methods all funnel
 * into UpdateOption, each choosing the value column that matches its type.
 */
using CalroTec.Models;
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.SystemManagerModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// System manager options (SYSMGR), holidays (HOLIDAYS) and non-working days (WORKINGDAYTIME).
    /// </summary>
    public class SystemManagerQueries : ISystemManagerQueries
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IConnectionFactory _connectionFactory;

        public SystemManagerQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// IsOracle is read from the context on each call, so the conversion follows whichever
        /// connection the context holds at that moment.
        /// </summary>
        private string Sql(string sql) => IsOracle ? sql.ConvertToOracle() : sql;

        private const string sqlOptions = "SELECT SYSMGROPT, SYSMGRVAL, SYSMGRLVAL, SYSMGRBVAL, SYSFIELDTYPE FROM SYSMGR";

        /// <summary>
        /// One row holding the desktop aliases; an option that is absent gives a null alias.
        /// </summary>
        private const string sqlDesktopAliases = @"
SELECT
    MAX(CASE SYSMGROPT WHEN 'SCNAME1' THEN SYSMGRVAL ELSE NULL END) AS SampleCollector,
    MAX(CASE SYSMGROPT WHEN 'LRFNAME1' THEN SYSMGRVAL ELSE NULL END) AS LogBatch,
    MAX(CASE SYSMGROPT WHEN 'PONAME1' THEN SYSMGRVAL ELSE NULL END) AS PONumber,
    MAX(CASE SYSMGROPT WHEN 'PJNAME1' THEN SYSMGRVAL ELSE NULL END) AS Project,
    MAX(CASE SYSMGROPT WHEN 'LNAME1' THEN SYSMGRVAL ELSE NULL END) AS LocationCode
FROM SYSMGR
WHERE SYSMGROPT IN ('SCNAME1', 'LRFNAME1', 'PONAME1', 'PJNAME1', 'LNAME1')";

        /// <summary>
        /// An aggregate with no GROUP BY always yields one row. So when none of the five options
        /// exist, this returns a model with null aliases rather than null. If an option appears
        /// twice, MAX keeps the greater value.
        /// </summary>
        public async Task<DesktopAliasesModel> GetDesktopAliases()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryFirstOrDefaultAsync<DesktopAliasesModel>(Sql(sqlDesktopAliases));
            }
        }

        public async Task<SysmgrOptModel> GetOptionValueAsync(string sysMgrType)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // Returns null when no row has the option. With several rows, QueryFirstOrDefault
                // takes the first one returned, and the query has no ORDER BY.
                return await connection.QueryFirstOrDefaultAsync<SysmgrOptModel>(Sql(sqlOptions + " WHERE SYSMGROPT = @option"), new { option = sysMgrType });
            }
        }

        public async Task<IEnumerable<SysmgrOptModel>> GetOptionValues(IEnumerable<string> sysMgrTypes)
        {
            // A null or empty list returns at once without opening a connection. Otherwise Dapper
            // expands IN @options into one parameter per element; for example, two option names
            // become two parameters.
            var options = sysMgrTypes?.ToArray() ?? new string[0];
            if (!options.Any())
            {
                return Enumerable.Empty<SysmgrOptModel>();
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return (await connection.QueryAsync<SysmgrOptModel>(Sql(sqlOptions + " WHERE SYSMGROPT IN @options"), new { options })).ToArray();
            }
        }

        public SysmgrOptModel GetOptionValue(string sysMgrType)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // Blocking counterpart of GetOptionValueAsync, with the same statement and the
                // same null result for an absent option.
                return connection.QueryFirstOrDefault<SysmgrOptModel>(Sql(sqlOptions + " WHERE SYSMGROPT = @option"), new { option = sysMgrType });
            }
        }

        /// <summary>
        /// The mobile clients read the login department (LOGIN_DEPT).
        /// </summary>
        public async Task<SyncSettingsModel> GetSyncSettingsAsync()
        {
            var loginDept = await GetOptionValueAsync("LOGIN_DEPT");

            // A missing LOGIN_DEPT option leaves LoginDept null instead of throwing.
            return new SyncSettingsModel { LoginDept = loginDept?.SYSMGRVAL };
        }

        public async Task<IEnumerable<HolidayModel>> GetHolidays()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return (await connection.QueryAsync<HolidayModel>("SELECT HOLIDAY_DATE AS HolidayDate FROM HOLIDAYS")).ToArray();
            }
        }

        /// <summary>
        /// A day is off when its working window both starts and ends at 00:00; day names that are
        /// no DayOfWeek are skipped.
        /// </summary>
        public async Task<IEnumerable<DayOfWeek>> GetWeekends()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // STARTTIME and ENDTIME are compared with the text '00:00', so a row stored in any
                // other format is not treated as a day off.
                var days = await connection.QueryAsync<string>("SELECT DAY FROM WORKINGDAYTIME WHERE STARTTIME = '00:00' AND ENDTIME = '00:00'");

                // The null check comes first because Enum.IsDefined throws on a null value; the
                // name match is exact and case-sensitive. Example: rows Saturday, Sunday and SAT
                // give Saturday and Sunday.
                return days
                    .Where(day => day != null && Enum.IsDefined(typeof(DayOfWeek), day))
                    .Select(day => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), day))
                    .ToArray();
            }
        }

        public async Task UpdateStringOption(string sysMgrType, string value) => await UpdateOption("SYSMGRVAL", sysMgrType, value);

        public async Task UpdateIntegerOption(string sysMgrType, long value) => await UpdateOption("SYSMGRLVAL", sysMgrType, value);

        /// <summary>
        /// Booleans are stored as 1 or 0 in SYSMGRBVAL.
        /// </summary>
        public async Task UpdateBoolOption(string sysMgrType, bool value) => await UpdateOption("SYSMGRBVAL", sysMgrType, value ? 1 : 0);

        /// <summary>
        /// The column name is interpolated into the SQL, so it comes only from the three callers'
        /// fixed names; the value and the option go in as parameters. An option with no row is not
        /// created; the update simply matches nothing.
        /// </summary>
        private async Task UpdateOption(string column, string sysMgrType, object value)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(Sql($"UPDATE SYSMGR SET {column} = @value WHERE SYSMGROPT = @option"), new { value, option = sysMgrType });
            }
        }
    }
}
