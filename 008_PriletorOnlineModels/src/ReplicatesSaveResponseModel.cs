/*
 * Reports two warning flags and the id of a recalculated sample after replicates are saved.
 */
namespace Priletor.Online.Models
{
    public class ReplicatesSaveResponseModel
    {
        public bool NullReplicatesWarning { get; set; }

        public bool ViolationReplicatesWarning { get; set; }

        public string RecalculatedSampleId { get; set; }
    }
}
