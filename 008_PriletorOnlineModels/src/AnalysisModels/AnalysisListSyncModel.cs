/*
 * Flat record for syncing one analysis list entry: several strings, one float price, one flag and
 * an optional modification date.
 */
using System;

namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisListSyncModel
    {
        public string ACode { get; set; }
        public string AName { get; set; }
        public string AUnit { get; set; }
        public string AMdl { get; set; }
        public string ADept { get; set; }
        public string ARef { get; set; }
        /// <summary>
        /// Not nullable, so an unset price reads as 0, whereas an unset ModDate stays null.
        /// </summary>
        public float APrice { get; set; }
        public bool RepAll { get; set; }
        public string RltType { get; set; }
        public string RltType2 { get; set; }
        public string QualType { get; set; }
        public DateTime? ModDate { get; set; }
    }
}
