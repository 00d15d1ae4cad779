/*
 * Declares operations on upload records: listing, reads by integer id or by a string sample
 * number, create, update, single and batch delete, and an upload type lookup by id.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IUploadLogic
    {
        Task<IEnumerable<UploadModel>> GetAllAsync();

        Task<UploadModel> GetByIdAsync(int id);

        Task<IEnumerable<UploadModel>> GetBySampleIdAsync(string sampNo);

        Task Update(UploadModel model);

        Task<UploadModel> Create(UploadModel model);

        Task DeleteAsync(int id);

        /// <summary>
        /// Batch overload of DeleteAsync taking a sequence of ids.
        /// </summary>
        Task DeleteAsync(IEnumerable<int> ids);

        Task<UploadTypeModel> GetTypeById(int typeId);
    }
}
