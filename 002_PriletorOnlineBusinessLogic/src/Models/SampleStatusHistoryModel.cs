/*
 * Groups a sample's status history entries together with a total duration and a last state value.
 */
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Models
{
    public class SampleStatusHistoryModel
    {
        public long TotalDuration { get; set; }

        public string LastCurrentState { get; set; }

        public List<SampleStatusHistoryEntryModel> History { get; set; }
    }
}
