/*
 * Describes one group of samples: its grouping key, counts and last-modified time, then a block of
 * batch details and a block of collection-group details. Most detail fields are nullable or
 * reference types, so either block can stay unset.
 */
namespace Priletor.Online.Models.Tiles
{
    using System;

    public class SampleGroupModel
    {
        /// <summary>
        /// Typed as object so the grouping key can hold a string or any value type, with value
        /// types boxed.
        /// </summary>
        public object GroupValue { get; set; }

        public int Total { get; set; }
        public int SamplesCount { get; set; }
        public DateTime LastModified { get; set; }

        public string BatchName { get; set; }
        public int? BatchNumber { get; set; }
        public string BatchTest { get; set; }
        public DateTime? BatchDate { get; set; }
        public string BatchUser { get; set; }
        /// <summary>
        /// The user state, photo and link fields here and below follow the same three-part shape as
        /// SampleUser.
        /// </summary>
        public string BatchUserCurrentState { get; set; }
        public string BatchUserPhoto { get; set; }
        public string BatchUserLink { get; set; }
        public string QaSample { get; set; }

        public long? CollectionGroupId { get; set; }
        public string CollectionGroupName { get; set; }
        public string CollectionGroupDescription { get; set; }
        /// <summary>
        /// Unlike the other collection-group fields this is a plain int, so it reads 0 when no
        /// owner is set.
        /// </summary>
        public int CollectionGroupOwnerId { get; set; }
        public string CollectionGroupOwner { get; set; }
        public string OwnerIdCurrentState { get; set; }
        public string OwnerIdPhoto { get; set; }
        public string OwnerIdLink { get; set; }
        public string CollectionGroupCreatedUser { get; set; }
        public string CreatedByCurrentState { get; set; }
        public string CreatedByPhoto { get; set; }
        public string CreatedByLink { get; set; }
        public DateTime? CollectionGroupCreatedDate { get; set; }
        public DateTime? CollectionGroupUpdatedDate { get; set; }
        public int? CollectionGroupPendingSamples { get; set; }
        public int? CollectionGroupCollectedSamples { get; set; }
        public int? CollectionGroupNotCollectedSamples { get; set; }
        public int? CollectionGroupStatus { get; set; }
        public string GhGrpId { get; set; }
    }
}
