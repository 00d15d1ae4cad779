/*
 * Carries a location code with a Result string, a nullable RModDate and an integer Total.
 */
using System;

namespace Priletor.Online.Models
{
    public class BottleResultSyncModel
    {        
        public string LocCode { get; set; }

        public string Result { get; set; }

        public DateTime? RModDate { get; set; }

        public int Total { get; set; }
    }
}
