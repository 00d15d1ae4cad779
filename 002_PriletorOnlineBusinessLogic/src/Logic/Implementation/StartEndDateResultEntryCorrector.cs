/*
 * Start and end date corrector for result-entry analyses, results and specifications, exposed
 * through IStartEndDateCorrector. It hands the application context to StartEndDateTotalCorrector
 * and relies on that base class to correct analysis dates.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.ResultEntry;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class StartEndDateResultEntryCorrector : StartEndDateTotalCorrector<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>, IStartEndDateCorrector<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
        public StartEndDateResultEntryCorrector(IApplicationContext applicationContext) : base(applicationContext)
        { }

        public override void CorrectAnalysesStartEndDates(IEnumerable<ResultEntryAnalysisModel> analyses)
        {
            // The base class's correction runs over the analyses first.
            base.CorrectAnalysesStartEndDates(analyses);

            foreach (var analysis in analyses)
            {
            }
        }
    }
}
