/*
 * Read model of one collection group for listing: its identity, owner with state, photo and link,
 * its log batch, audit dates, and counts of pending, collected and not collected samples. The
 * counts and Status are nullable, while Total is a plain int that reads 0 when unset.
 */
using System;

namespace Priletor.Online.Models.CollectionGroups
{
    public class CollectionGroupInfoModel
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int? OwnerId { get; set; }

        public string LogBatch { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime? UpdatedOn { get; set; }

        public int? Status { get; set; }

        public string Owner { get; set; }

        public string OwnerIdCurrentState { get; set; }

        public string OwnerIdPhoto { get; set; }

        public string OwnerIdLink { get; set; }

        public int? PendingSamples { get; set; }

        public int? CollectedSamples { get; set; }

        public int? NotCollectedSamples { get; set; }

        public string Samples { get; set; }

        public int Total { get; set; }
    }
}
