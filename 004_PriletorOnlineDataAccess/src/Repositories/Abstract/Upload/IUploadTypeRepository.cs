/*
 * Typed on UploadModel, adding a read and an update of a current directory string.
 */
using Priletor.Online.Models;

using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Upload
{
    public interface IUploadTypeRepository : IBaseRepository<UploadModel>
    {
        Task<string> GetCurrentDirectory();
        Task UpdateCurrentDirectory(string value);
    }
}
