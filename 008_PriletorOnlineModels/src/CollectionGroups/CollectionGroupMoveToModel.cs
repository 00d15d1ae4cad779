/*
 * Request to move the listed sample IDs into one collection group, with a ForceUpdate flag and an
 * audit reason.
 */
namespace Priletor.Online.Models.CollectionGroups
{
    public class CollectionGroupMoveToModel
    {
        public bool ForceUpdate { get; set; }

        public long CollectionGroupId { get; set; }

        public string[] Samples { get; set; }

        public AuditTrailReasonModel Reason { get; set; }
    }
}
