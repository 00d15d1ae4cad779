/*
 * Describes how replicate results are combined into a single output replicate.
 */
using System;
using Priletor.Online.Enums;

namespace Priletor.Online.Models
{
    public class ReplicateOutputModel
    {
        public string Method { get; set; }

        public ReplicateSelection MethodAppliedOnReplicates { get; set; }

        public ReplicateModel Replicate { get; set; }

        /// <summary>
        /// Defaults to AVERAGE over ALL_REPLICATES, with an output replicate that has empty
        /// strings, a dilution factor of 1 and a date stamped in UTC at construction time.
        /// </summary>
        public ReplicateOutputModel()
        {
            Method = "AVERAGE";
            MethodAppliedOnReplicates = ReplicateSelection.ALL_REPLICATES;
            Replicate = new ReplicateModel()
            {
                Comment = string.Empty,
                Date = DateTime.UtcNow,
                Result = string.Empty,
                MDL = string.Empty,
                DilutionFactor = 1
            };
        }
    }
}
