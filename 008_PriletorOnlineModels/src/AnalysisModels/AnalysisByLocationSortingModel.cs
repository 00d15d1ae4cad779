/*
 * Carries an ACODE string and two integers, LTESTNUM and SGANUM, for sorting.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisByLocationSortingModel
    {
        public string ACODE { get; set; }
        public int LTESTNUM { get; set; }
        public int SGANUM { get; set; }
    }
}
