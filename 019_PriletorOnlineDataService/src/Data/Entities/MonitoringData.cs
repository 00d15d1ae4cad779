using Priletor.Online.Data.Service.Utils;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletor.Online.Data.Service.Data.Entities
{
    /// <summary>
    /// The latest run of one job on one database: the key is the job id and the database name.
    /// </summary>
    public class MonitoringData
    {
        [Key]
        [Column(Order = 0)]
        public int AggregationJobId { get; set; }

        [Key]
        [Column(Order = 1)]
        [Required]
        [MaxLength(255)]
        public string DatabaseName { get; set; }

        public int RunInterval { get; set; }

        public DateTime StartJob { get; set; }

        public DateTime? EndJob { get; set; }

        /// <summary>
        /// Seconds from StartJob to EndJob.
        /// </summary>
        public int? Duration { get; set; }

        public DateTime? NextStart { get; set; }

        /// <summary>
        /// Start of the last successful run.
        /// </summary>
        public DateTime? LastUpdate { get; set; }

        [MaxLength(Constants.ErrorMessageMaxLength)]
        public string ErrorMessage { get; set; }

        public int JobStatusId { get; set; }

        public virtual AggregationJob AggregationJob { get; set; }

        public virtual JobStatus JobStatus { get; set; }
    }
}
