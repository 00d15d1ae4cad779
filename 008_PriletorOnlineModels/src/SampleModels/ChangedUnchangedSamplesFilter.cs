/*
 * Filter made of a modification date, an integer Range and a flag for including read-only samples.
 */
using System;

namespace Priletor.Online.Models.SampleModels
{
    public class ChangedUnchangedSamplesFilter
    {
        public DateTime Modified { get; set; }

        public int Range { get; set; }

        public bool IncludeReadonlySamples { get; set; }
    }
}
