/*
 * Sample update request. Changes come as name-to-value dictionaries for sample, user and special
 * fields, alongside QA/QC batches, an audit reason, and attachment and mail-list diffs.
 * OriginModified and a nullable ForceUpdate travel with the changes.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.Models.SampleModels
{
    public class SampleUpdateModel
    {
        public DateTime? OriginModified { get; set; }

        public bool? ForceUpdate { get; set; }

        public IDictionary<string, object> SampleFields { get; set; }

        public IEnumerable<string> QaqcBatches { get; set; }

        public IDictionary<string, object> UserFields { get; set; }

        public IDictionary<string, object> SpecialFields { get; set; }

        public AuditTrailReasonModel Reason { get; set; }

        public AttachmentsDiffModel AttachmentsDiff { get; set; }

        public MailListsDiffModel MailListsDiff { get; set; }
    }
}
