/*
 * Applies one Operation string, one audit Reason and one optional ForceUpdate flag to a whole
 * batch of Items.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.AnalysisModels
{
    public class BulkAnalysesOperationModel
    {
        public IEnumerable<BulkAnalysesOperationItemModel> Items { get; set; }

        public string Operation { get; set; }

        public AuditTrailReasonModel Reason { get; set; }

        public bool? ForceUpdate { get; set; }
    }
}
