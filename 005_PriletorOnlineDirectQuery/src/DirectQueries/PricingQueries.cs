/*
 * Reads special price list prices either by list name or through each sample's own list, and pages
 * through the distinct list names. All three methods build SQL for the connection's dialect and
 * put their values in a DynamicParameters object. Each then runs one query on a connection that is
 * disposed once Dapper has buffered the rows. The two lookups return an empty result, without
 * opening a connection, when their input is null or holds only empty strings.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.SampleLoginModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Analysis prices of the special price lists (SPECIALPRICELIST: one price per list name and
    /// analysis code); a sample names its list in SAMPLE.PRICELIST and its rate in BILLRATE.
    /// </summary>
    public class PricingQueries : IPricingQueries, ISpecialPriceListQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public PricingQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Evaluated on each use rather than stored, so the dialect always follows the context's
        /// current connection info.
        /// </summary>
        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        public async Task<IEnumerable<SpecialPriceListModel>> GetPriceListsAsync(IEnumerable<string> priceLists)
        {
            // Null and empty names are dropped and duplicates removed, so ["A", "", "A", null]
            // asks only for A; a null or fully filtered input returns empty before any connection
            // is opened.
            var names = priceLists?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            if (names == null || !names.Any())
            {
                return Enumerable.Empty<SpecialPriceListModel>();
            }

            var parameters = new DynamicParameters();
            // Codes with no price are left out. SplitInExpression builds the name condition and is
            // given the same parameters object that the query later runs with.
            var sql = $@"SELECT PRICELIST_NAME AS PriceListName, ACODE AS ACode, APRICE AS APrice FROM SPECIALPRICELIST
WHERE APRICE IS NOT NULL AND {QueryUtils.SplitInExpression("PRICELIST_NAME", "priceList", names, parameters, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<SpecialPriceListModel>(sql, parameters);
            }
        }

        /// <summary>
        /// The prices of each sample's own price list, with the sample's billing rate.
        /// </summary>
        public async Task<IEnumerable<PriceListModel>> GetPriceListsBySampleAsync(IEnumerable<string> sampleNumbers)
        {
            var samples = sampleNumbers?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            if (samples == null || !samples.Any())
            {
                return Enumerable.Empty<PriceListModel>();
            }

            var parameters = new DynamicParameters();
            // The inner join gives one row per priced code of the sample's list, each carrying the
            // sample's rate and number; a sample whose PRICELIST matches no list rows returns
            // nothing.
            var sql = $@"SELECT sp.PRICELIST_NAME AS PriceListName, sp.ACODE AS ACode, sp.APRICE AS APrice, s.BILLRATE AS BillRate, s.SAMPNO AS Sampno
FROM SAMPLE s
  INNER JOIN SPECIALPRICELIST sp ON sp.PRICELIST_NAME = s.PRICELIST
WHERE sp.APRICE IS NOT NULL AND {QueryUtils.SplitInExpression("s.SAMPNO", "sampNo", samples, parameters, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<PriceListModel>(sql, parameters);
            }
        }

        /// <summary>
        /// Distinct list names containing priceName, sorted by name; offset rows are skipped and
        /// at most limit returned.
        /// </summary>
        public async Task<IEnumerable<string>> GetSpecialPriceListsAsync(string priceName, SortOrder sortOrder, int limit, int offset)
        {
            var parameters = new DynamicParameters(new { Offset = offset, Limit = limit });
            var query = new QBuilder(parameters, IsOracle);
            var nameField = query.AddSource("SPECIALPRICELIST", "sp").GetField("PRICELIST_NAME", "Name").Select().Sort(sortOrder.GetTitle());
            // NULLIF turns an empty name into NULL, so both null and empty list names are
            // excluded.
            query.GetFilter().AddExpression("NULLIF(sp.PRICELIST_NAME, '') IS NOT NULL");
            if (!string.IsNullOrEmpty(priceName))
            {
                // The LIKE filter is added only for a non-empty search text; otherwise every named
                // list is returned, page by page.
                query.GetFilter().AddLike(nameField, priceName);
            }

            // DISTINCT is applied before paging, so each list name counts once however many
            // analysis codes it prices, and Offset and Limit from the start apply to distinct
            // names.
            var sql = query.UseDistinct().WrapPaging().ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // The name is the first column; the paging wrapper appends its row number after it.
                return await connection.QueryAsync<string>(sql, parameters);
            }
        }
    }
}
