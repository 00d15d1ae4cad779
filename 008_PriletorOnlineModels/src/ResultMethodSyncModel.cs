/*
 * Pairs an ARef string with a nullable RModDate.
 */
using System;

namespace Priletor.Online.Models
{
    public class ResultMethodSyncModel
    {
        public string ARef { get; set; }

        public DateTime? RModDate { get; set; }
    }
}
