/*
 * Runs paged workload-queue queries for analyses and samples and turns each returned row into a
 * WorkloadQueueOutputModel. Each page method puts Skip and Take (plus the user name, for analyses)
 * into Dapper parameters, gives them to a query builder with the Oracle flag, field list, request
 * and user id, wraps the SQL for paging and runs it on a new connection. The samples path first
 * loads retired sample states and a retain cutoff date for its builder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class WorkloadQueueQueries : IWorkloadQueueQueries
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IConnectionFactory _connectionFactory;
        private readonly ISystemManagerQueries _systemManagerQueries;

        public WorkloadQueueQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            ISystemManagerQueries systemManagerQueries)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
            _systemManagerQueries = systemManagerQueries;
        }

        public async Task<IEnumerable<WorkloadQueueOutputModel>> GetAnalysesPage(
            PageRequest<WorkloadQueueAnalysesFilter> request, IEnumerable<FieldModel> fields, CancellationToken cancellationToken)
        {
            var args = new
            {
                request.Skip,
                request.Take,
                _applicationContext.UserName
            };

            // The same parameters instance goes to both the builder and the command, so Dapper
            // binds whatever it holds when the query runs.
            var parameters = new DynamicParameters(args);
            var queryBuilder = new WorkloadQueueAnalysesQueryBuilder(
                parameters,
                _applicationContext.ConnectionInfo.IsOracle, fields, request,
                _applicationContext.UserId);
            var query = queryBuilder.WrapPaging().ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // The non-generic QueryAsync returns dynamic rows, which are cast below to
                // IDictionary<string, object> so columns can be read by name.
                var result = await connection.QueryAsync(new CommandDefinition(query, parameters, cancellationToken: cancellationToken));

                // The projection is deferred and runs when the caller enumerates, after the
                // connection is disposed. It works because CommandDefinition buffers rows by
                // default.
                return result?.Select(x =>
                {
                    IDictionary<string, object> recordDictionary = (IDictionary<string, object>)x;
    
                    // A column whose name matches a field case-insensitively is keyed by that
                    // field's FieldName, so column "SAMPLEID" with field "SampleId" becomes
                    // "SampleId". Unmatched columns are keyed in lower case. A value is converted
                    // to a nullable bool only when the matched field's DisplayMode equals "bool"
                    // exactly. ToDictionary throws if two columns end up with the same key.
                    var properties = recordDictionary?.ToDictionary(pair =>
                            fields.FirstOrDefault(f => f.FieldName.Equals(pair.Key, StringComparison.OrdinalIgnoreCase))?.FieldName ?? pair.Key?.ToLower(),
                        pair => fields.FirstOrDefault(f => f.FieldName.Equals(pair.Key, StringComparison.OrdinalIgnoreCase))?.DisplayMode.Equals("bool") == true ?
                            BoolExtensions.SafeCastToNullableBoolFromObj(pair.Value) : pair.Value);

                    return new WorkloadQueueOutputModel(properties,  _applicationContext.ConnectionInfo.TimeZoneInMinutes);
                });
            }
        }

        public async Task<IEnumerable<WorkloadQueueOutputModel>> GetSamplesPage(
            PageRequest<WorkloadQueueSamplesFilter> request, IEnumerable<FieldModel> fields,
            bool useCollected, CancellationToken cancellationToken)
        {
            var args = new
            {
                request.Skip,
                request.Take
            };

            var parameters = new DynamicParameters(args);
            // The state names are fetched on their own connection before the main query is built,
            // because the builder takes them as input.
            var invalidSampleStates = await GetInValidSampleStatesAsync();
            var queryBuilder = new WorkloadQueueSamplesQueryBuilder(
                parameters,
                _applicationContext.ConnectionInfo.IsOracle, fields, request,
                useCollected, _applicationContext.UserId, GetRetainDate(), invalidSampleStates);

            var query = queryBuilder.WrapPaging().ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var result = await connection.QueryAsync(new CommandDefinition(query, parameters, cancellationToken: cancellationToken));

                return result?.Select(x =>
                {
                    IDictionary<string, object> recordDictionary = (IDictionary<string, object>)x;

                    // The key and value mapping is the same as in the analyses page.
                    var properties = recordDictionary?.ToDictionary(pair =>
                            fields.FirstOrDefault(f => f.FieldName.Equals(pair.Key, StringComparison.OrdinalIgnoreCase))?.FieldName ?? pair.Key?.ToLower(),
                        pair => fields.FirstOrDefault(f => f.FieldName.Equals(pair.Key, StringComparison.OrdinalIgnoreCase))?.DisplayMode.Equals("bool") == true ?
                            BoolExtensions.SafeCastToNullableBoolFromObj(pair.Value) : pair.Value);

                    return new WorkloadQueueOutputModel(properties, _applicationContext.ConnectionInfo.TimeZoneInMinutes);
                });
            }
        }

        /// <summary>
        /// The window is read in hours and defaults to 24 when the option or its value is missing.
        /// For example, 48 gives UtcNow minus 48 hours.
        /// </summary>
        private DateTime GetRetainDate()
        {
            var output = _systemManagerQueries.GetOptionValue(EnumExtensions.GetTitle(SettingsType.RetainWindow))?.SYSMGRLVAL;

            var retainTime = output ?? 24;
            return DateTime.UtcNow.AddHours((double)(-retainTime));
        }

        private async Task<IEnumerable<string>> GetInValidSampleStatesAsync()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                // A fixed query with no parameters. It returns the names of retired states for the
                // sample object type.
                var query = "SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE'";

                return await connection.QueryAsync<string>(query);
            }
        }
    }
}
