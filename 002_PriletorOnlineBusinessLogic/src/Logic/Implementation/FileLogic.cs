/*
 * Manages attachment and image records tied to an object id and type, and writes an audit trail
 * for every add, update and delete. The async methods call the file queries, then save audit
 * entries at once through a manager that the private AuditTrail helper takes from the audit
 * factory. The Apply...Script methods instead queue work into a caller's QBulk and add entries to
 * a caller's audit log, leaving execution and saving to the caller. Both paths remap the
 * SAMP_ANALYSIS object type and its "_|_" id separator before auditing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class FileLogic : IFileLogic
    {
        private readonly IFileQueries _fileQueries;
        private readonly IAuditTrailManagerFactory _auditTrailManagerFactory;
        private readonly IAuditTrailLogic _auditTrailLogic;

        public FileLogic(IFileQueries fileQueries, IAuditTrailManagerFactory auditTrailManagerFactory, IAuditTrailLogic auditTrailLogic)
        {
            _fileQueries = fileQueries;
            _auditTrailManagerFactory = auditTrailManagerFactory;
            _auditTrailLogic = auditTrailLogic;
        }

        /// <summary>
        /// Each file is read before the delete so that its file name (ObjSpec) can go into the
        /// audit; a missing file gives a null old value. One manager is created on the first pass
        /// and reused, so all deletions land in a single save. ojbIdDesc fills AuditTrail's
        /// objectType parameter, so it picks the manager and the audit id type.
        /// </summary>
        public async Task DeleteAsync(string objId, string objType, int[] numbers, string ojbIdDesc, AuditTrailReasonModel reason)
        {
            IAuditTrailManager auditTrailManager = null;

            foreach (var current in numbers)
            {
                var file = await GetFileAsync(objId, objType, current);
                auditTrailManager = await AuditTrail(objId, file?.ObjSpec, null, reason, "Attachment", "Attachment deleted", auditTrailManager, ojbIdDesc);
            }

            await _fileQueries.DeleteAsync(objId, objType, numbers);

            // With an empty numbers array no manager was created, so nothing is saved, although
            // the delete query above still ran.
            if (auditTrailManager != null)
            {
                await auditTrailManager.Save();
            }
        }

        /// <summary>
        /// Queues the delete for the given numbers into qBulk and, for each number, adds a silent
        /// entry and then an actual entry to auditTrailLog. A null or empty numbers array does
        /// nothing. File names come from oldFiles rather than a query, matched on type, id and
        /// number; with no match the old value is null.
        /// </summary>
        public void ApplyDeleteScript(QBulk qBulk, string objId, string objType, int[] numbers, IEnumerable<FileInfoModel> oldFiles, string ojbIdDesc,
            IAuditTrailLog auditTrailLog, string reason)
        {
            if (numbers != null && numbers.Any())
            {
                _fileQueries.ApplyDeleteScript(qBulk, objId, objType, numbers);
                foreach (var current in numbers)
                {
                    var file = oldFiles?.FirstOrDefault(x => objType == x?.ObjType && objId == x?.ObjId && current == x?.ObjNumb);
                    var auditObjType = objType;
                    var auditObjId = objId;
                    // Example: type SAMP_ANALYSIS with id S1_|_A2 is audited as type
                    // SAMPLE|ANALYSIS|ATTACHMENT with id S1|A2. Any other type keeps its own type
                    // and id.
                    if (objType == "SAMP_ANALYSIS")
                    {
                        auditObjType = "SAMPLE|ANALYSIS|ATTACHMENT";
                        auditObjId = objId.Replace("_|_", "|");
                    }

                    var reasonText = reason;
                    var silentText = "Attachment deleted";
                    // The actual entry carries the caller's reason and the silent entry the fixed
                    // text. Both record the file name as the old value and null as the new value,
                    // under the Attachment property.
                    var auditTrail = _auditTrailLogic.GetBasicAuditTrail(auditObjType, auditObjId, AuditTrailType.ActualAction, reasonText);
                    var auditTrailSilent = _auditTrailLogic.GetBasicAuditTrail(auditObjType, auditObjId, AuditTrailType.SilentAction, silentText);

                    auditTrailSilent = auditTrailSilent.AddStringValues(file?.ObjSpec, null, "Attachment");
                    auditTrail = auditTrail.AddStringValues(file?.ObjSpec, null, "Attachment");

                    auditTrailLog.Add(auditTrailSilent, true);
                    auditTrailLog.Add(auditTrail);
                }
            }
        }

        public async Task<FileDataModel> GetFileAsync(string objId, string objType, int objNumb)
        {
            return await _fileQueries.GetFileAsync(objId, objType, objNumb);
        }

        /// <summary>
        /// Images and attachments share one query. This method passes true to it and
        /// GetAttachmentsListAsync passes false; modified is forwarded as given.
        /// </summary>
        public async Task<IEnumerable<FileInfoModel>> GetImagesListAsync(string sampNo, DateTime? modified = null)
        {
            return await _fileQueries.GetFileInfoListAsync(sampNo, true, modified);
        }

        public async Task<IEnumerable<FileInfoModel>> GetFilesDescriptionAsync(string sampNo, string objType)
        {
            return await _fileQueries.GetFilesDescriptionAsync(sampNo, objType);
        }

        public async Task<FileInfoModel> GetFileDescriptionAsync(string sampNo, string objType, int objNumb)
        {
            return await _fileQueries.GetFileDescriptionAsync(sampNo, objType, objNumb);
        }

        public async Task<IEnumerable<FileInfoModel>> GetAttachmentsListAsync(string sampNo, DateTime? modified = null)
        {
            return await _fileQueries.GetFileInfoListAsync(sampNo, false, modified);
        }

        /// <summary>
        /// The row is inserted first, so if the insert throws, no audit is written. The audit
        /// records fileName as the new value with no old value, and objType serves as the audit
        /// object type.
        /// </summary>
        public async Task<FileInfoModel> AddFileAsync(string objId, string objType, string description, string fileName, byte[] objData, byte[] scaled, AuditTrailReasonModel reason)
        {
            var fileData = new FileDataModel
            {
                ObjId = objId,
                ObjType = objType,
                ObjDescr = description,
                ObjSpec = fileName,
                ObjData = objData,
                DataScaled = scaled
            };

            var result = await _fileQueries.AddFileAsync(fileData);
            var auditTrailInfo = await AuditTrail(objId, null, fileName, reason, "Attachment", "Attachment added", null, objType);
            await auditTrailInfo.Save();

            return result;
        }

        /// <summary>
        /// When no file exists for the id, type and number, nothing is updated or audited. The old
        /// description is read before the update so the audit can show old and new values. The
        /// empty silent reason means only the actual entry is added, and it carries no reason.
        /// </summary>
        public async Task UpdateFileAsync(FileDataModel fileDataModel)
        {
            var oldFile = await GetFileAsync(fileDataModel.ObjId, fileDataModel.ObjType, fileDataModel.ObjNumb);
            if (oldFile != null)
            {
                await _fileQueries.UpdateFileAsync(fileDataModel);
                var auditTrailInfo = await AuditTrail(fileDataModel.ObjId, oldFile?.ObjDescr, fileDataModel.ObjDescr, null, "Attachment description", "", null, fileDataModel.ObjType);
                await auditTrailInfo.Save();
            }
        }

        /// <summary>
        /// Follows the same flow as UpdateFileAsync, but uses the description-only update query and
        /// puts the caller's reason on the audit entry.
        /// </summary>
        public async Task UpdateFileDescAsync(FileDataModel fileDataModel, AuditTrailReasonModel reason)
        {
            var oldFile = await GetFileAsync(fileDataModel.ObjId, fileDataModel.ObjType, fileDataModel.ObjNumb);
            if (oldFile != null)
            {
                await _fileQueries.UpdateFileDescAsync(fileDataModel);
                var auditTrailInfo = await AuditTrail(fileDataModel.ObjId, oldFile?.ObjDescr, fileDataModel.ObjDescr, reason, "Attachment description", "", null, fileDataModel.ObjType);
                await auditTrailInfo.Save();
            }
        }

        /// <summary>
        /// Builds the audit entries for one attachment change and returns the manager that holds
        /// them, creating the manager from the factory only when none is passed in; the caller
        /// saves it. objectType defaults to SAMPLE, and the PersonnelFile Title2 form is swapped
        /// for its Title3 form.
        /// </summary>
        private async Task<IAuditTrailManager> AuditTrail(string objectId, string oldValue, string newValue, AuditTrailReasonModel reason,
            string propertyName, string silentReason, IAuditTrailManager auditTrailManager = null, string objectType = "SAMPLE")
        {
            if (objectType.Equals(EntityType.PersonnelFile.GetTitle2()))
            {
                objectType = EntityType.PersonnelFile.GetTitle3();
            }

            // The manager is created with the type as it stands before the SAMP_ANALYSIS remap
            // below. The factory therefore sees SAMP_ANALYSIS, while the entries use
            // SAMPLE|ANALYSIS.
            auditTrailManager = auditTrailManager ?? await _auditTrailManagerFactory.Create(objectType, reason);
            string audtrlIdType;
            
            if (objectType == "SAMP_ANALYSIS")
            {
                objectType = "SAMPLE|ANALYSIS";
                objectId = objectId.Replace("_|_", "|");
            }
            
            // The id type always ends in |ATTACHMENT; for the default SAMPLE it becomes
            // SAMPLE|ATTACHMENT.
            audtrlIdType = objectType + "|ATTACHMENT";
            var auditTrail = _auditTrailLogic.GetAuditTrailString(objectId, AuditTrailType.ActualAction, oldValue, newValue, propertyName, reason?.Reason, audtrlIdType);

            // A null or empty silentReason adds only the actual entry, with the true flag.
            // Otherwise the silent entry gets the true flag and the actual entry is added after
            // it.
            if (string.IsNullOrEmpty(silentReason))
            {
                auditTrailManager.Add(auditTrail, true);
            }
            else
            {
                var silentAuditTrail = _auditTrailLogic.GetAuditTrailString(objectId, AuditTrailType.SilentAction, oldValue, newValue, propertyName, silentReason, audtrlIdType);

                auditTrailManager.Add(silentAuditTrail, true);
                auditTrailManager.Add(auditTrail);
            }

            return auditTrailManager;
        }

        /// <summary>
        /// Nothing happens when originFileDataModel is null, because the old description comes from
        /// it.
        /// </summary>
        public void ApplyUpdateFileDescScript(QBulk qBulk, FileInfoBasicModel fileDataModel, FileInfoModel originFileDataModel, IAuditTrailLog auditTrailLog, string reason)
        {
            if (originFileDataModel != null)
            {
                _fileQueries.ApplyUpdateFileDescScript(qBulk, fileDataModel);
                // This remap changes the caller's fileDataModel after it has been handed to the
                // query script.
                if (fileDataModel.ObjType == "SAMP_ANALYSIS")
                {
                    fileDataModel.ObjType = "SAMPLE|ANALYSIS|ATTACHMENT";
                    fileDataModel.ObjId = fileDataModel.ObjId.Replace("_|_", "|");
                }

                var silentReason = "Audited in Silent mode";
                var silentAuditTrail = _auditTrailLogic.GetBasicAuditTrail(fileDataModel.ObjType, fileDataModel.ObjId, AuditTrailType.SilentAction, silentReason);
                var auditTrail = _auditTrailLogic.GetBasicAuditTrail(fileDataModel.ObjType, fileDataModel.ObjId, AuditTrailType.ActualAction, reason);
                auditTrail.AddStringValues(originFileDataModel.ObjDescr, fileDataModel.ObjDescr, "Attachment description");
                silentAuditTrail.AddStringValues(originFileDataModel.ObjDescr, fileDataModel.ObjDescr, "Attachment description");

                // The silent entry is logged only when no reason is given; the actual entry is
                // logged either way.
                if (string.IsNullOrEmpty(reason))
                {
                    auditTrailLog.Add(silentAuditTrail, true);
                }

                auditTrailLog.Add(auditTrail);
            }
        }
    }
}
