/*
 * Carries one location row: code, Descr, a nullable ModDate, DueOpt, the CholdMins and RholdMins
 * integers, Total and LSAMPOWNER.
 */
using System;

namespace Priletor.Online.Models
{
    public class LocListSyncModel
    {
        public string LocCode { get; set; }

        public string Descr { get; set; }

        public DateTime? ModDate { get; set; }

        public string DueOpt { get; set; }

        public int CholdMins { get; set; }

        public int RholdMins { get; set; }

        public int Total { get; set; }

        public string LSAMPOWNER { get; set; }
        /// <summary>
        /// This flag is a separate value, and nothing here derives it from LSAMPOWNER.
        /// </summary>
        public bool CurrentUserIsOwner { get; set; }
    }
}
