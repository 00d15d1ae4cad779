/*
 * Pairs an ACode with an integer Total, which is zero until set.
 */
namespace Priletor.Online.Models.AnalysesListModels
{
    public class AnalysesListKeyModel
    {
        public string ACode { get; set; }
        public int Total { get; set; }
    }
}
