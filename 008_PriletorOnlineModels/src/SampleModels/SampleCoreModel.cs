/*
 * Core sample record: identifiers, nullable collected, submitted and modified dates, the current
 * state, log user details and an int Total carried on each record.
 */
using System;

namespace Priletor.Online.Models.SampleModels
{
    public class SampleCoreModel
    {
        public string SampleId { get; set; }

        public string LogBatch { get; set; }

        public string LocationCode { get; set; }

        /// <summary>
        /// Collected and Submitted are virtual, so a derived model can override them; Modified is
        /// not virtual and cannot be overridden.
        /// </summary>
        public virtual DateTime? Collected { get; set; }

        public virtual DateTime? Submitted { get; set; }

        public DateTime? Modified { get; set; }

        public string CurrentState { get; set; }

        public string LogUser { get; set; }

        public string LogUserPhoto { get; set; }

        public string LogUserPath { get; set; }

        public string LogUserCurrentState { get; set; }

        public int Total { get; set; }
    }
}
