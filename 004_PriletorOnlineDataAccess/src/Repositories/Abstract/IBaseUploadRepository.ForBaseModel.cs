/*
 * Upload handling for a BaseModel type: CreateUpload builds an IEntityUpload, and
 * RemoveUploadAsync removes uploads for an entity id.
 */
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.Models;

using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IBaseUploadRepository<T> where T : BaseModel
    {
        IEntityUpload CreateUpload();
        Task RemoveUploadAsync(int entityId, int[] uploads = null, bool save = true, bool throwNotFound = false);
    }
}
