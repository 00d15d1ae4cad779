/*
 * Core sample search criteria: text fields for sample, log batch, location, state and login user.
 * The three date windows are held as Range<DateTime> objects instead of separate from and to
 * properties.
 */
using System;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Filters
{
    public class SampleCoreFilterModel
    {
        public string SampleId { get; set; }

        public string LogBatch { get; set; }

        public string LogBatchDetails { get; set; }

        public string LocationCode { get; set; }

        public string CurrentState { get; set; }

        public string LoginUser { get; set; }

        public Range<DateTime> CollectedDate { get; set; }

        public Range<DateTime> SubmittedDate { get; set; }

        public Range<DateTime> ModifiedDate { get; set; }
    }
}
