/*
 * Finds the weekend days as those WORKINGDAYTIME rows whose start and end times are both 00:00,
 * turning each Day text into a DayOfWeek.
 */
using Dapper;
using CalroTec.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CalroTec.DataAccess
{
    internal class WorkingDayTimeQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public WorkingDayTimeQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public IEnumerable<DayOfWeek> GetWeekends()
        {
            // Returned as is when the query finds no rows.
            var defaultValue = Enumerable.Empty<DayOfWeek>();

            var sql = $@"SELECT Day FROM WORKINGDAYTIME WHERE STARTTIME='00:00' AND ENDTIME='00:00'";
            using (IDbConnection db = _connectionInfo.Connection)
            {
                db.Open();
                if (_connectionInfo.IsOracle)
                    sql = Utils.DatabaseUtils.ConvertToOracle(sql);
                var res = db.Query<string>(sql);

                // Texts that are not a DayOfWeek member name, such as an abbreviation, are dropped
                // here instead of making Enum.Parse throw.
                if (res != null && res.Any())
                    defaultValue = res
                        .Where(x => Enum.IsDefined(typeof(DayOfWeek), x))
                        .Select(x => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), x, ignoreCase: true))
                        .ToArray();
            }

            return defaultValue;
        }
    }
}
