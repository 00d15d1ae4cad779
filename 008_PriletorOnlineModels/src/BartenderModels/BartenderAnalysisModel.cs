/*
 * Two analysis label record shapes: BartenderRawAnalysisModel carries one analysis code per record
 * under upper-case property names, while BartenderAnalysisModel carries Analyses and ANames as
 * single strings alongside department, nullable due date, bottle and container fields.
 */
using System;

namespace Priletor.Online.Models.BartenderModels
{
    public class BartenderAnalysisModel
    {
        public string SampNo { get; set; }
        public string Analyses { get; set; }
        public string ANames { get; set; }
        public string ADept { get; set; }
        public DateTime? ADueDate { get; set; }
        public string BottleType { get; set; }
        public string BottleDesc { get; set; }
        public string ContainerId { get; set; }
    }

    public class BartenderRawAnalysisModel
    {
        public string SAMPNO { get; set; }
        public string ACODE { get; set; }
        public DateTime? ADUEDATE { get; set; }
        public string ADEPT { get; set; }
        public string ANAME { get; set; }
        public string BOTTLECODE { get; set; }
        public string BOTTLEDESC { get; set; }
        public string CONT_ID { get; set; }
    }
}
