/*
 * Contract for searching analytes, paging analyte sync data, listing component names, and loading
 * specifications into sample models.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalyteModels;
using Priletor.Online.Models.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAnalyteLogic
    {
        Task<PageResponse<AnalyteModel>> Search(PageRequest<AnalyteFilter> request);

        Task<PageResponse<AnalyteSyncModel>> GetAnalyteSyncInfoAsync(PageRequest<SyncFilter> request);

        Task<IEnumerable<string>> GetComponentNames(string sampNo, string aCode);

        /// <summary>
        /// Generic over the analysis, result and specification types. TAnal must be a class
        /// implementing IAnalysis; TRes and TSpec only need to be reference types.
        /// </summary>
        Task LoadAnalyteSpecifications<TAnal, TRes, TSpec>(IEnumerable<TotalSampleModel<TAnal, TRes, TSpec>> models)
            where TAnal : class, IAnalysis
            where TRes : class
            where TSpec : class;
    }
}
