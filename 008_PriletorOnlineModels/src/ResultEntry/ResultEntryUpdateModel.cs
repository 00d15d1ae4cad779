/*
 * Result-entry update payload whose errors are collected from its samples.
 */
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.Models.ResultEntry
{
    public class ResultEntryUpdateModel : TotalModel<ResultEntrySampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
        /// <summary>
        /// Flattens the Errors of every sample, in sample order, and re-evaluates them on each
        /// read.
        /// </summary>
        public override IEnumerable<EntityValidationModel> Errors => Samples.SelectMany(s => s.Errors);
    }
}
