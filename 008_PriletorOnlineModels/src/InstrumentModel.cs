using System;

namespace Priletor.Online.Models
{
    /// <summary>
    /// This model is used in InstrumentsController and InstrumentsSyncController. 
    /// <para>
    /// Its properties fields are populated by sql stored procedures (InstrumentsSearch, InstrumentsMegaSearch).
    /// </para>
    /// </summary>
    public class InstrumentModel
    {
        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Status, Installed and UseSchumaker are nullable, so a missing value stays null instead
        /// of becoming zero, a default date or false.
        /// </summary>
        public short? Status { get; set; }

        public string Manufactor { get; set; }

        public DateTime? Installed { get; set; }

        public string SerialNumber { get; set; }

        public long Hsec { get; set; }

        public string Location { get; set; }

        public string Program { get; set; }

        public string Type { get; set; }

        public string SoftwareVersion { get; set; }

        public bool? UseSchumaker { get; set; }

        /// <summary>
        /// Count reported by the search, as in the other list models.
        /// </summary>
        public int Total { get; set; }
    }
}
