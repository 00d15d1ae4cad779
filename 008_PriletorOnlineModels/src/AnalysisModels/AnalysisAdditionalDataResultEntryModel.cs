/*
 * Extends AnalysisBaseModel with an optional Price and a MethodReference string.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisAdditionalDataResultEntryModel : AnalysisBaseModel
    {
        public float? Price { get; set; }
        public string MethodReference { get; set; }
    }
}
