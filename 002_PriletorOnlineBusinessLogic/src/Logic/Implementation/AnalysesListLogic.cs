/*
 * Serves paged analyses-list keys and their sub-keys by passing requests to the injected query
 * object, adding the page total and skipping the query when no codes are given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.AnalysesListModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class AnalysesListLogic : IAnalysesListLogic
    {
        private readonly IAnalysesListQueries _analysesListQueries;
        
        public AnalysesListLogic(IAnalysesListQueries analysesListQueries)
        {
            _analysesListQueries = analysesListQueries;
        }

        public async Task<PageResponse<AnalysesListKeyModel>> GetKeysPageAsync(PageRequest<AnalysesListKeyFilterModel> request)
        {
            // The result is turned into an array so it is enumerated once; the total is read from
            // the first row's Total field.
            var items = (await _analysesListQueries.GetKeysPageAsync(request.Skip, request.Take, request.Filter)).ToArray();

            return new PageResponse<AnalysesListKeyModel>(request)
            {
                TotalCount = items.Length > 0 ? items[0].Total : 0,
                PageItems = items
            };
        }

        public async Task<IEnumerable<AnalysesListKeyWithSubKeysModel>> GetSubKeysAsync(IEnumerable<string> analysesCodes)
        {
            // Null or empty codes return an empty array without calling the query.
            if (analysesCodes == null || !analysesCodes.Any())
            {
                return new AnalysesListKeyWithSubKeysModel[0];
            }

            return await _analysesListQueries.GetSubKeysAsync(analysesCodes);
        }
    }
}
