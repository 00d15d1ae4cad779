using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Models.ResultEntry;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Save payload of the validate samples page: reviewed samples with their result entry
    /// analyses. Errors are gathered from the samples, as in the other save models.
    /// </summary>
    public class ValidateSamplesSaveModel : TotalModel<ValidateSamplesSampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
        public override IEnumerable<EntityValidationModel> Errors => Samples.SelectMany(s => s.Errors);
    }

    public class ValidateSamplesSampleModel : TotalSampleModel<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
        /// <summary>
        /// Modification time of the sample as the client loaded it, compared with the stored one
        /// before saving.
        /// </summary>
        public DateTime? OriginModified { get; set; }
    }

    /// <summary>
    /// One sample row of the validate samples page, keyed by field name.
    /// </summary>
    public class ValidateSamplesModel : Dictionary<string, object>
    {
    }
}
