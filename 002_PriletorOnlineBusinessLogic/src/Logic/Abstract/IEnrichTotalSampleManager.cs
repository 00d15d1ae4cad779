/*
 * Declares enrichment of total-model samples, from either a whole model or a sample sequence, plus
 * matching each original analysis of one sample; DateTimeNow exposes a current-time value.
 */
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IEnrichTotalSampleManager<TMod, TSmp, TAnl, TRes, TSpec>
        where TMod : TotalModel<TSmp, TAnl, TRes, TSpec>
        where TSmp : TotalSampleModel<TAnl, TRes, TSpec>
        where TAnl : TotalAnalysisModel<TRes, TSpec>
        where TRes : TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
        DateTime DateTimeNow { get; }
        /// <summary>
        /// skipCheckRoles defaults to false in both overloads.
        /// </summary>
        Task EnrichTotalSampleModels(TMod model, bool skipCheckRoles = false);
        Task EnrichTotalSampleModels(IEnumerable<TSmp> samples, bool skipCheckRoles = false);
        Task MatchEachOriginalAnalysis(TSmp sample);
    }
}
