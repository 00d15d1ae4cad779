/*
 * Extends the generic sample total model with per-sample errors as string pairs, the origin
 * modified time, the QaqcBatches lists, attachment and mail list changes, the origin attachments
 * and the removed analyses.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.DataAccess.Entities.Helpers;

namespace Priletor.Online.Models
{
    public class SampleDetailsSampleModel : TotalSampleModel<SampleDetailsAnalysisModel, SampleDetailsResultModel,
        SampleDetailsSpecModel>
    {
        /// <summary>
        /// The list starts empty, so SampleDetailsModel.SampleDetailsErrors can flatten it without
        /// null checks.
        /// </summary>
        public List<Tuple<string, string>> Errors { get; set; } = new List<Tuple<string, string>>();

        /// <summary>
        /// Only AnalysisRemoved is set here; the other list and diff properties stay null until
        /// they are assigned.
        /// </summary>
        public SampleDetailsSampleModel()
        {
            AnalysisRemoved = new List<string>();
        }

        public DateTime? OriginModified { get; set; }

        public IEnumerable<string> QaqcBatches { get; set; }

        public IEnumerable<string> OriginQaqcBatches { get; set; }

        public AttachmentsDiffModel AttachmentsDiff { get; set; }

        public IEnumerable<FileInfoModel> OriginAttachments { get; set; }

        public MailListsDiffModel MailListsDiff { get; set; }

        public IEnumerable<string> AnalysisRemoved { get; set; }
    }
}
