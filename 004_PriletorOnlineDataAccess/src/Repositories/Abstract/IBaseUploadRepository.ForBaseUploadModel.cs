/*
 * Contract for creating an upload entity and removing uploads linked to an entity, for upload
 * models derived from BaseUploadModel.
 */
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IBaseUploadRepository<TUploadModel>
        where TUploadModel: BaseUploadModel
    {
        IEntityUpload CreateUpload();
        Task RemoveUploadAsync(int entityId, int[] uploads = null, bool save = true, bool throwNotFound = false);
    }
}
