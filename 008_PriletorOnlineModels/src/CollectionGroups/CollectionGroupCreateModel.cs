/*
 * Request to create a collection group with an optional Id, name, description, nullable owner and
 * an audit-trail reason.
 */
namespace Priletor.Online.Models.CollectionGroups
{
    public class CollectionGroupCreateModel
    {
        public long? Id { get; set; }

        public string CollectionGroupName { get; set; }

        public string CollectionGroupDescription { get; set; }

        public int? CollectionGroupOwner { get; set; }

        public AuditTrailReasonModel Reason { get; set; }
    }
}
