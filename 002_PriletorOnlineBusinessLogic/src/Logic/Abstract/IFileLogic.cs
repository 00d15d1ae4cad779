/*
 * Declares file operations keyed by object id, object type and object number: fetching content and
 * descriptions, listing images and attachments, and adding, deleting and updating files. Deletion
 * and description updates each come in two forms. One is an async method taking an audit reason
 * model. The other is an Apply...Script method that adds work to a caller-supplied QBulk, together
 * with an audit-trail log and a plain reason string.
 */
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IFileLogic
    {
		Task<FileDataModel> GetFileAsync(string objId, string objType, int objNumb);
		Task<IEnumerable<FileInfoModel>> GetFilesDescriptionAsync(string sampNo, string objType);
		Task<FileInfoModel> GetFileDescriptionAsync(string sampNo, string objType, int objNumb);
		/// <summary>
		/// Takes the file bytes and a separate scaled byte array side by side.
		/// </summary>
		Task<FileInfoModel> AddFileAsync(string objId, string objType, string description, string fileName, byte[] objData, byte[] scaled, AuditTrailReasonModel reason);
		Task<IEnumerable<FileInfoModel>> GetImagesListAsync(string sampNo, System.DateTime? modified = null);
		Task<IEnumerable<FileInfoModel>> GetAttachmentsListAsync(string sampNo, System.DateTime? modified = null);
		Task DeleteAsync(string objId, string objType, int[] numbers, string objIdDesc, AuditTrailReasonModel reason);
		void ApplyDeleteScript(QBulk qBulk, string objId, string objType, int[] numbers,
            IEnumerable<FileInfoModel> oldFiles, string ojbIdDesc, IAuditTrailLog auditTrailLog, string reason);
        Task UpdateFileAsync(FileDataModel fileDataModel);
        Task UpdateFileDescAsync(FileDataModel fileDataModel, AuditTrailReasonModel reason);
        void ApplyUpdateFileDescScript(QBulk qBulk, FileInfoBasicModel fileDataModel, FileInfoModel originFileDataModel,
            IAuditTrailLog auditTrailLog, string reason);
    }
}
