/*
 * An empty class that declares no members and no base type.
 */
namespace Priletor.Online.Models.ResultEntry
{
    public class ResultEntryPlainModel
    {
    }
}
