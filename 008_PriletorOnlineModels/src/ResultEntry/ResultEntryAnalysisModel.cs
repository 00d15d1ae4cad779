/*
 * Adds no members; binds TotalAnalysisModel to the result-entry result and specification types.
 */
namespace Priletor.Online.Models.ResultEntry
{
    public class ResultEntryAnalysisModel : TotalAnalysisModel<ResultEntryResultModel, ResultEntrySpecificationModel>
    {
    }
}
