/*
 * Records top-viewed objects by optional int id or string id with an EntityType; the sample
 * variant takes two owner strings instead.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface ITopViewedRepository
    {
        Task TopViewedObjectUpdate(int? objectId, string objectStringId, EntityType entityType);
        Task UpdateOrInsertTopViewedSampleAsync(int? objectId, string objectStringId, string owner, string sReadOwner);
    }
}
