/*
 * Stored state of one collection group with report text, creator and updater IDs with dates, a
 * review flag and owner details. CreatedOn and Total are non-nullable, so they read
 * DateTime.MinValue and 0 when never set.
 */
using System;

namespace Priletor.Online.Models.CollectionGroups
{
    public class CollectionGroupModel
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int? OwnerId { get; set; }

        public string Report { get; set; }

        public DateTime CreatedOn { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? UpdatedOn { get; set; }

        public int? UpdatedBy { get; set; }

        public bool IsReviewed { get; set; }

        public int Total { get; set; }

        public string CollectionGroupStatus { get; set; }

        public string OwnerIdCurrentState { get; set; }

        public string OwnerIdPhoto { get; set; }

        public string OwnerIdLink { get; set; }
    }
}
