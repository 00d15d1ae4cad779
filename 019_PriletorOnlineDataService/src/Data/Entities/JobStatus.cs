using Priletor.Online.Data.Service.Utils;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletor.Online.Data.Service.Data.Entities
{
    /// <summary>
    /// A status a job run can have. The ids are the values of <see cref="StatusJob"/>, which
    /// clients get from GetJobStatuses and filter by.
    /// </summary>
    public class JobStatus
    {
        public const StatusJob Started = StatusJob.InProgress;
        public const StatusJob Succeeded = StatusJob.Success;
        public const StatusJob Failed = StatusJob.Error;

        public int Id { get; set; }

        [Required]
        [MaxLength(255)]
        [Index(IsUnique = true)]
        public string Name { get; set; }
    }
}
