/*
 * Request to rename, redescribe or reassign a collection group, identified by a required
 * non-nullable ID, with an audit-trail reason.
 */
namespace Priletor.Online.Models.CollectionGroups
{
    public class CollectionGroupUpdateModel
    {
        public long CollectionGroupId { get; set; }

        public string CollectionGroupName { get; set; }

        public string CollectionGroupDescription { get; set; }

        public int? CollectionGroupOwner { get; set; }

        public AuditTrailReasonModel Reason { get; set; }
    }
}
