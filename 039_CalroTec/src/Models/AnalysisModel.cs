/*
 * Plain data holder for a string code, three nullable dates and a user string.
 */
using System;

namespace CalroTec.Models
{
    public class AnalysisModel
    {
        public string ACode { get; set; }
        public DateTime? ADueDate { get; set; }
        public DateTime? RADueDate { get; set; }
        public DateTime? AValDate { get; set; }
        public string AValUser { get; set; }
    }
}
