/*
 * One sample with its state, log batch and collection group. The group ID is nullable, and
 * IsReviewed is an int rather than a bool.
 */
namespace Priletor.Online.Models.CollectionGroups
{
    public class CollectionGroupSampleInfoModel
    {
        public string SampleId { get; set; }

        public string CurrentState { get; set; }

        public long? CollectionGroupId { get; set; }

        public string SampleLogBatch { get; set; }

        public string CollectionGroupName { get; set; }

        public int IsReviewed { get; set; }
    }
}
