/*
 * Serves one page of the analyses workload queue. Due-hour settings are read from configuration
 * and written into the filter before the query runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public partial class WorkloadQueueLogic
    {
        public async Task<PageResponse<WorkloadQueueOutputModel>> GetAnalysesPage(PageRequest<WorkloadQueueAnalysesFilter> request, IEnumerable<Online.Models.PageModels.FieldModel> fields,
            System.Threading.CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new System.ArgumentNullException(nameof(request));
            }

            // A missing filter is replaced with an empty one, so the due-hour values below always
            // have a filter to land in. This changes the caller's request object.
            if (request.Filter == null)
            {
                request.Filter = new WorkloadQueueAnalysesFilter();
            }

            var confDueHours = await _configurationLogic.GetOptionValue(Common.Enums.SettingsType.DueHours);
            request.Filter.DueHours = (int)confDueHours;

            var confDueWarningHours = await _configurationLogic.GetOptionValue(Common.Enums.SettingsType.WarnDueHours);
            // The warning hours are parsed from the option's text form. Values that are
            // unparsable, null or negative become 0; for example "12" gives 12 and "-3" gives 0.
            var isConfDueWarningHoursParsed = int.TryParse(confDueWarningHours?.ToString(), out int dueWarningHours);
            request.Filter.DueWarnHours = isConfDueWarningHoursParsed && dueWarningHours >= 0 ? dueWarningHours : 0;

            var items = await _workloadQueueQueries.GetAnalysesPage(request, fields, cancellationToken);

            // A null result from the query leaves PageItems null instead of an empty list.
            return new PageResponse<WorkloadQueueOutputModel>(request) { PageItems = items?.ToList() };
        }
    }
}
