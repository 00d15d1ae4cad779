using Dapper;
using CalroTec.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CalroTec.DataAccess
{
    internal class AnlListQueries
    {
        private readonly ConnectionInfo _connectionInfo;

        public AnlListQueries(ConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
        }

        /// <summary>
        /// A null list returns an empty result without querying. Codes are inlined as quoted
        /// literals with single quotes doubled, so O'X becomes 'O''X'. An empty non-null list
        /// also returns an empty result without querying.
        /// </summary>
        public IEnumerable<AnalysisDueDateOptionModel> GetAnalysesDueDateOption(IEnumerable<string> aCodes)
        {
            var models = Enumerable.Empty<AnalysisDueDateOptionModel>();

            if (aCodes != null && aCodes.Any())
            {
                var sql = "SELECT ACODE AS AnalysisCode, CHOLDMINS AS ContractualHoldMinutes, RHOLDMINS AS RegulatoryHoldMinutes FROM ANL_LIST WHERE ACODE IN (" + string.Join(",", aCodes.Select(x => "'" + x?.Replace("'", "''") + "'")) + ")";

                using (var connection = _connectionInfo.Connection)
                {
                    connection.Open();

                    var result = connection.Query<AnalysisDueDateOptionModel>(sql);

                    if (result != null)
                        models = result.ToArray();
                }
            }

            return models;
        }
    }
}
