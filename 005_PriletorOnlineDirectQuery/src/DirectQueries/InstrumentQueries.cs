/*
 * Lists instruments from INSTRUMENTS through a shared Search builder, which selects every mapped
 * column, applies column filters, sorts and pages. The second GetAsync adds further EXISTS
 * conditions to that same builder before it runs. Search and those conditions put their values
 * into one DynamicParameters object, and QueryAsync renders the SQL and executes it with that
 * object.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Filters;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Filters;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Instruments (INSTRUMENTS, columns as InstrumentMapping names them), filtered, sorted and
    /// paged like the other lists; the total rides on each row when it is asked for.
    /// </summary>
    public class InstrumentQueries : IInstrumentQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public InstrumentQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        public async Task<IEnumerable<InstrumentModel>> GetAsync(PageRequest<InstrumentsFilter> request)
        {
            var parameters = new DynamicParameters();
            // request?.Filter can be null, and Search then applies no column filters.
            return await QueryAsync(Search(request, request?.Filter, parameters), parameters);
        }

        /// <summary>
        /// On top of the plain search: with a method reference and INSTRUMENT_BY_METHOD on, only
        /// instruments trained for that method (CIM_InstMethods); with the compatibility check on,
        /// only instruments listed for every asked analysis code (INSTANALYSES); with the sample set
        /// check on, only instruments listed for every analysis already on the asked samples.
        /// </summary>
        public async Task<IEnumerable<InstrumentModel>> GetAsync(PageRequest<PersonnelTrainingRulesInstrumentsFilter> request,
            IEnumerable<(string, string)> entities, IDictionary<SettingsType, bool> settings)
        {
            var parameters = new DynamicParameters();
            // The conditions added below join the same builder that Search has already wrapped for
            // paging, so they still narrow the rows before the page is taken.
            var query = Search(request, request?.Filter, parameters);
            var filter = query.GetFilter();
            // A null entity list counts as empty, so the two per-entity checks then add nothing.
            var pairs = entities?.ToList() ?? new List<(string, string)>();

            if (!string.IsNullOrEmpty(request?.Filter?.MethodReference))
            {
                // When SYSMGR has no INSTRUMENT_BY_METHOD row with value -1, the first NOT EXISTS
                // is true and every instrument passes the method check.
                filter.AddExpression($"(NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'INSTRUMENT_BY_METHOD' AND SYSMGRBVAL = -1) OR EXISTS (SELECT 1 FROM CIM_InstMethods im WHERE im.Method = {parameters.Param("method", request.Filter.MethodReference, IsOracle)} AND im.INSTCODE = i.INSTCODE))");
            }

            // A missing setting counts the same as false and adds no condition.
            if (settings != null && settings.TryGetValue(SettingsType.InstrumentCompatibisityCheck, out var compatibility) && compatibility)
            {
                foreach (var code in pairs.Select(x => x.Item2).Where(x => !string.IsNullOrEmpty(x)).Distinct())
                {
                    // Each distinct analysis code gets its own EXISTS clause. With codes A and B,
                    // an instrument must be listed in INSTANALYSES for both.
                    filter.AddExpression($"EXISTS (SELECT 1 FROM INSTANALYSES ia WHERE ia.INSTCODE = i.INSTCODE AND ia.ACODE = {parameters.Param("aCode", code, IsOracle)})");
                }
            }

            if (settings != null && settings.TryGetValue(SettingsType.InstrSampSetCmptCheck, out var sampleSet) && sampleSet)
            {
                foreach (var sampleId in pairs.Select(x => x.Item1).Where(x => !string.IsNullOrEmpty(x)).Distinct())
                {
                    // The double NOT EXISTS keeps an instrument unless some analysis on the sample
                    // lacks an INSTANALYSES row for it. A sample with no analyses therefore
                    // excludes nothing.
                    filter.AddExpression($"NOT EXISTS (SELECT 1 FROM ANALYSIS a WHERE a.SAMPNO = {parameters.Param("sampleId", sampleId, IsOracle)} AND NOT EXISTS (SELECT 1 FROM INSTANALYSES ia WHERE ia.INSTCODE = i.INSTCODE AND ia.ACODE = a.ACODE))");
                }
            }

            return await QueryAsync(query, parameters);
        }

        /// <summary>
        /// Every mapped column under its model name; the sort field is matched on the web names and
        /// falls back to the code.
        /// </summary>
        private QBuilder Search(PageRequest request, InstrumentsFilter instrumentsFilter, DynamicParameters parameters)
        {
            var query = new QBuilder(parameters, IsOracle);
            var source = query.AddSource("INSTRUMENTS", "i");
            foreach (var map in InstrumentMapping.Map.Values)
            {
                // Each column is selected under its QueryAlias so that Dapper can bind the rows to
                // InstrumentModel.
                source.GetField(map.ColumnName, map.QueryAlias).Select();
            }

            foreach (var (field, entry) in instrumentsFilter?.GetFilters() ?? Enumerable.Empty<(InstrumentFields, FilterEntry)>())
            {
                query.GetFilter().AddFilterEntry(source.GetField(InstrumentMapping.Map[field].ColumnName), entry);
            }

            // A null or unknown SortField falls back to the Code column.
            var sortField = InstrumentMapping.Map.Values.FirstOrDefault(x => x.WebName == request?.SortField) ?? InstrumentMapping.Map[InstrumentFields.Code];
            // Any order other than Desc, including a null request, sorts ascending.
            source.GetField(sortField.ColumnName, sortField.QueryAlias).Sort(request?.SortOrder == SortOrder.Desc ? SortOrder.Desc.GetTitle() : "ASC");

            // With no request, Offset and Limit are both 0.
            parameters.Add("Offset", request?.Skip ?? 0);
            parameters.Add("Limit", request?.Take ?? 0);
            if (request?.IncludeTotal ?? false)
            {
                // Without IncludeTotal no total column is selected, so it is computed only on
                // request.
                query.WrapTotal();
            }
            return query.WrapPaging();
        }

        private async Task<IEnumerable<InstrumentModel>> QueryAsync(QBuilder query, DynamicParameters parameters)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<InstrumentModel>(query.ToString(), parameters);
            }
        }
    }
}
