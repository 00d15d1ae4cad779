/*
 * Holds one span of a sample's status history: start, optional end, duration, state and percentage
 * share.
 */
using System;

namespace Priletor.Online.BusinessLogic.Models
{
    public class SampleStatusHistoryEntryModel
    {
        public DateTime DateStart { get; set; }

        public DateTime? DateEnd { get; set; }

        public long Duration { get; set; }

        public string CurrentState { get; set; }

        public float Percentage { get; set; }
    }
}
