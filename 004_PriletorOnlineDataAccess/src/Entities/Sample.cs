/*
 * Holds a sample keyed by its string sample number, with status, location code, and submission,
 * collection, due, validation, report, invoice and expiry dates. It also holds report and invoice
 * address lines and real and expected coordinates. Unlike the other entities it has no CreatedOn
 * or UpdatedBy fields; changes are recorded in Moddate and the string Moduser. Its one collection,
 * CollectionGroupSamples, starts empty.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A row of the SAMPLE table, keyed by the sample number. Mapped to SAMPLE by SampleConfiguration.
    /// </summary>
    public class Sample
    {
        public Sample()
        {
            CollectionGroupSamples = new List<CollectionGroupSample>();
        }

        /// <summary>
        /// A string key; SampleImage and SampleLog also store sample ids as strings in SampleId,
        /// and neither declares a navigation to Sample.
        /// </summary>
        public string Sampno { get; set; }
        public string Owner { get; set; }
        public string Sstatus { get; set; }
        public string Loccode { get; set; }
        public string Locdescr { get; set; }
        public string Logbatch { get; set; }
        public string Loguser { get; set; }
        public DateTime? Subdate { get; set; }
        public string Sampcol { get; set; }
        public DateTime? Coldate { get; set; }
        public DateTime? Rduedate { get; set; }
        public DateTime? Duedate { get; set; }
        /// <summary>
        /// Doval, Dcopy, Doinv and Dospec are bools, while IsReviewed at the end is an int.
        /// </summary>
        public bool Doval { get; set; }
        public string Valuser { get; set; }
        public DateTime? Valdate { get; set; }
        public string Repname { get; set; }
        public int Repcopies { get; set; }
        public bool Dcopy { get; set; }
        public DateTime? Repdate { get; set; }
        /// <summary>
        /// Five numbered report address lines, matched by Invadd1 to Invadd5 for the invoice.
        /// </summary>
        public string Repadd1 { get; set; }
        public string Repadd2 { get; set; }
        public string Repadd3 { get; set; }
        public string Repadd4 { get; set; }
        public string Repadd5 { get; set; }
        public bool Doinv { get; set; }
        public string Invname { get; set; }
        public double Billrate { get; set; }
        public string Pricelist { get; set; }
        public DateTime? Invdate { get; set; }
        public int Invno { get; set; }
        public string Invadd1 { get; set; }
        public string Invadd2 { get; set; }
        public string Invadd3 { get; set; }
        public string Invadd4 { get; set; }
        public string Invadd5 { get; set; }
        public string Ponumber { get; set; }
        public string Project { get; set; }
        public bool Dospec { get; set; }
        public string Comtmask { get; set; }
        public DateTime? Expdate { get; set; }
        public DateTime? Moddate { get; set; }
        public string Moduser { get; set; }
        public int HSec { get; set; }
        public string Ash { get; set; }
        public string CurrentState { get; set; }
        public string Sreadowner { get; set; }
        /// <summary>
        /// Coordinates are nullable decimals here, while Location uses nullable floats, so copying
        /// between the two needs an explicit conversion.
        /// </summary>
        public decimal? Latitudereal { get; set; }
        public decimal? Longitudereal { get; set; }
        public decimal? Latitudeexpected { get; set; }
        public decimal? Longitudeexpected { get; set; }
        public DateTime? Colduedate { get; set; }
        public string Address { get; set; }
        public string Addressreal { get; set; }
        public int IsReviewed { get; set; }

        // Reverse navigation
        public virtual ICollection<CollectionGroupSample> CollectionGroupSamples { get; set; }
    }
}
