/*
 * Builds paged analyst lists from query rows, converting each row to AnalystModel. The plain
 * overload hands the filter straight to the analyst query. The training-rules overload first reads
 * the USE_ANALYST and BATCH_APPROVAL system manager options into a settings dictionary, then
 * passes it to the query together with the sample/analysis pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class AnalystLogic : IAnalystLogic
    {
        private readonly IAnalystQueries _analystQueries;
        private readonly ISystemManagerQueries _systemManagerQueries;

        public AnalystLogic(IAnalystQueries analystQueries, ISystemManagerQueries systemManagerQueries)
        {
            _analystQueries = analystQueries;
            _systemManagerQueries = systemManagerQueries;
        }

        public async Task<PageResponse<AnalystModel>> GetAsync(PageRequest<AnalystFilter> request)
        {
            // The total comes from the Total column of the first row, since each row carries the
            // full count. An empty page reports 0.
            var analysts = (await _analystQueries.GetAsync(request)).ToArray();

            var pageResponse = new PageResponse<AnalystModel>(request)
            {
                TotalCount = analysts.Length > 0 ? analysts[0].Total : 0,

                PageItems = analysts.Select(x => AnalystConverter.ToModel(x)).ToArray()
            };

            return pageResponse;
        }

        public async Task<PageResponse<AnalystModel>> GetAsync(PageRequest<PersonnelTrainingRulesAnalystFilter> request, IEnumerable<(string sampleId, string analysisId)> entities)
        {
            var settingsTypes = new[]
            {
                SettingsType.USE_ANALYST,
                SettingsType.BATCH_APPROVAL
            };

            // Options are requested by their titles, and the titles are mapped back to
            // SettingsType below. A null query result ends in an empty dictionary.
            var allowedSectionsRoles = await _systemManagerQueries.GetOptionValues(settingsTypes.Select(x => x.GetTitle()));

            // A duplicate SYSMGROPT title makes ToDictionary throw.
            var settings = allowedSectionsRoles?
                   .Select(x => {
                       var section = default(SettingsType);
                       // When the title is not recognised, section keeps default(SettingsType).
                       // That row is kept only if the default value is one of the two requested
                       // types.
                       EnumUtils.TryGetByTitle(x.SYSMGROPT, out section);

                       return new
                       {
                           Key = section,
                           Value = x.SYSMGRBVAL
                       };
                   })
                   .Where(y => settingsTypes.Contains(y.Key))
                   .ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<SettingsType, bool>();

            // The training rules for the sample/analysis pairs are applied by the query, which the
            // settings adjust.
            var queryModels = await _analystQueries.GetAsync(request, entities, settings);

            // Sorting happens after the query applied paging.
            var analysts = queryModels.OrderBy(x => x.Name)
                .ToArray();

            // TotalCount is read from the first row after sorting, so it relies on every row
            // carrying the same Total.
            var pageResponse = new PageResponse<AnalystModel>(request)
            {
                TotalCount = analysts.Length > 0 ? analysts[0].Total : 0,

                PageItems = analysts.Select(x => AnalystConverter.ToModel(x)).ToArray()
            };

            return pageResponse;
        }
    }
}
