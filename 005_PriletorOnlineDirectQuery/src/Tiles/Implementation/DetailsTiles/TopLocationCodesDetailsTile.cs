/*
 * Provides the inner SQL for a details tile that lists samples submitted between @SUBDATEFrom and
 * @SUBDATETo. Rows are filtered by sample ownership and by whichever optional fields of the input
 * model are set. InnerSql rebuilds the text on every read by calling GetFilter, which returns a
 * run of AND conditions appended after the ownership clause.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    // TopLocationCodesDetails
    public class TopLocationCodesDetailsTile : BaseDetailsTile<TopLocationCodesDetailsInputModel>
    {
        public TopLocationCodesDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {
        }                                        

        protected override string InnerSql
        {
            get
            {
                // Computed on each read, so the filter reflects ParamObject at that moment.
                // GetFilter may change ParamObject.LocationCodes, and that change affects later
                // reads.
                var filter = GetFilter(ParamObject);

                return $@"
SELECT
      s.SAMPNO,
      s.SAMPNO AS sampleId,
      s.LOGBATCH AS LogBatch,
      s.LOCCODE AS LocationCode,
      s.COLDATE AS Collected,
      s.SUBDATE AS Submitted,
      s.MODDATE AS Modified,
      CASE WHEN s.SAMPNO IS NULL THEN 'N/A' ELSE s.LOGUSER END AS LoginUser,
      CASE WHEN s.SAMPNO IS NULL THEN 'N/A' ELSE s.SAMPCOL END AS SampleCollector,
      s.CURRENT_STATE AS Status
    FROM
        (SELECT * FROM SAMPLE WHERE SUBDATE >= @SUBDATEFrom AND SUBDATE <= @SUBDATETo) s
    WHERE
      (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId")}
      ) {filter}
                ";
            }
        }

        private string GetFilter(TopLocationCodesDetailsInputModel param)
        {
            var filterSb = new StringBuilder();

            if (param.Status.HasValue)
            {
                // This placeholder choice reads the provider from ApplicationContext. The other
                // conditions use IsOracle or a fixed @ prefix.
                if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
                {
                    filterSb.Append(" AND s.CURRENT_STATE = :Status ");
                }
                else
                {
                    filterSb.Append(" AND s.CURRENT_STATE = @Status ");
                }
            }
            if (!string.IsNullOrEmpty(param.SampleId))
            {
                filterSb.AppendLine(" AND (" + QueryUtils.Like<TopLocationCodesDetailsInputModel>(param, p => p.SampleId, "s.SAMPNO", IsOracle) + ") ");
            }
            if (!string.IsNullOrEmpty(param.LogBatch))
            {
                filterSb.AppendLine(" AND (" + QueryUtils.Like<TopLocationCodesDetailsInputModel>(param, p => p.LogBatch, "s.LOGBATCH", IsOracle) + ") ");
            }
            if (!string.IsNullOrEmpty(param.LocCode))
            {
                filterSb.AppendLine(" AND (" + QueryUtils.Like<TopLocationCodesDetailsInputModel>(param, p => p.LocCode, "s.LOCCODE", IsOracle) + ") ");
            }
            // LocCode and LocationCode both test s.LOCCODE, so when both are set a row must match
            // both patterns.
            if (!string.IsNullOrEmpty(param.LocationCode))
            {
                filterSb.AppendLine(" AND (" + QueryUtils.Like<TopLocationCodesDetailsInputModel>(param, p => p.LocationCode, "s.LOCCODE", IsOracle) + ") ");
            }
            // LocationCodes must not be null here, since Any throws on null. SQL IN never matches
            // NULL, so a null entry becomes a separate IS NULL test.
            if (param.LocationCodes.Any())
            {
                string filter = string.Empty;
                if (param.LocationCodes.Contains(null))
                {
                    // Nulls are removed on param itself, so a second GetFilter call on the same
                    // input no longer sees them and emits only the IN form. Example: A and null
                    // give (s.LOCCODE IN @LocationCodes OR s.LOCCODE IS NULL) on the first call,
                    // with only A left in the list.
                    param.LocationCodes = param
                            .LocationCodes
                            .Where(lc => lc != null)
                            .ToArray();

                    if (param.LocationCodes.Any())
                    {
                        filter = "AND (s.LOCCODE IN @LocationCodes OR s.LOCCODE IS NULL)";
                    }
                    else
                    {
                        filter = "AND (s.LOCCODE IS NULL)";
                    }
                }
                else
                {
                    filter = "AND (s.LOCCODE IN @LocationCodes)";
                }

                // Only this condition is passed through ConvertToOracle when IsOracle is set.
                filterSb.AppendLine(IsOracle ? filter.ConvertToOracle() : filter);
            }
            if (!string.IsNullOrEmpty(param.LoginUser))
            {
                filterSb.AppendLine(" AND " + QueryUtils.Like<TopLocationCodesDetailsInputModel>(param, p => p.LoginUser, "s.LOGUSER", IsOracle));
            }
            if (!string.IsNullOrEmpty(param.SampleCollector))
            {
                filterSb.AppendLine(" AND " + QueryUtils.Like<TopLocationCodesDetailsInputModel>(param, p => p.SampleCollector, "s.SAMPCOL", IsOracle));
            }
            if (param.CollectedFrom.HasValue)
            {
                filterSb.AppendLine(" AND (s.COLDATE >= @CollectedFrom) ");
            }
            if (param.CollectedTo.HasValue)
            {
                filterSb.AppendLine(" AND (s.COLDATE <= @CollectedTo) ");
            }
            if (param.SubmittedFrom.HasValue)
            {
                filterSb.AppendLine(" AND (s.SUBDATE >= @SubmittedFrom) ");
            }
            if (param.SubmittedTo.HasValue)
            {
                filterSb.AppendLine(" AND (s.SUBDATE <= @SubmittedTo) ");
            }
            if (param.ModifiedFrom.HasValue)
            {
                filterSb.AppendLine(" AND (s.MODDATE >= @ModifiedFrom) ");
            }
            if (param.ModifiedTo.HasValue)
            {
                filterSb.AppendLine(" AND (s.MODDATE <= @ModifiedTo) ");
            }

            return filterSb.ToString();
        }
    }
}
