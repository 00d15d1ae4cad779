/*
 * Returns paged instrument lists by running one instrument query and wrapping its rows in a
 * PageResponse built from the request. The second overload first reads two system manager options
 * and hands them to the query as a SettingsType-to-bool map, together with the code/type pairs.
 * Both overloads set TotalCount only when the request asks for it and at least one row comes back.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.SystemManagerModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class InstrumentLogic : IInstrumentLogic
    {
        private readonly IInstrumentQueries _instrumentQueries;
        private readonly IPrivilegeQueries _privilegeQueries;
        private readonly ISystemManagerQueries _systemManagerQueries;
        private readonly IApplicationContext _applicationContext;

        public InstrumentLogic(IInstrumentQueries instrumentQueries, IPrivilegeQueries privilegeQueries, ISystemManagerQueries systemManagerQueries, IApplicationContext applicationContext)
        {
            _instrumentQueries = instrumentQueries;
            _systemManagerQueries = systemManagerQueries;
            _privilegeQueries = privilegeQueries;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// The total is read from the Total of the first row. With IncludeTotal false, a null
        /// request or an empty page, TotalCount keeps the value PageResponse starts with.
        /// </summary>
        public async Task<PageResponse<InstrumentModel>> GetAsync(PageRequest<InstrumentsFilter> request)
        {
            var pageItems = await _instrumentQueries.GetAsync(request);

            var response = new PageResponse<InstrumentModel>(request)
            {
                PageItems = pageItems
            };

            if (request?.IncludeTotal ?? false)
            {
                if (pageItems != null && pageItems.Any())
                {
                    response.TotalCount = pageItems.FirstOrDefault().Total;
                }
            }

            return response;
        }
        /// <summary>
        /// Instruments that the training rules allow for the given pairs, with the two
        /// compatibility options passed on to the query.
        /// </summary>
        public async Task<PageResponse<InstrumentModel>> GetAsync(PageRequest<PersonnelTrainingRulesInstrumentsFilter> request,
            IEnumerable<(string Code, string Type)> entities)
        {
            IEnumerable<SysmgrOptModel> settingsModel = await _systemManagerQueries.GetOptionValues(new[] { SettingsType.InstrumentCompatibisityCheck.GetTitle(), SettingsType.InstrSampSetCmptCheck.GetTitle() });

            // The Where keeps only rows named after the two options, so the map holds at most
            // these two keys, each with its SYSMGRBVAL. Two rows for the same option would make
            // ToDictionary throw. A missing option is simply absent, and a null query result
            // becomes an empty map below.
            Dictionary<SettingsType, bool> settings = settingsModel?
                .Where(x =>
                    x.SYSMGROPT == SettingsType.InstrumentCompatibisityCheck.GetTitle() ||
                    x.SYSMGROPT == SettingsType.InstrSampSetCmptCheck.GetTitle())
                .ToDictionary(x => { EnumUtils.TryGetByTitle(x.SYSMGROPT, out SettingsType type); return type; }, x => x.SYSMGRBVAL);

            // The training rules for the code/type pairs are applied by the query, which the
            // settings adjust; totals are read as in the plain overload.
            var pageItems = await _instrumentQueries.GetAsync(request, entities, settings ?? new Dictionary<SettingsType, bool>());

            var response = new PageResponse<InstrumentModel>(request)
            {
                PageItems = pageItems
            };

            // The same total rule as the plain overload applies: the first row's Total is used,
            // and only when it is requested and the page is not empty.
            if (request?.IncludeTotal ?? false)
            {
                if (pageItems != null && pageItems.Any())
                {
                    response.TotalCount = pageItems.FirstOrDefault().Total;
                }
            }

            return response;
        }
    }
}
