/*
 * Adds no members to TotalSpecModel; only gives it a result-entry name.
 */
namespace Priletor.Online.Models.ResultEntry
{
    public class ResultEntrySpecificationModel : TotalSpecModel
    {
    }
}
