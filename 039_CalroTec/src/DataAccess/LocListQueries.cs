/*
 * Reads the due-date settings of one location from LOCLIST, matching the stored location code
 * without regard to its case.
 */
using Dapper;
using CalroTec.Models;
using CalroTec.Utils;

namespace CalroTec.DataAccess
{
    internal class LocListQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public LocListQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        public SampleDueDateOptionModel GetDueDateOptionByLocationCodes(string locCode)
        {
            var parameters = new DynamicParameters();

            parameters.Add("@locCode", locCode);

            // The stored code is upper-cased but @locCode is not, so the caller must pass it in
            // uppercase. DueDateOption is the character code of the upper-cased option's first
            // character: c or C gives 67.
            var sql = "SELECT UPPER(LOCCODE) AS LocationCode, ASCII(UPPER(DUEOPT)) AS DueDateOption, CHOLDMINS AS ContractualHoldMinutes, RHOLDMINS AS RegulatoryHoldMinutes FROM LOCLIST WHERE UPPER(LOCCODE) = @locCode";

            using (var connection = _connectionInfo.Connection)
            {
                connection.Open();

                if (_connectionInfo.IsOracle)
                    sql = DatabaseUtils.ConvertToOracle(sql);

                return connection.QuerySingleOrDefault<SampleDueDateOptionModel>(sql, parameters);
            }
        }
    }
}
