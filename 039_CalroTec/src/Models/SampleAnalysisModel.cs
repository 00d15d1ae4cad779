/*
 * Pairs a sample id with an analysis code and a list of analyses, which the constructor starts
 * empty rather than null.
 */
using System.Collections.Generic;

namespace CalroTec.Models
{
    public class SampleAnalysisModel
    {
        public SampleAnalysisModel()
        {
            Analyses= new List<string>();
        }
        public string SampleId { get; set; }
        public string AnalysisCode { get; set; }
        public List<string> Analyses { get; set; }
    }
}
