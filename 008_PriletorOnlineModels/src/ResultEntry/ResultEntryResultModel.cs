/*
 * Adds no members; binds TotalResultModel to the result-entry specification type.
 */
namespace Priletor.Online.Models.ResultEntry
{
    public class ResultEntryResultModel : TotalResultModel<ResultEntrySpecificationModel>
    {
    }
}
