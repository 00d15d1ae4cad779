/*
 * Loads the samples chosen for validation in two shapes: their selected page fields as one
 * dictionary-like model per sample, and their special information field rows. Both methods clean
 * the id list and return empty without a query when no id is left. Both pass the cancellation
 * token to Dapper through a CommandDefinition.
 */
using Dapper;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// The samples under review: their page fields from SAMPLE and SUSERFLDS, and their special
    /// information fields (LABOBJSPECINFO rows of type SAMPLE).
    /// </summary>
    public class ValidateSamplesQueries : IValidateSamplesQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public ValidateSamplesQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// One row per sample, keyed by the sample id alias and the fields' names; fields of other
        /// tables are left out.
        /// </summary>
        public async Task<IEnumerable<ValidateSamplesModel>> GetSamplesAsync(IEnumerable<string> sampleIds, IEnumerable<FieldModel> fields, CancellationToken cancellationToken)
        {
            var ids = sampleIds?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            if (!ids.Any())
            {
                return Enumerable.Empty<ValidateSamplesModel>();
            }

            var parameters = new DynamicParameters();
            var query = new QBuilder(parameters, IsOracle);
            // SAMPLE uses the mapping's table prefix as its alias. SUSERFLDS is left joined on
            // SAMPNO, so samples without user field rows are still returned.
            var sample = query.AddSource("SAMPLE", SampleMapping.TablePrefix);
            var userFields = query.AddSource(QJoin.Left, "SUSERFLDS", "uf", $"{SampleMapping.TablePrefix}.SAMPNO = uf.SAMPNO");
            var sampleId = SampleMapping.Map[SampleField.Sampno];
            // names holds the result keys in their own spelling. It starts with the sample id
            // alias so the id is selected only once, and any field whose name is already listed is
            // skipped.
            var names = new List<string> { sampleId.QueryAlias };
            query.GetFilter().AddIn(sample.GetField(sampleId.ColumnName, sampleId.QueryAlias).Select(), ids.Cast<object>());
            foreach (var field in (fields ?? Enumerable.Empty<FieldModel>()).Where(f => !names.Contains(f.FieldName)))
            {
                // Only SAMPLE and SUSERFLDS fields are selected. Any other table gives a null
                // source, and that field is neither selected nor added to names.
                var source = field.TableName == "SAMPLE" ? sample : field.TableName == "SUSERFLDS" ? userFields : null;
                source?.GetField(field.ColumnName, field.FieldName).Select();
                if (source != null) names.Add(field.FieldName);
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var rows = await connection.QueryAsync(new CommandDefinition(query.ToString(), parameters, cancellationToken: cancellationToken));
                return rows.Select(row =>
                {
                    var model = new ValidateSamplesModel();
                    // Each Dapper row is read as a name-value dictionary. A column that comes back
                    // in another case, such as STATUS for a field named Status, is stored under
                    // Status; a key that matches no name is kept as returned.
                    foreach (var pair in (IDictionary<string, object>)row)
                    {
                        model[names.FirstOrDefault(n => n.Equals(pair.Key, StringComparison.OrdinalIgnoreCase)) ?? pair.Key] = pair.Value;
                    }
                    return model;
                }).ToList();
            }
        }

        public async Task<IEnumerable<SpecFieldModel>> GetSpecFieldsAsync(IEnumerable<string> sampleIds, CancellationToken cancellationToken)
        {
            var ids = sampleIds?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            if (!ids.Any())
            {
                return Enumerable.Empty<SpecFieldModel>();
            }

            var parameters = new DynamicParameters();
            // The appended condition starts with AND and uses the alias ls, so it relies on
            // GetSpecFieldsSql returning SQL that already has a WHERE clause over that alias.
            // Ordering by OBJID then FIELDNUM keeps each sample's fields together, in field number
            // order.
            var sql = SpecialFieldsQueries.GetSpecFieldsSql("SAMPLE")
                + $" AND {QueryUtils.SplitInExpression("ls.OBJID", "objectId", ids, parameters, IsOracle)} ORDER BY ls.OBJID, ls.FIELDNUM";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<SpecFieldModel>(new CommandDefinition(sql, parameters, cancellationToken: cancellationToken));
            }
        }
    }
}
