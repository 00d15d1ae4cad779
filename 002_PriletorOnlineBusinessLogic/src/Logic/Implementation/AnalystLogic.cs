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
            var analysts = (await _analystQueries.GetAsync(request)).ToArray();

            var pageResponse = new PageResponse<AnalystModel>(request)
            {
                TotalCount = analysts.Length > 0 ? analysts[0].Total : 0,

                PageItems = analysts.Select(x => AnalystConverter.ToModel(x)).ToArray()
            };

            return pageResponse;
        }

        public async Task<PageResponse<AnalystModel>> GetAsync(PageRequest<PersonnelTrainingRulesAnalystFilter> request, IEnumerable<(string Section, string AllowedRole)> entities)
        {
            // Passed as the user id for every setting other than USE_ANALYST.
            const int PRP_BY_USER = 100000;

            var settingsTypes = new[]
            {
                SettingsType.USE_ANALYST,
                SettingsType.BATCH_APPROVAL
            };

            // Fetches the stored on/off values for the two settings that can restrict the analyst
            // list.
            var allowedSectionsRoles = await _systemManagerQueries.GetAsync(settingsTypes.Select(x => x.GetTitle()));

            // Titles that match no SettingsType leave the default value, which the Where then
            // drops unless the default is itself one of the two settings.
            var returnFilter = entities
                .Select(x => {
                    var section = default(SettingsType);
                    EnumUtils.TryGetByTitle(x.Section, ref section);
                    return section;
                })
                .Where(x => x == SettingsType.USE_ANALYST || x == SettingsType.BATCH_APPROVAL)
                .ToArray();

            // Only settings the caller asked for survive; a duplicate SYSMGROPT title makes
            // ToDictionary throw.
            var settings = allowedSectionsRoles?
                   .Select(x => {
                       var section = default(SettingsType);
                       EnumUtils.TryGetByTitle(x.SYSMGROPT, ref section);

                       return new
                       {
                           Key = section,
                           Value = x.SYSMGRBVAL
                       };
                   })
                   .Where(y => returnFilter.Contains(y.Key))
                   .ToDictionary(x => x.Key, x => x.Value);

            // One query runs per requested setting that is switched off; enabled settings add no
            // query, so with all of them on the result is empty.
            var notDefaultSettings = settings?
                .Where(x => x.Value == false)
                .Select(x => x.Key) ?? new SettingsType[0];

            var queryModelTasks = notDefaultSettings.Select(setting =>
                _analystQueries.GetAsync(
                    setting,
                    setting == SettingsType.USE_ANALYST ? request.UserId : PRP_BY_USER,
                    request.Skip,
                    request.Take,
                    request.IncludeTotal,
                    request.Filter?.Name,
                    request.Filter?.TenantId,
                    request.Filter?.Active));

            // Results from the per-setting queries are concatenated, so an analyst returned by
            // both can appear twice.
            var queryModels = (await Task.WhenAll(queryModelTasks)).SelectMany(x => x);

            // When both settings are on, only rows for the current user are kept; since enabled
            // settings produce no query, this filters an already empty sequence.
            if (settings!=null && settings.ContainsKey(SettingsType.USE_ANALYST) &&
                settings.ContainsKey(SettingsType.BATCH_APPROVAL) && 
                settings[SettingsType.USE_ANALYST] && settings[SettingsType.BATCH_APPROVAL])
            {
                queryModels = queryModels.Except(queryModels.Where(x => x.Id != request.UserId));
            }

            // Sorting happens after paging was applied per query, so the page holds up to Take
            // items per query.
            var analysts = queryModels.OrderBy(x => x.Name)
                .ToArray();

            var pageResponse = new PageResponse<AnalystModel>(request)
            {
                TotalCount = analysts.Length > 0 ? analysts[0].Total : 0,

                PageItems = analysts.Select(x => AnalystConverter.ToModel(x)).ToArray()
            };

            return pageResponse;
        }
    }
}
