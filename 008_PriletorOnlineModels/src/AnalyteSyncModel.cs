/*
 * Holds one analyte record for synchronisation: code, name, optional number, text fields AnlMdl
 * and AnlPql, CAS number, unit, reference, optional modification date and a Total count.
 */
using System;

namespace Priletor.Online.Models
{
    public class AnalyteSyncModel
    {
        public string ACode { get; set; }

        public string AnlName { get; set; }

        public int? AnlNum { get; set; }

        public string AnlMdl { get; set; }

        public string CasNumb { get; set; }

        public string AnlPql { get; set; }

        public string AnlUnit { get; set; }

        public string Aref { get; set; }

        public DateTime? ModDate { get; set; }

        public int Total { get; set; }
    }
}
