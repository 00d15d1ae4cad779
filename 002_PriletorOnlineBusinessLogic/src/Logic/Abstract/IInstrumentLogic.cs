/*
 * Declares paged instrument queries, one taking an instruments filter and one for personnel
 * training rules.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using Priletor.Online.Models.Filters;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IInstrumentLogic
    {
        Task<PageResponse<InstrumentModel>> GetAsync(PageRequest<InstrumentsFilter> request);
        /// <summary>
        /// entities is a sequence of named (Code, Type) tuples passed alongside the request.
        /// </summary>
        Task<PageResponse<InstrumentModel>> GetAsync(PageRequest<PersonnelTrainingRulesInstrumentsFilter> request,
            IEnumerable<(string Code, string Type)> entities);
    }
}
