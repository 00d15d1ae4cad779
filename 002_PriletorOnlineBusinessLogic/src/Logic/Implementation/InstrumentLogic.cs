using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Config;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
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
        /// The page itself does not count the matching rows; the total is taken from the Total
        /// field on the first returned row.
        /// </summary>
        public async Task<PageResponse<Models.InstrumentModel>> GetAsync(PageRequest<Models.Filters.InstrumentsFilter> request)
        {
            var pageItems = await _instrumentQueries.GetAsync(request);

            var response = new PageResponse<Models.InstrumentModel>(request)
            {
                PageItems = pageItems
            };

            // With no rows returned, TotalCount keeps whatever value the response was built with.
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
        /// Gives an empty page (null items) unless every requested privilege is a Job or Collection
        /// Group privilege, and the matching options are applied as extra include properties.
        /// </summary>
        public async Task<PageResponse<InstrumentModel>> GetAsync(PageRequest<Models.Filters.PersonnelTrainingRulesInstrumentsFilter> request,
            IEnumerable<(string entity, string command)> entities)
        {
            IEnumerable<SysmgrOptModel> settingsModel = await _systemManagerQueries.GetAllOptionsAsync();

            // Only the two compatibility options are kept, keyed by setting type; a duplicate
            // option name would make ToDictionary throw.
            Dictionary<SettingsType, bool> settings = settingsModel?
                .Where(x =>
                    x.SYSMGROPT == SettingsType.InstrumentCompatibisityCheck.GetTitle() ||
                    x.SYSMGROPT == SettingsType.InstrSampSetCmptCheck.GetTitle())
                .ToDictionary(x => x.SYSMGROPT.GetByTitle<SettingsType>(), x => x.SYSMGRBVAL);

            foreach (var entity in entities)
            {
                switch(entity.entity)
                {
                    case PrivilegeProperties.Job:
                    case PrivilegeProperties.Collection_Group:
                        // Other commands on these entities add nothing to the request and do not
                        // block it.
                        if (entity.command == PrivilegeCommands.ReRunAnalysis ||
                            entity.command == PrivilegeCommands.AllowRelog ||
                            entity.command == PrivilegeCommands.RerunInvalidatedAnalyses||
                            entity.command == PrivilegeCommands.AddAnalyses)
                        {
                            // An option present but switched off still lets the query run, only
                            // without its include. If neither option exists, the result is empty.
                            if (settings.Any(x => x.Key == SettingsType.InstrumentCompatibisityCheck || x.Key == SettingsType.InstrSampSetCmptCheck))
                            {
                                if (settings.Any(x => x.Key == SettingsType.InstrumentCompatibisityCheck && x.Value == true))
                                {
                                    // The request is changed in place, and repeated matching
                                    // entities add the same property again.
                                    request.IncludeProperties = request.IncludeProperties ?? new List<string>();
                                    request.IncludeProperties.Add("CompatibleListInstruments");
                                }
                                if (settings.Any(x => x.Key == SettingsType.InstrSampSetCmptCheck && x.Value == true))
                                {
                                    request.IncludeProperties = request.IncludeProperties ?? new List<string>();
                                    request.IncludeProperties.Add("SamplesetPreventInstr");
                                }
                            }
                            else
                            {
                                return new PageResponse<InstrumentModel>(request) { PageItems = null };
                            }
                        }
                        break;
                    default:
                        return new PageResponse<InstrumentModel>(request) {PageItems = null};
                }
            }

            // Reuses the plain overload, so paging and totals behave the same way.
            return await GetAsync(request);
        }
    }
}
