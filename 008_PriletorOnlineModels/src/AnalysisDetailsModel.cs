/*
 * Specializes the generic total model hierarchy of sample, analysis, result and spec for analysis
 * details. The analysis and result levels each add a nullable modification timestamp and a
 * nullable force-update flag, and the analysis level also carries attachment changes and a list of
 * attachments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.Models
{
    public class AnalysisDetailsModel : TotalModel<AnalysisDetailsSampleModel, AnalysisDetailsAnalysisModel, AnalysisDetailsResultModel, AnalysisDetailsSpecModel>
    {
        /// <summary>
        /// Flattens each sample's Errors into one sequence; SelectMany is deferred, so the errors
        /// are read from the samples present when it is enumerated.
        /// </summary>
        public override IEnumerable<EntityValidationModel> Errors => Samples.SelectMany(s => s.Errors);

        public bool SkipCalculation { get; set; }
    }

    public class AnalysisDetailsSampleModel : TotalSampleModel<AnalysisDetailsAnalysisModel, AnalysisDetailsResultModel, AnalysisDetailsSpecModel>
    {
    }

    public class AnalysisDetailsAnalysisModel : TotalAnalysisModel<AnalysisDetailsResultModel, AnalysisDetailsSpecModel>
    {
        public AttachmentsDiffModel AttachmentsDiff { get; set; }
        public DateTime? OriginModified { get; set; }
        public bool? ForceUpdate { get; set; }

        public IEnumerable<FileInfoModel> OriginAttachments { get; set; }
    }

    public class AnalysisDetailsResultModel : TotalResultModel<AnalysisDetailsSpecModel>
    {
        public DateTime? OriginModified { get; set; }
        public bool? ForceUpdate { get; set; }
    }

    public class AnalysisDetailsSpecModel : TotalSpecModel
    {
    }
}
