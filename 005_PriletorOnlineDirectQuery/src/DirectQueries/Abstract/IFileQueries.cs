using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;
using Priletor.Online.DirectQueryLib.Utils;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for files attached to lab objects. A file is keyed by objId, objType and objNumb.
    /// </summary>
    public interface IFileQueries
    {
        /// <summary>
        /// Gets Files List
        /// </summary>
        /// <param name="sampNo">Sample Id</param>
        /// <param name="images">Include Images</param>
        /// <param name="modified">Modified Date</param>
        Task<IEnumerable<FileInfoModel>> GetFileInfoListAsync(string sampNo, bool images = true, System.DateTime? modified = null);

        /// <summary>
        /// Get File
        /// </summary>
        Task<FileDataModel> GetFileAsync(string objId, string objType, int objNumb);

        /// <summary>
        /// Returns no FileInfoModel, unlike AddFileAsync below, so use AddFileAsync when the stored
        /// record is needed.
        /// </summary>
        Task AddFileQueryAsync(FileDataModel model);

        /// <summary>
        /// Add File
        /// </summary>
        Task<FileInfoModel> AddFileAsync(FileDataModel model);

        /// <summary>
        /// Remove File
        /// </summary>
        Task DeleteAsync(string objId, string objType, IEnumerable<int> numbers);

        /// <summary>
        /// Update File
        /// </summary>
        Task UpdateFileAsync(FileDataModel model);

        /// <summary>
        /// Gets Files Description
        /// </summary>
        Task<IEnumerable<FileInfoModel>> GetFilesDescriptionAsync(string objId, string objType);

        /// <summary>
        /// Gets File Description
        /// </summary>
        Task<FileInfoModel> GetFileDescriptionAsync(string objId, string objType, int objNumb);

        /// <summary>
        /// Update File Description
        /// </summary>
        Task UpdateFileDescAsync(FileInfoModel model);

        /// <summary>
        /// The Apply*Script methods add commands to the given QBulk instead of executing them, so
        /// they can be batched with other writes.
        /// </summary>
        void ApplyUpdateFileDescScript(QBulk qBulk, FileInfoBasicModel model);

        /// <summary>
        /// numbers are the objNumb values of the files to delete under the given objId and objType.
        /// </summary>
        void ApplyDeleteScript(QBulk qBulk, string objId, string objType, IEnumerable<int> numbers);
    }
}
