/*
 * Returns the next group id, as a string, for a given group type.
 */
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.Extensions
{
    public interface IGroupIdGeneratorExtension
    {
        Task<string> GetNextGroupId(string groupType);
    }
}
