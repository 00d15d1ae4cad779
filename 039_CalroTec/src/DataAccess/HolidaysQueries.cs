/*
 * Reads every HOLIDAY_DATE into an array, giving an empty sequence when the table is empty; the
 * SQL is sent with no Oracle conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using CalroTec.Models;

namespace CalroTec.DataAccess
{
    internal class HolidaysQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public HolidaysQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public IEnumerable<DateTime> GetHolidays()
        {
            var holidays = Enumerable.Empty<DateTime>();
            var sql = "SELECT HOLIDAY_DATE AS HolidayDate FROM HOLIDAYS";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                // Dapper maps the single selected column straight to DateTime, so the alias has no
                // effect on the result.
                var result = connection.Query<DateTime>(sql);

                if (result != null)
                    holidays = result.ToArray();
            }

            return holidays;
        }
    }
}
