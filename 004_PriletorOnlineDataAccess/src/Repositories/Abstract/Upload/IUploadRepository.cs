/*
 * Upload models with upload type lookup by id, fetch by sample number, and delete of several ids
 * at once.
 */
using Priletor.Online.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Upload
{
    public interface IUploadRepository : IBaseRepository<UploadModel>
    {
        Task<UploadTypeModel> GetTypeById(int typeId);

        Task<IEnumerable<UploadModel>> GetBySampleIdAsync(string sampNo);
        Task DeleteAsync(IEnumerable<int> ids);
    }
}
