/*
 * Lists QA/QC batches with their sample counts and latest sample change, reads the batches of one
 * sample, and queues statements that unlink or link a sample and its batches. The search groups
 * batches in raw SQL and hands that result as a derived table to QBuilder. QBuilder adds filters
 * on the aggregated columns, the sort, and the total and paging wrappers. The two Apply methods
 * run nothing themselves: they append statements to a QBulk and add their values to its shared
 * DynamicParameters, and whoever runs the bulk executes them.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.SampleModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// QA/QC batches: a header per batch (BATHEAD) and its samples (BATSAMPS). A sample row
    /// without a header belongs to no valid batch.
    /// </summary>
    public class QaqcBatchQueries : IQaqcBatchQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public QaqcBatchQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// One row per batch with its sample count and the latest change of its samples, filtered,
        /// sorted and paged as the log batch list is.
        /// </summary>
        public async Task<IEnumerable<BatchModel>> Search(PageRequest<BatchFilter> request)
        {
            var parameters = new DynamicParameters();
            // Skip and Take are stored as Offset and Limit before the query is built, so the
            // paging wrapper's SQL can refer to them.
            parameters.Add("Offset", request.Skip);
            parameters.Add("Limit", request.Take);

            // Left joins keep batches that have no samples, with a count of 0 and a NULL date;
            // COUNT(DISTINCT) counts a sample once even if it is linked twice.
            var batches = @"SELECT bh.BATNAME AS BatchName, MAX(s.MODDATE) AS LastModifiedDate, COUNT(DISTINCT bs.BSAMPNO) AS SamplesCount
FROM BATHEAD bh
  LEFT JOIN BATSAMPS bs ON bs.BATNAME = bh.BATNAME
  LEFT JOIN SAMPLE s ON s.SAMPNO = bs.BSAMPNO
GROUP BY bh.BATNAME";

            var query = new QBuilder(parameters, IsOracle);
            // Wrapping the grouped query as q lets the filters below compare aggregated values,
            // which a WHERE on the grouped query itself could not.
            var source = query.AddSource($"({batches})", "q");
            var samplesCount = source.GetField("SamplesCount").Select();
            var modifiedDate = source.GetField("LastModifiedDate").Select();
            var batchName = source.GetField("BatchName").Select();

            var filter = query.GetFilter();
            filter.AddIsNotNull(batchName);
            if (request.Filter != null)
            {
                if (!string.IsNullOrEmpty(request.Filter.BatchName))
                    filter.AddLike(batchName, request.Filter.BatchName);
                if (request.Filter.LastModifiedDate != null)
                    filter.AddBetween(modifiedDate, request.Filter.LastModifiedDate.From, request.Filter.LastModifiedDate.To);
                // Only the first MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE checked names are used; any
                // beyond that are ignored.
                if (request.Filter.Checked != null && request.Filter.Checked.Any())
                    filter.AddIn(batchName, request.Filter.Checked.Take(ConfigurationConstants.MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE).ToArray());
                if (request.Filter.SamplesCount != null)
                    filter.AddBetween(samplesCount, request.Filter.SamplesCount.From, request.Filter.SamplesCount.To);
            }

            // The lookup's success flag is ignored. On an unknown title the out value is the enum
            // default, and any value other than SamplesCount or LastModifiedDate sorts by batch
            // name.
            EnumUtils.TryGetByTitle(request.SortField, out LogBatchSortFields sortFieldName);
            var sortField = sortFieldName == LogBatchSortFields.SamplesCount ? samplesCount
                : sortFieldName == LogBatchSortFields.LastModifiedDate ? modifiedDate
                : batchName;
            // Only Asc sorts ascending; every other order uses the Desc title.
            sortField.Sort(request.SortOrder == SortOrder.Asc ? "ASC" : SortOrder.Desc.GetTitle());

            // The total wrapper is applied to the filtered, sorted query before the paging wrapper
            // encloses it.
            var sql = query.WrapTotal().WrapPaging().ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<BatchModel>(sql, parameters);
            }
        }

        /// <summary>
        /// The batches of one sample; excludeInvalid keeps only batches that have a header.
        /// </summary>
        public async Task<IEnumerable<string>> GetSampleBatches(string sampleId, bool excludeInvalid = false)
        {
            var parameters = new DynamicParameters();
            // Without excludeInvalid, rows whose batch has no BATHEAD header are returned too;
            // DISTINCT keeps one row per batch name.
            var sql = $@"SELECT DISTINCT bs.BATNAME FROM BATSAMPS bs{(excludeInvalid ? " INNER JOIN BATHEAD bh ON bs.BATNAME = bh.BATNAME" : string.Empty)}
WHERE bs.BSAMPNO = {parameters.Param("sampleId", sampleId, IsOracle)} ORDER BY bs.BATNAME";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<string>(sql, parameters);
            }
        }

        public void ApplyRemoveSampleBatchesScript(QBulk qBulk, string sampleId, IEnumerable<string> qaqcBatches)
        {
            var batches = qaqcBatches?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            // A null list, or one holding only empty names, adds no statement to the bulk.
            if (batches == null || !batches.Any())
            {
                return;
            }

            var parameters = qBulk.DynamicParameters;
            // One DELETE removes all of the given batch links of the sample at once.
            qBulk.Add($"DELETE FROM BATSAMPS WHERE BSAMPNO = {parameters.Param("sampleId", sampleId, IsOracle)} AND {QueryUtils.SplitInExpression("BATNAME", "batName", batches, parameters, IsOracle)}");
        }

        public void ApplyAddSampleBatchesScript(QBulk qBulk, string sampleId, IEnumerable<string> qaqcBatches)
        {
            // Each distinct non-empty batch name adds its own INSERT; a null list adds none.
            foreach (var batch in qaqcBatches?.Where(x => !string.IsNullOrEmpty(x)).Distinct() ?? Enumerable.Empty<string>())
            {
                var parameters = qBulk.DynamicParameters;
                qBulk.Add($"INSERT INTO BATSAMPS (BATNAME, BSAMPNO) VALUES ({parameters.Param("batName", batch, IsOracle)}, {parameters.Param("sampleId", sampleId, IsOracle)})");
            }
        }
    }
}
