/*
 * Returns a location code string for a given string id.
 */
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface ISampleRepository
    {
        Task<string> GetLocationCode(string id);
    }
}
