/*
 * Reads analyte data, each call on its own connection built from the application's connection
 * info. Search and GetAnalyteSyncInfoAsync build their SQL with QBuilder, which takes the dialect
 * flag and the paging parameters Offset and Limit. The specification lookups run fixed SQL through
 * one helper. That helper cleans the code list, skips the database when the list is empty and
 * converts the text for Oracle when needed. GetComponentNames also converts its fixed SQL for
 * Oracle.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalyteModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Analytes (ANALYTES). A multi-component analysis ('$' code) has one analyte row per
    /// component; any other analysis has one analyte, named like the analysis (ANL_LIST.ANAME).
    /// An analyte's empty MDL, unit or method falls back to the analysis' own.
    /// </summary>
    public class AnalyteQueries : IAnalyteQueries
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IConnectionFactory _connectionFactory;

        public AnalyteQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// Starts from ANALYTES, so every component row of each code is returned, ordered by code
        /// and then by component number. An empty MDL, unit or method falls back to ANL_LIST; for
        /// example, ANLUNIT '' with AUNIT 'mg/L' gives 'mg/L'. Components whose code has no
        /// ANL_LIST row still appear, with null fallbacks.
        /// </summary>
        private const string sqlMultiComponentSpecification = @"
SELECT ants.ACODE AS ACode, ants.ANLNAME AS AnlName, ants.ANLNUM AS AnlNum,
  COALESCE(NULLIF(ants.ANLMDL, ''), al.AMDL) AS AnlMdl, ants.ANLPQL AS AnlPql,
  COALESCE(NULLIF(ants.ANLUNIT, ''), al.AUNIT) AS AnlUnit, COALESCE(NULLIF(ants.AREF, ''), al.AREF) AS Aref,
  al.NONREP AS NonRep, al.NONINV AS NonInv
FROM ANALYTES ants
  LEFT JOIN ANL_LIST al ON al.ACODE = ants.ACODE
WHERE ants.ACODE IN @aCodes
ORDER BY ants.ACODE, ants.ANLNUM";

        /// <summary>
        /// Starts from ANL_LIST and joins the analyte named like the analysis. When there is no
        /// such analyte, AnlNum and AnlPql are null and MDL, unit and method come from the
        /// analysis. The query has no ORDER BY.
        /// </summary>
        private const string sqlSingleComponentSpecification = @"
SELECT al.ACODE AS ACode, al.ANAME AS AnlName, antsT.ANLNUM AS AnlNum,
  COALESCE(NULLIF(antsT.ANLMDL, ''), al.AMDL) AS AnlMdl, antsT.ANLPQL AS AnlPql,
  COALESCE(NULLIF(antsT.ANLUNIT, ''), al.AUNIT) AS AnlUnit, COALESCE(NULLIF(antsT.AREF, ''), al.AREF) AS Aref,
  al.NONREP AS NonRep, al.NONINV AS NonInv
FROM ANL_LIST al
  LEFT JOIN ANALYTES antsT ON al.ACODE = antsT.ACODE AND al.ANAME = antsT.ANLNAME
WHERE al.ACODE IN @aCodes";

        public async Task<IEnumerable<AnalyteQueryModel>> Search(int skip, int take, AnalyteFilter filter = null)
        {
            var parameters = new DynamicParameters();
            var query = new QBuilder(parameters, IsOracle);
            var source = query.AddSource("ANALYTES", "ants");
            // Only ANLNAME is selected and DISTINCT is applied, so a name shared by several
            // analyses appears once on the page.
            source.GetField("ANLNAME", "AnlName").Select().Sort("ASC");
            query.UseDistinct();

            if (!string.IsNullOrEmpty(filter?.AnlName))
            {
                query.GetFilter().AddLike(source.GetField("ANLNAME"), filter.AnlName);
            }
            if (filter?.SkipAnalytes != null && filter.SkipAnalytes.Any())
            {
                // The names are cast to object because AddNotIn takes objects.
                query.GetFilter().AddNotIn(source.GetField("ANLNAME"), filter.SkipAnalytes.Cast<object>());
            }

            // Offset and Limit are in the parameter set before the total and paging wrappers are
            // added.
            parameters.Add("Offset", skip);
            parameters.Add("Limit", take);
            query.WrapTotal();
            query.WrapPaging();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // ToArray reads every row before the using block closes the connection.
                return (await connection.QueryAsync<AnalyteQueryModel>(query.ToString(), parameters)).ToArray();
            }
        }

        /// <summary>
        /// A single null or empty code is dropped by the helper, and the result is empty.
        /// </summary>
        public Task<IEnumerable<AnalyteSpecificationModel>> GetSpecificationAsync(string aCode) => GetSpecificationAsync(new[] { aCode });

        public Task<IEnumerable<AnalyteSpecificationModel>> GetSpecificationAsync(IEnumerable<string> aCode) =>
            QuerySpecifications(sqlSingleComponentSpecification, aCode);

        public Task<IEnumerable<AnalyteSpecificationModel>> GetMultiComponentSpecificationAsync(IEnumerable<string> aCode) =>
            QuerySpecifications(sqlMultiComponentSpecification, aCode);

        private async Task<IEnumerable<AnalyteSpecificationModel>> QuerySpecifications(string sql, IEnumerable<string> aCode)
        {
            // Null and empty codes are removed and duplicates collapse; a null sequence becomes an
            // empty array.
            var aCodes = aCode?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray() ?? new string[0];
            // Returning early skips opening a connection and never sends an IN list with no
            // values.
            if (!aCodes.Any())
            {
                return Enumerable.Empty<AnalyteSpecificationModel>();
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // Dapper expands the aCodes array into the IN @aCodes list.
                return (await connection.QueryAsync<AnalyteSpecificationModel>(IsOracle ? sql.ConvertToOracle() : sql, new { aCodes })).ToArray();
            }
        }

        public async Task<IEnumerable<AnalyteSyncModel>> GetAnalyteSyncInfoAsync(int skip, int take, SyncFilter filter = null, bool includeTotal = false)
        {
            var parameters = new DynamicParameters();
            var query = new QBuilder(parameters, IsOracle);
            var source = query.AddSource("ANALYTES", "ants");
            // ACODE and ANLNAME give the stable order the offset paging depends on.
            source.GetField("ACODE", "ACode").Select().Sort("ASC");
            source.GetField("ANLNAME", "AnlName").Select().Sort("ASC");
            source.GetField("ANLNUM", "AnlNum").Select();
            source.GetField("ANLMDL", "AnlMdl").Select();
            source.GetField("CASNUMB", "CasNumb").Select();
            source.GetField("ANLPQL", "AnlPql").Select();
            source.GetField("ANLUNIT", "AnlUnit").Select();
            source.GetField("AREF", "Aref").Select();
            source.GetField("MODDATE", "ModDate").Select();

            if (filter?.Modified != null)
            {
                // Only analytes modified after the filter's date are kept; with no date, the whole
                // table is paged.
                query.GetFilter().AddLarger(source.GetField("MODDATE"), filter.Modified.Value);
            }

            parameters.Add("Offset", skip);
            parameters.Add("Limit", take);
            // The total is computed only on request, so plain sync pages avoid the extra counting.
            if (includeTotal)
            {
                query.WrapTotal();
            }
            query.WrapPaging();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return (await connection.QueryAsync<AnalyteSyncModel>(query.ToString(), parameters)).ToArray();
            }
        }

        /// <summary>
        /// The components of an analysis; with a sample number, the components already stored as
        /// results for that sample's analysis are added.
        /// </summary>
        public async Task<IEnumerable<string>> GetComponentNames(string sampNo, string aCode)
        {
            // UNION also removes duplicates, so a component that is both defined and stored as a
            // result appears once. Without a sample number, only the defined components are
            // returned.
            var sql = string.IsNullOrEmpty(sampNo)
                ? "SELECT ANLNAME FROM ANALYTES WHERE ACODE = @aCode"
                : "SELECT ANLNAME FROM ANALYTES WHERE ACODE = @aCode UNION SELECT ANALYTE FROM RESULT WHERE ACODE = @aCode AND SAMPNO = @sampNo";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return (await connection.QueryAsync<string>(IsOracle ? sql.ConvertToOracle() : sql, new { aCode, sampNo })).ToArray();
            }
        }
    }
}
