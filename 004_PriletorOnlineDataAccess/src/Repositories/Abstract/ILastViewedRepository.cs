/*
 * Records last-viewed objects by optional int id, string id and type name; the sample variant adds
 * two owner strings.
 */
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface ILastViewedRepository
    {
        Task LastViewedObjectUpdate(int? objectId, string objectStringId, string objectType);
        Task UpdateOrInsertLastViewedSampleAsync(int? objectId, string objectStringId, string objectType, string owner, string sReadOwner);
    }
}
