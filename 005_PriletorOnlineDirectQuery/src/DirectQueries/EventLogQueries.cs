/*
 * Writes and prunes rows of the CIM_EventLogs table. Create builds an insert through QUpdater,
 * sending the enum values as integer expressions and the texts as parameters, and returns the new
 * Id. Clean deletes rows using an age cutoff for each event level.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Models.EventLogModels;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class EventLogQueries : IEventLogQueries
    {
        private const string TABLE_CIM_EVENT_LOGS = "CIM_EventLogs";

        private readonly IConnectionFactory _connectionFactory;

        public EventLogQueries(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public int Create(ConnectionInfo connectionInfo, EventLogModel model)
        {
            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();

                var parameters = new DynamicParameters();

                QUpdater query = new QUpdater(parameters, connectionInfo.IsOracle, TABLE_CIM_EVENT_LOGS, MergeType.Insert, "Id");
                query.AddExpression("EventTypeId", ((int)model.EventType).ToString());
                query.AddExpression("EventLevelId", ((int)model.EventLevel).ToString());
                query.AddChange("Name", model.Name);
                query.AddChange("Version", model.Version);
                query.AddChange("Description", model.Description);
                // Output parameter for the new Id; only the Oracle branch reads it back.
                parameters.Add("Id", null, DbType.Int32, ParameterDirection.Output);

                // On Oracle the Id is read from the output parameter after execution; otherwise
                // the generated statement is expected to return the Id as a single row.
                if (connectionInfo.IsOracle)
                {
                    connection.Execute(query.ToString(), parameters);
                    return parameters.Get<int>("Id");
                }
                else
                    return connection.QuerySingle<int>(query.ToString(), parameters);
            }
        }

        public void Clean(ConnectionInfo connectionInfo, IDictionary<EventLevel, System.DateTime> conditions)
        {
            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();

                var parameters = new DynamicParameters();

                StringBuilder sb = new StringBuilder(@"DELETE FROM CIM_EventLogs WHERE ");

                // With no conditions the filter is always true, so every event log row is deleted.
                if (conditions == null || conditions.Count == 0)
                {
                    sb.Append("1 = 1");
                }
                else
                {
                    var pos = 0;
                    //Build WHERE
                    foreach (var condition in conditions)
                    {
                        // Each entry deletes rows at or below its level that are at or before its
                        // cutoff, and entries are ORed together. Keys 2 and 4 give "(EventLevelId
                        // <= 2 AND UtcDate <= @date0) OR (EventLevelId <= 4 AND UtcDate <=
                        // @date1)".
                        sb.Append("(EventLevelId <= ");
                        sb.Append((int)condition.Key);
                        sb.Append($" AND UtcDate <= {(connectionInfo.IsOracle ? ":" : "@")}date{pos})");
                        parameters.Add($"date{pos}", condition.Value);
                        // Adds OR only between entries, never after the last one.
                        if (pos + 1 < conditions.Count)
                            sb.Append(" OR ");
                        pos++;
                    }
                }

                connection.Execute(sb.ToString(), parameters);
            }
        }
    }
}
