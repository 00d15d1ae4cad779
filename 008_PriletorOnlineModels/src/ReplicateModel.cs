/*
 * Holds one replicate measurement: sequence number, result and MDL as strings, a float dilution
 * factor, a comment, the analyst, a date and the violation type with its value.
 */
using System;
using Priletor.Online.Enums;

namespace Priletor.Online.Models
{
    public class ReplicateModel
    {
        public string SequenceNumber { get; set; }

        public string Result { get; set; }

        public string MDL { get; set; }

        public float DilutionFactor { get; set; }

        public string Comment { get; set; }

        public string Analyst { get; set; }

        public DateTime Date { get; set; }

        public ResultViolationType ViolationType { get; set; }

        public string ViolationValue { get; set; }

        public bool IsChecked { get; set; }

        /// <summary>
        /// This UserModel sits beside the Analyst string, and nothing here keeps the two in step.
        /// </summary>
        public UserModel AnalystModel { get; set; }
    }
}
