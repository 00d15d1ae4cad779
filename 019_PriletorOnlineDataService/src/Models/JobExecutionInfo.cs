/*
 * Pairs an environment snapshot with the optional start and last-update times of a job.
 */
using System;

namespace Priletor.Online.Data.Service.Models
{
    public class JobExecutionInfo
    {
        public EnvironmentInfo EnvironmentInfo { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? LastUpdateDate { get; set; }
    }
}
