/*
 * Adds no members; binds TotalSampleModel to the result-entry analysis, result and specification
 * types.
 */
namespace Priletor.Online.Models.ResultEntry
{
    public class ResultEntrySampleModel: TotalSampleModel<ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
    }
}
