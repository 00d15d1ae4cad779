/*
 * Declares due-date calculation over samples of a generic total-model family, whose five type
 * parameters must form one consistent model, sample, analysis, result and spec chain.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IDateCalculationManager<TMod, TSmp, TAnl, TRes, TSpec>
               where TMod : TotalModel<TSmp, TAnl, TRes, TSpec>
               where TSmp : TotalSampleModel<TAnl, TRes, TSpec>
               where TAnl : TotalAnalysisModel<TRes, TSpec>
               where TRes : TotalResultModel<TSpec>
               where TSpec : TotalSpecModel
    {
        Task CalculateDueDates(IEnumerable<TSmp> samples);
    }
}
