/*
 * Contract for paging analysis-list keys and then loading sub-keys for chosen analysis codes.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Models.AnalysesListModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAnalysesListLogic
    {
        /// <summary>
        /// Filter and paging settings travel together in one PageRequest.
        /// </summary>
        Task<PageResponse<AnalysesListKeyModel>> GetKeysPageAsync(PageRequest<AnalysesListKeyFilterModel> request);

        Task<IEnumerable<AnalysesListKeyWithSubKeysModel>> GetSubKeysAsync(IEnumerable<string> analysesCodes);
    }
}
