/*
 * Pairs a sample number with a sequence of analysis codes.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisSamplesModel
    {
        public IEnumerable<string> AnalysisCodes { get; set; }
        public string SampNo { get; set; }
    }
}
