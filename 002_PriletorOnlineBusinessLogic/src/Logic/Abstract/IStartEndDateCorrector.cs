/*
 * Declares a void correction of the start and end dates of a sequence of analyses, plus a
 * DateTimeNow value; the analysis and result types need parameterless constructors.
 */
using Priletor.Online.Models;
using System;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IStartEndDateCorrector<TAnl, TRes, TSpec>
        where TAnl : TotalAnalysisModel<TRes, TSpec>, new()
        where TRes : TotalResultModel<TSpec>, new()
        where TSpec : TotalSpecModel
    {
        DateTime DateTimeNow { get; }
        void CorrectAnalysesStartEndDates(IEnumerable<TAnl> analyses);
    }
}
