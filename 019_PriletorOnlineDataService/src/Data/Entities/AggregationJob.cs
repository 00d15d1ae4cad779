using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletor.Online.Data.Service.Data.Entities
{
    /// <summary>
    /// A job known to the monitoring store; Id is the job's JobIdentifier value.
    /// </summary>
    public class AggregationJob
    {
        public int Id { get; set; }

        [Required]
        [MaxLength(255)]
        [Index(IsUnique = true)]
        public string InternalName { get; set; }

        [MaxLength(255)]
        public string UserFriendlyName { get; set; }

        [MaxLength(1000)]
        public string Description { get; set; }

        /// <summary>
        /// Set for a step of a chain: the id of the job that runs the chain.
        /// </summary>
        public int? ParentJobId { get; set; }
    }
}
