/*
 * Contract for paging analysts through two filter types.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAnalystLogic
    {
        Task<PageResponse<AnalystModel>> GetAsync(PageRequest<AnalystFilter> request);
        /// <summary>
        /// Also takes sample/analysis pairs alongside the personnel-training filter.
        /// </summary>
        Task<PageResponse<AnalystModel>> GetAsync(PageRequest<PersonnelTrainingRulesAnalystFilter> request, IEnumerable<(string sampleId, string analysisId)> entities);
    }
}
