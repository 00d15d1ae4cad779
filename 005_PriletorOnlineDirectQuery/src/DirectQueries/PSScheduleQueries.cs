/*
 * Reads schedule lookup data with Dapper, over a connection built from the application context's
 * connection info. Statuses come from a fixed SQL string. Departments and priorities are assembled
 * with QBuilder, which is told whether the target is Oracle and is given the same
 * DynamicParameters object that is later sent with the generated SQL. Each method opens and
 * disposes its own connection.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class PSScheduleQueries : IPSScheduleQueries
    {
        private readonly IApplicationContext applicationContext;
        private readonly IConnectionFactory connectionFactory;

        public PSScheduleQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext)
        {
            this.applicationContext = applicationContext;
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Every PSSTATUS outside the listed codes collapses to '-1', and DISTINCT then returns
        /// each code once, so a sample with status '8' and one with '42' together yield a single
        /// '-1'.
        /// </summary>
        private string sqlGetPSScheduleStatuses => $@"SELECT DISTINCT CASE WHEN s.PSSTATUS IN ('0','1','1.3','1.5','1.8','2','3','4','5','5.5','6','7','99') THEN s.PSSTATUS ELSE '-1' END AS Status FROM SAMPLE s";

        public async Task<IEnumerable<string>> GetPSScheduleStatuses()
        {
            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<string>(sqlGetPSScheduleStatuses);
            }
        }

        public async Task<IEnumerable<string>> GetPSScheduleDepartments(string pickListName, string filterPlItem = "")
        {
            var parameters = new DynamicParameters();
            var query = new QBuilder(parameters, applicationContext.ConnectionInfo.IsOracle);

            var source = query.AddSource("PICKLISTS", "p");
            var scheduledId = source.GetField("PLITEMNO", null, false, false);
            var plName = source.GetField("PLNAME", null, false, false);
            // PLITEM is the only field marked for selection, so each row maps to one string,
            // returned in ascending order; PLNAME and PLITEMNO serve only as filters.
            var keyItem = source.GetField("PLITEM", null, false, false).Select().Sort("ASC");

            var filter = query.GetFilter();
            filter.AddEqual(plName, pickListName);
            // Pick list rows whose PLITEMNO is 0 are left out of the result.
            filter.AddNotEqual(scheduledId, 0);
            // A null or empty filterPlItem adds no LIKE condition, so every matching item of the
            // pick list is returned.
            if (!string.IsNullOrEmpty(filterPlItem)) {
                filter.AddLike(keyItem, filterPlItem);
            }

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                // ToString runs only after all filters are added, so the generated SQL and the
                // parameters object sent with it agree.
                return await connection.QueryAsync<string>(query.ToString(), parameters);
            }
        }

        public async Task<IEnumerable<PSPriorityModel>> GetPSPriorities()
        {

            var parameters = new DynamicParameters();
            var queryBuilder = new QBuilder(parameters, applicationContext.ConnectionInfo.IsOracle);

            var source = queryBuilder.AddSource("PSPRIORITY", "p");
            // Results come back ordered by PSLPRIORITY ascending, and Dapper fills PSPriorityModel
            // by matching result column names to its property names.
            var priority = source.GetField("PSLPRIORITY", null, false, false).Select().Sort(Priletor.Online.Common.Enums.SortOrder.Asc.GetTitle());

            var priorityAbbreviation = source.GetField("PSPRIORITYABREV", "PSPriorityAbreviation", false, false).Select();

            var priorityDescription = source.GetField("PSPRIORITYDESCR", "PSPriorityDescription", false, false).Select();

            var mid = source.GetField("HSEC", null, false, false).Select();

            using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<PSPriorityModel>(queryBuilder.ToString(), parameters);
            }
        }
    }
}
