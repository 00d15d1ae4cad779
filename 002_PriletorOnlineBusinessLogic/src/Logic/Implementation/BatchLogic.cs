/*
 * Manages laboratory log batches: searching, reading, creating, updating and moving samples into
 * them. Every change is recorded in the audit trail. Reads fill a batch model from several query
 * services, and a batch that has no stored row is shown as an in-memory default. Updates and
 * creates run inside one ambient TransactionScope, so each write and its audit entries commit
 * together only when Complete is reached. The per-area helpers (comments, parameters, special
 * fields, mail, attachments) share one audit trail manager, which is saved once near the end of
 * that scope. Date parameters are moved between the connection's time zone and UTC in both
 * directions by the same offset, so a stored value reads back unchanged.
 */
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.BatchesModels;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.SampleModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using System.Xml.Serialization;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class BatchLogic : IBatchLogic
    {
        /// <summary>
        /// Injected query and logic services; the class keeps no other state between calls apart
        /// from the fixed strings below.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly ILogBatchQueries _logBatchQueries;
        private readonly IQaqcBatchQueries _qaqcBatchQueries;
        private readonly ILabObjCommentsQueries _commentsQueries;
        private readonly IGroupQueries _groupQueries;
        private readonly IMailQueries _mailQueries;
        private readonly IGroupMembersQueries _groupMembersQueries;
        private readonly ISpecialFieldsQueries _specialFieldsQueries;
        private readonly IAuditTrailBasicLogic _auditTrailBasicLogic;
        private readonly IAuditTrailManagerFactory _auditTrailManagerFactory;
        private readonly IBatchValidator _batchValidator;
        private readonly IFileQueries _fileQueries;
        private readonly IMailLogic _mailLogic;
        private readonly IFileLogic _fileLogic;
        private readonly ISampleQueries _sampleQueries;
        private readonly IPickListQueries _pickListQueries;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IUserProfileRepository _userProfileRepository;

        /// <summary>
        /// Two titles of the same entity type: OBJ_TYPE keys comments, files, mail and special
        /// fields in storage, while _objTypeAudit is the object type written into audit entries.
        /// </summary>
        private readonly string OBJ_TYPE = EntityType.LogBatch.GetTitle2();
        private readonly string _objTypeAudit = EntityType.LogBatch.GetTitle3();
        /// <summary>
        /// Pipe-joined composite keys for audit entries; for example, formatting the map with "G1"
        /// and "S5" gives "G1|S5".
        /// </summary>
        private const string AuditTrailParamsMap = "{0}|{1}";
        private const string AuditTrailParamsTripleMap = "{0}|{1}|{2}";
        /// <summary>
        /// Fallbacks applied when a batch is created without a group type or state. The group type
        /// value also tells the configuration query to use its default lookup.
        /// </summary>
        private const string DefaultBatchGrp = "DEFAULT_GROUP_TYPE";
        private const string DefaultBatchState = "ACTIVE";

        public BatchLogic(
            IApplicationContext applicationContext,
            ILogBatchQueries logBatchQueries,
            IQaqcBatchQueries qaqcBatchQueries,
            ILabObjCommentsQueries commentsQueries,
            IGroupQueries groupQueries,
            IFileQueries fileQueries,
            IMailQueries mailQueries,
            IGroupMembersQueries groupMembersQueries,
            ISpecialFieldsQueries specialFieldsQueries,
            IAuditTrailBasicLogic auditTrailBasicLogic,
            IAuditTrailManagerFactory auditTrailManagerFactory,
            IBatchValidator batchValidator,
            IMailLogic mailLogic,
            IFileLogic fileLogic,
            ISampleQueries sampleQueries,
            IPickListQueries pickListQueries,
            IAuditTrailQueries auditTrailQueries,
            IUserProfileRepository userProfileRepository
        )
        {
            _applicationContext = applicationContext;
            _logBatchQueries = logBatchQueries;
            _qaqcBatchQueries = qaqcBatchQueries;
            _commentsQueries = commentsQueries;
            _fileQueries = fileQueries;
            _groupQueries = groupQueries;
            _mailQueries = mailQueries;
            _groupMembersQueries = groupMembersQueries;
            _specialFieldsQueries = specialFieldsQueries;
            _auditTrailBasicLogic = auditTrailBasicLogic;
            _auditTrailManagerFactory = auditTrailManagerFactory;
            _batchValidator = batchValidator;
            _mailLogic = mailLogic;
            _fileLogic = fileLogic;
            _sampleQueries = sampleQueries;
            _pickListQueries = pickListQueries;
            _auditTrailQueries = auditTrailQueries;
            _userProfileRepository = userProfileRepository;
        }

        /// <summary>
        /// Picks the log-batch or QA/QC query by batch type. Every other type goes to the QA/QC
        /// query.
        /// </summary>
        public async Task<PageResponse<BatchModel>> Search(Priletor.Online.Enums.BatchType batchType, PageRequest<BatchFilter> request)
        {
            BatchModel[] result;
            if (batchType == Priletor.Online.Enums.BatchType.LogBatch)
            {
                result = (await _logBatchQueries.Search(request)).ToArray();
            }
            else
            {
                result = (await _qaqcBatchQueries.Search(request)).ToArray();
            }

            // The queries put the full match count on every row, so the total is read from the
            // first row; an empty page gives 0.
            return new PageResponse<BatchModel>(request)
            {
                TotalCount = result.Length != 0 ? result[0].Total : 0,
                PageItems = result
            };
        }

        /// <summary>
        /// With light set, it returns the bare stored row, or null when none exists; UpdateAsync
        /// and CreateAsync use this as an existence check. Without light, a missing row becomes a
        /// virtual default batch, so the full read is null only for a null or empty id.
        /// </summary>
        public async Task<LogBatchModel> GetAsync(string id, bool light = false)
        {
            var logBatch = await _logBatchQueries.GetAsync(id);
            if (logBatch == null || light)
            {
                return light ? logBatch : await GetVirtual(id);
            }
            logBatch.Comments = await _commentsQueries.GetCommentsAsync(OBJ_TYPE, id);
            var parameters = await _groupQueries.GetGroupParamsAsync(id);
            var result = await GetLogBatchConfigurationById(id);
            // Prompts from the batch type's configuration are compared by exact name with the
            // stored parameters.
            var definedParameters = result?.Parameters?.Select(par => par.Prompt);
            var parameterArray = parameters?.ToArray();
            if (parameterArray != null && parameterArray.Any() && definedParameters != null && definedParameters.Any())
            {
                foreach (var param in parameterArray)
                {
                    // A parameter named "pH" is flagged as specified when the configuration
                    // defines a "pH" prompt; parameters added by hand stay unflagged.
                    param.IsSpecified = definedParameters.Any(name => name.Equals(param.ParamName));
                }
            }
            // Stored DATE values are converted from the database offset back to UTC round-trip
            // strings before they reach the caller.
            logBatch.Parameters = AlignDateTimeParams(parameterArray, false);
            logBatch.Attachments = await _fileQueries.GetFilesDescriptionAsync(id, OBJ_TYPE);
            ((LogBatchCreateModel) logBatch).MailList = await _mailQueries.GetAsync(id, OBJ_TYPE);
            logBatch.SpecFields = await _specialFieldsQueries.GetSpecFieldsAsync(logBatch.GroupId, OBJ_TYPE, null);
            logBatch.SpecFieldGroups = await _specialFieldsQueries.GetLogBatchSpecFieldGroups(logBatch.GroupId);

            return logBatch;
        }

        /// <summary>
        /// Builds an unsaved batch that uses the title as both name and group id, with empty
        /// collections and the default type and state. It lets the UI show a batch id that has no
        /// row yet; a null or empty title gives null.
        /// </summary>
        public async Task<LogBatchModel> GetVirtual(string title)
        {
            if (string.IsNullOrEmpty(title)) return null;
            var logBatch = new LogBatchModel
            {
                GrpType = DefaultBatchGrp,
                CurrentState = DefaultBatchState,
                Name = title,
                Comments = new List<CommentUserInfo>(),
                Parameters = new List<GroupParameter>(),
                Attachments = new List<FileInfoModel>(),
                MailList = new List<MailModel>(),
                SpecFields = new List<SpecFieldModel>(),
                SpecFieldGroups = new List<SpecFieldGroupModel>(),
                ModDate = DateTime.Now,
                GroupId = title
            };
            // Modifier details are filled only when a user is signed in; otherwise they keep their
            // defaults.
            var uId = _applicationContext.UserId;
            if (uId.HasValue)
            {
                var user = await _userProfileRepository.GetByIdAsync(uId.Value);
                logBatch.ModUser = _applicationContext.UserName;
                logBatch.ModUserCurrentState = user?.CurrentState;
                logBatch.ModUserLink = user?.UserExtension?.Upload?.Path;
                logBatch.ModUserPhoto = user?.UserExtension?.DefaultPhoto;
            }

            return logBatch;
        }

        /// <summary>
        /// The script is applied only when a stored batch with this id exists; otherwise the call
        /// does nothing.
        /// </summary>
        public async Task ApplyUpdateScryptAsync(string groupId, QBulk qBulk)
        {
            if (await _logBatchQueries.GetAsync(groupId) != null)
                _logBatchQueries.ApplyUpdateScrypt(groupId, qBulk);
        }

        #region Update LogBatch
        /// <summary>
        /// Works as an upsert. Date parameters are converted to database time first, and then a
        /// group id with no stored row is turned into a create with the same data.
        /// </summary>
        public async Task<LogBatchModel> UpdateAsync(LogBatchUpdateModel updateModel)
        {
            updateModel.Parameters = AlignDateTimeParams(updateModel.Parameters, true);
            if (await GetAsync(updateModel.GroupId, true) == null)
            {
                var logBatchCreateModel = new LogBatchCreateModel(updateModel);

                return await CreateAsync(logBatchCreateModel);
            }

            // After the update, the batch is re-read in full so the caller gets fresh comments,
            // parameters, attachments and mail lists.
            await UpdateInternal(updateModel);
            return await GetAsync(updateModel.GroupId);
        }

        /// <summary>
        /// Applies every part of an update inside one transaction and audit manager. The stored
        /// ModDate must equal the one the client loaded unless ForceUpdate is set; otherwise
        /// another user's edit would be silently overwritten. The order matters: comments,
        /// parameters, attachments, special blocks and fields, mail, and the batch row come first,
        /// and the audit save and Complete come last.
        /// </summary>
        private async Task UpdateInternal(LogBatchUpdateModel updateModel)
        {
            var logBatch = await _logBatchQueries.GetAsync(updateModel.GroupId);
            if (logBatch == null)
                throw new ObjectNotFoundException("No log batch was found with the id: " + updateModel.GroupId);

            // Optimistic concurrency check: ModDate acts as the row version the client last saw.
            if (logBatch.ModDate != updateModel.ModDate && !updateModel.ForceUpdate)
                throw new OverwritingException("Log Batch data was changed by another user.");

            // All transaction scopes here use read-committed isolation and a 30-minute timeout.
            var transactionOptions = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = new TimeSpan(0, 30, 0)
            };

            // TransactionScopeAsyncFlowOption.Enabled is needed so the ambient transaction follows
            // the awaits below. Without it, the awaited query calls could run outside the scope.
            using (var transactionScope =
                new TransactionScope(TransactionScopeOption.Required, transactionOptions,
                    TransactionScopeAsyncFlowOption.Enabled))
            {
                var action = EntityType.LogBatch.GetTitle2();
                // One audit manager collects entries from every helper below and is saved once,
                // after the batch row is updated.
                var auditTrailManager = await _auditTrailManagerFactory.Create(action, updateModel?.Reason, false);

                await CommentsDelete(updateModel.GroupId, updateModel.CommentsDeleted, auditTrailManager,
                    updateModel?.Reason);
                await CommentsChange(updateModel.GroupId, updateModel.CommentsChanged, auditTrailManager,
                    updateModel?.Reason);
                await ParametersDelete(updateModel.GroupId, updateModel.ParametersDeleted, auditTrailManager,
                    updateModel?.Reason);
                await ParametersChange(updateModel.GroupId, updateModel.Parameters, auditTrailManager,
                    updateModel?.Reason);

                // Changed attachments update only their descriptions; null entries in the diff are
                // skipped.
                foreach (var attachemntsChanged in updateModel?.AttachmentsDiff?.Changed?.ToArray() ?? new FileInfoBasicModel[0])
                {
                    if (attachemntsChanged == null) continue;
                    await _fileLogic.UpdateFileDescAsync(new FileDataModel()
                    {
                        ObjId = updateModel.GroupId,
                        ObjDescr = attachemntsChanged?.ObjDescr,
                        ObjNumb = attachemntsChanged.ObjNumb,
                        ObjType = attachemntsChanged.ObjType
                    }, updateModel?.Reason);
                }

                await DeleteAttachments(updateModel);

                // Existing special-information groups are read before any removal so that deleted
                // and renamed blocks can still be named in the audit trail.
                var specialFields =
                    await _specialFieldsQueries.GetLogBatchSpecFieldGroups(updateModel.GroupId);
                foreach (var specFieldBlockDeleted in updateModel.SpecialInfoBlocsDeleted)
                {
                    // A deleted block is matched by form name; names with no stored block produce
                    // no audit entry.
                    var oldSpecFields = specialFields
                        ?.FirstOrDefault(sf => sf.FormName == specFieldBlockDeleted);
                    if (oldSpecFields == null) continue;
                    var action1 = $"Special information form {oldSpecFields.Prompt}";
                    var objType = string.Format(AuditTrailParamsTripleMap, _objTypeAudit, "SIFORM", "ORDERNUMBER");
                    // Each audit event is recorded as a pair: a Changed entry carrying the user's
                    // reason and an Added entry with fixed text. The two are passed to the manager
                    // with different flags.
                    var auTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        updateModel.GroupId, AuditTrailType.Changed, oldSpecFields.FormName, null, action1,
                        updateModel?.Reason?.Reason, objType);
                    var audTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        updateModel.GroupId, AuditTrailType.Added, oldSpecFields.FormName, null, action1,
                        "Special information form deleted", objType);
                    auditTrailManager.Add(audTrail, true, false, true);
                    auditTrailManager.Add(auTrail, false, true, true);
                }

                // Removal runs after the audit entries are built, because those entries need the
                // prompt text from the groups read above.
                await _specialFieldsQueries.RemoveLogBatchSpecialBlockAsync(updateModel.SpecialInfoBlocsDeleted,
                    updateModel.GroupId);
                await _specialFieldsQueries.AddSpecialBlockPromptsAsync(updateModel.SpecialInfoBlocsAdded,
                    updateModel.GroupId);

                foreach (var specFieldBlockAdd in updateModel.SpecialInfoBlocsAdded)
                {
                    var action1 = $"Special information form {specFieldBlockAdd.Prompt}";
                    var objType = string.Format(AuditTrailParamsTripleMap, _objTypeAudit, "SIFORM", "ORDERNUMBER");
                    var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        updateModel.GroupId, AuditTrailType.Changed, null, specFieldBlockAdd.FormName, action1,
                        updateModel?.Reason?.Reason, objType);
                    var auTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        updateModel.GroupId, AuditTrailType.Added, null, specFieldBlockAdd.FormName, action1,
                        "Special information form added", objType);
                    auditTrailManager.Add(auTrail, true, false, true);
                    auditTrailManager.Add(auditTrail, false, true, true);
                }

                // Renamed blocks are matched by PromptNo, and an audit entry is written only when
                // the prompt text really differs.
                foreach (var specFieldBlockChanged in updateModel.SpecialInfoBlocsChanged)
                {
                    var oldSpecFields = specialFields
                        ?.FirstOrDefault(sf => sf.PromptNo == specFieldBlockChanged.PromptNo);
                    if (oldSpecFields == null || oldSpecFields.Prompt.Equals(specFieldBlockChanged.Prompt)) continue;
                    var action1 = "Special information form name";
                    var objType = string.Format(AuditTrailParamsTripleMap, _objTypeAudit, "SIFORM", "ORDERNUMBER");
                    var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        updateModel.GroupId, AuditTrailType.Changed, oldSpecFields.Prompt,
                        specFieldBlockChanged.Prompt, action1, updateModel?.Reason?.Reason, objType);
                    auditTrailManager.Add(auditTrail, true, false, true);
                }

                await _specialFieldsQueries.ChangeSpecialBlockPromptsAsync(updateModel.SpecialInfoBlocsChanged,
                    updateModel.GroupId);

                await SpecFieldsChange(updateModel.GroupId, updateModel.SpecFields, auditTrailManager,
                    updateModel.Reason);
                await _mailLogic.MailListChanges(updateModel.GroupId, EntityType.LogBatch.GetTitle2(),
                    updateModel.MailListsDiff, auditTrailManager, updateModel.Reason);

                // The batch row itself is updated last, so the name change is audited against the
                // row as it stood before this update.
                await LogBatchChange(updateModel, auditTrailManager);
                await auditTrailManager.Save();

                transactionScope.Complete();
            }
        }
        #endregion

        /// <summary>
        /// Converts DATE parameters in place and returns them as a list; other types and unparsable
        /// values are left unchanged. A local value is first made UTC, and an unspecified value is
        /// treated as already UTC. The connection offset is then added when writing, as a sortable
        /// "s" string, or subtracted when reading, as an "o" string. With an offset of 120, a UTC
        /// time of 10:00 is stored as 12:00. On reading, 12:00 parses as unspecified, is treated as
        /// UTC, and becomes 10:00Z again.
        /// </summary>
        private IEnumerable<GroupParameter> AlignDateTimeParams(
            IEnumerable<GroupParameter> modelParameters,
            bool toDatabase
        )
        {
            // The values are materialised once so that the edits below land on the same objects
            // the caller gets back.
            var parameterList = modelParameters.ToList();
            foreach (var updParameter in parameterList)
            {
                if (updParameter.ParamType != "DATE")
                    continue;
                if (!DateTime.TryParse(updParameter.ParamValue, out var parameterValue))
                    continue;
                // DateTime.ToUniversalTime on a Local value uses the server's own time zone, not
                // the connection offset.
                parameterValue = parameterValue.Kind == DateTimeKind.Local
                    ? parameterValue.ToUniversalTime()
                    : DateTime.SpecifyKind(parameterValue, DateTimeKind.Utc);
                var offset = toDatabase
                    ? _applicationContext.ConnectionInfo.TimeZoneInMinutes
                    : -_applicationContext.ConnectionInfo.TimeZoneInMinutes;
                updParameter.ParamValue = toDatabase
                    ? parameterValue.AddMinutes(offset).ToString("s")
                    : parameterValue.AddMinutes(offset).ToString("o");
            }

            return parameterList;
        }

        /// <summary>
        /// Removed attachments are grouped by owning object type and id, so each owner gets one
        /// delete call with all its file numbers. Only groups owned by a log batch are deleted
        /// here.
        /// </summary>
        private async Task DeleteAttachments(LogBatchUpdateModel updateModel)
        {
            var deletedSamples = updateModel?.AttachmentsDiff?.Removed
                ?.GroupBy(x => new { ObjType = x?.ObjType, ObjId = x?.ObjId });
            if (deletedSamples == null || !deletedSamples.Any()) return;

            foreach (var groupedFile in deletedSamples)
                if (groupedFile?.Key?.ObjType == EntityType.LogBatch.GetTitle2())
                {
                    await _fileLogic.DeleteAsync(groupedFile.Key.ObjId, groupedFile.Key.ObjType,
                        groupedFile.Select(x => x.ObjNumb).ToArray(), _objTypeAudit, updateModel?.Reason);
                }
        }

        #region Create

        /// <summary>
        /// Creates a batch from its type's configuration plus the caller's data. Missing type and
        /// state get defaults, and an existing group id is rejected. The configured parameters and
        /// special-information blocks are seeded, then the caller's own parameters, blocks, fields
        /// and mail list are merged in. A null model returns null.
        /// </summary>
        public async Task<LogBatchModel> CreateAsync(LogBatchCreateModel createModel)
        {
            if (createModel == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(createModel.GrpType))
            {
                createModel.GrpType = DefaultBatchGrp;
            }

            if (string.IsNullOrEmpty(createModel.CurrentState))
            {
                createModel.CurrentState = DefaultBatchState;
            }

            // The light read returns only a stored row, so a virtual default does not count as a
            // duplicate.
            if (await GetAsync(createModel.GroupId, true) != null)
            {
                throw new LogicValidationException($"Log batch with grpId {createModel.GroupId} already exist.");
            }

            var logBatch = new LogBatchModel();
            var config = await GetLogBatchConfiguration(createModel.GrpType);
            var reason = new AuditTrailReasonModel()
            {
                Reason = "Log Batch create"
            };

            // All writes happen only when the validator accepts the model against the type's
            // configuration. When it does not, logBatch stays the empty model created above.
            if (await _batchValidator.Validate(config, createModel))
            {
                var transactionOptions = new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = new TimeSpan(0, 30, 0)
                };

                using (var transactionScope =
                    new TransactionScope(TransactionScopeOption.Required, transactionOptions,
                        TransactionScopeAsyncFlowOption.Enabled))
                {
                    var auditTrailManager = await _auditTrailManagerFactory.Create(EntityType.LogBatch.GetTitle2(), reason, true);

                    logBatch = await LogBatchCreate(createModel, auditTrailManager);

                    // The creation entry is saved at once. From the next line on the manager is
                    // null, so every null-conditional Add below records nothing and the final Save
                    // is skipped.
                    await auditTrailManager.Save();

                    auditTrailManager = null;
                    await CommentsChange(logBatch.GroupId, createModel.CommentsChanged, auditTrailManager,
                        reason);

                    // Prompts longer than 50 characters are cut so that a running counter fits at
                    // the end. The first long prompt keeps 49 characters plus "1"; the tenth keeps
                    // 48 plus "10". This keeps each name at 50 characters.
                    var paramCounter = 1;
                    var parameters = config.Parameters?.Select(x => new GroupParameter()
                    {
                        ParamName =
                            x.Prompt.Length <= 50
                                ? x.Prompt
                                : x.Prompt.Substring(0, 50 - paramCounter.ToString().Length) +
                                  paramCounter++,
                        GrpId = logBatch?.GroupId,
                        ParamType = x.Type,
                        PickList = x.Value
                    });
                    // The caller's parameters are appended after the configured ones, and Union
                    // removes any that GroupParameter equality finds to be duplicates.
                    parameters = (parameters ?? new List<GroupParameter>()).Union(createModel.Parameters);
                    await ParametersChange(logBatch.GroupId, parameters, auditTrailManager, reason);

                    paramCounter = 1;
                    // Special-information block prompts are shortened to 50 characters with the
                    // same counter scheme, restarted at 1.
                    var specialInfoBlocksAdded = config.SpecInfoPrompts?.Select(specConfig => new SpecFieldGroupModel()
                    {
                        FormName = specConfig.SiFormId,
                        Prompt =
                            specConfig.Prompt.Length <= 50
                                ? specConfig.Prompt
                                : specConfig.Prompt.Substring(0, 50 - paramCounter.ToString().Length) +
                                  paramCounter++
                    });
                    specialInfoBlocksAdded = (specialInfoBlocksAdded ?? new List<SpecFieldGroupModel>());
                    // Field definitions are fetched only for the configured blocks, before the
                    // caller's extra blocks are merged in. Fields for the caller's blocks come
                    // from createModel.SpecFields.
                    var specialInfosAdded =
                        await _specialFieldsQueries.GetDefinedSpecFields(specialInfoBlocksAdded?.Select(x => x.FormName));
                    specialInfoBlocksAdded = specialInfoBlocksAdded.Union(createModel.SpecialInfoBlocsAdded);
                    await _specialFieldsQueries.AddSpecialBlockPromptsAsync(specialInfoBlocksAdded, logBatch.GroupId);

                    if (specialInfoBlocksAdded != null && specialInfoBlocksAdded.Any())
                        foreach (var item in specialInfoBlocksAdded)
                        {
                            var action = $"Special information form {item.Prompt}";
                            var objType = string.Format(AuditTrailParamsTripleMap, _objTypeAudit, "SIFORM", "ORDERNUMBER");
                            auditTrailManager?.Add(_auditTrailBasicLogic.GetAuditTrailString(
                                logBatch.GroupId, AuditTrailType.Changed, null, item.FormName, action,
                                reason.Reason, objType), true, false, true);
                        }

                    // Each defined field becomes an empty special field on the new batch, keyed by
                    // form name and field number.
                    var specialInfoFields = specialInfosAdded.Select(x => new SpecFieldModel()
                    {
                        FieldName = x.FieldName,
                        FormName = x.FormName,
                        ObjectId = logBatch.GroupId,
                        ObjectType = OBJ_TYPE,
                        FieldPrompt = x.Prompt,
                        FieldNumber = x.FieldNumber
                    });
                    specialInfoFields = specialInfoFields.Union(createModel.SpecFields);
                    await SpecFieldsChange(logBatch.GroupId, specialInfoFields, auditTrailManager, reason);
                    await _mailLogic.SaveMailListAsync(createModel.MailList, auditTrailManager, OBJ_TYPE, logBatch.GroupId, new AuditTrailReasonModel() { Reason = "Report recipient added" });
                    if (auditTrailManager != null)
                    {
                        await auditTrailManager?.Save();
                    }

                    transactionScope.Complete();
                }
            }

            // The re-read returns the full model for a stored batch. If validation failed, it
            // looks up the empty model's GroupId instead, and a null result is passed straight
            // back.
            logBatch = await GetAsync(logBatch.GroupId);
            if (logBatch == null)
            {
                return null;
            }
            // Tells the caller that at least one configured prompt was longer than 50 characters
            // and was therefore shortened above.
            logBatch.PromptsReduced = config.SpecInfoPrompts?.Any(si => si?.Prompt?.Length > 50) == true ||
                config.Parameters?.Any(pr => pr?.Prompt?.Length > 50) == true;

            return logBatch;
        }
        #endregion

        #region MoveToLogBatch
        /// <summary>
        /// Moves samples into the target batch and writes audit entries for the target batch, for
        /// each sample's previous batch, and for each sample's own batch field. An empty or null
        /// sample list does nothing.
        /// </summary>
        public async Task MoveToLogBatchAsync(LogBatchMoveToModel model)
        {
            if (model.Samples == null || !model.Samples.Any()) return;

            // Every requested sample must come back from the query; a count mismatch stops the
            // move before anything is written.
            var sampleModels = await _sampleQueries.GetSamplesAsync(model.Samples);

            if (sampleModels.Count() != model.Samples.Length)
                throw new LogicValidationException("One or more samples are not accessible.");

            // Desktop aliases supply the display name used in the sample's field label; "Group ID"
            // is used when no "logBatch" alias exists.
            var desktopAliases = _auditTrailQueries.GetDesktopAliases();

            var transactionOptions = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = new TimeSpan(0, 30, 0)
            };
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions,
                    TransactionScopeAsyncFlowOption.Enabled))
            {
                // Two managers are used because batch-side and sample-side entries are recorded
                // under different actions.
                var auditTrailManager =
                    await _auditTrailManagerFactory.Create(EntityType.LogBatch.GetTitle3(), model.Reason, false);
                var propertyName = "SAMPLE";
                var sampleAuditTrailManager =
                    await _auditTrailManagerFactory.Create(propertyName, model.Reason, false);

                foreach (var sampleId in model.Samples)
                {
                    // The sample's current batch, read before the move, is the "old" value in the
                    // removal and sample-change entries.
                    var previousLogBatch = sampleModels.FirstOrDefault(m => m.SampNo == sampleId)?.LogBatch;

                    // Batch-side entries use the key "target|sample", for example "LB7|S5", while
                    // removal entries use "previous|sample".
                    var objIdSampleLb = string.Format(AuditTrailParamsMap, model.GroupId, sampleId);
                    var objTypeSampleLb = string.Format(AuditTrailParamsMap, _objTypeAudit, propertyName);
                    var sampleReasonUpdate = _auditTrailBasicLogic.GetAuditTrailString(objIdSampleLb, AuditTrailType.Changed, null, sampleId,
                        propertyName, model.Reason?.Reason, objTypeSampleLb);
                    var sampleRemovedAction = _auditTrailBasicLogic.GetAuditTrailString(objIdSampleLb, AuditTrailType.Added, null, sampleId,
                        propertyName, "Sample moved to the log batch", objTypeSampleLb);

                    var objIdLbSample = string.Format(AuditTrailParamsMap, previousLogBatch, sampleId);
                    var lbReasonUpdate = _auditTrailBasicLogic.GetAuditTrailString(objIdLbSample, AuditTrailType.Changed, sampleId,
                        null, propertyName, model.Reason?.Reason, objTypeSampleLb);
                    var lbRemovedAction = _auditTrailBasicLogic.GetAuditTrailString(objIdLbSample, AuditTrailType.Added, sampleId,
                        null, propertyName, "Sample removed from the log batch", objTypeSampleLb);
                    var logBatchIdSampleChanged = _auditTrailBasicLogic.GetAuditTrailString(sampleId, AuditTrailType.Changed,
                        previousLogBatch, model.GroupId, $"SH_LBAT_{desktopAliases.FirstOrDefault(x => x.FieldName == "logBatch")?.DisplayName ?? "Group ID"}",
                        model.Reason?.Reason, null);
                    auditTrailManager.Add(sampleReasonUpdate, true, true, true);
                    auditTrailManager.Add(lbReasonUpdate, true, true, true);
                    auditTrailManager.Add(sampleRemovedAction, true, false, true);
                    auditTrailManager.Add(lbRemovedAction, true, false, true);
                    sampleAuditTrailManager.Add(logBatchIdSampleChanged, true, false, true);
                }

                // Audit entries are saved before the move itself. Both run in the same scope, so
                // neither commits unless Complete is reached.
                await auditTrailManager.Save();
                await sampleAuditTrailManager.Save();

                await _logBatchQueries.MoveToLogBatchAsync(model);
                // The target's ModDate is bumped so that a client holding the old value fails the
                // concurrency check in UpdateInternal.
                await _logBatchQueries.UpdateLogBatchModDate(model.GroupId);

                transactionScope.Complete();
            }
        }
        #endregion

        #region ChangesFunctions
        /// <summary>
        /// Reads the old row, applies the update, then reads the full batch again so the name audit
        /// compares the stored name before and after.
        /// </summary>
        private async Task<LogBatchModel> LogBatchChange(LogBatchUpdateModel updateModel, IAuditTrailManager auditTrailManager)
        {
            var oldLogBatch = await _logBatchQueries.GetAsync(updateModel.GroupId);
            await _logBatchQueries.UpdateAsync(updateModel);
            var logBatch = await GetAsync(updateModel.GroupId, false);
            var action = "Log batch name";
            var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                updateModel.GroupId, AuditTrailType.Changed, oldLogBatch?.Name, logBatch?.Name, action,
                "Log batch name change", _objTypeAudit);

            auditTrailManager.Add(auditTrail, true, false, true);
            return logBatch;
        }

        /// <summary>
        /// Inserts the batch row and records its group id as added. The manager may be null, in
        /// which case nothing is audited.
        /// </summary>
        private async Task<LogBatchModel> LogBatchCreate(LogBatchBaseModel createModel, IAuditTrailManager auditTrailManager)
        {
            var logBatch = await _logBatchQueries.CreateAsync(createModel);

            var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                logBatch.GroupId, AuditTrailType.Added, null, logBatch.GroupId, "Log batch name",
                "Log Batch details added", _objTypeAudit);

            auditTrailManager?.Add(auditTrail, true, false, true);
            return logBatch;
        }

        [Obsolete("We dont use this table at the moment")]
        private async Task GroupMembersChange(LogBatchUpdateModel updateModel, IAuditTrailManager auditTrailManager)
        {
            await _groupMembersQueries.UpdateGroupMembersAsync(updateModel.GroupId);
            await _groupMembersQueries.DeleteGroupMembersAsync(updateModel.GroupId, updateModel.SamplesDeleted);

            var propertyName = "GM_GMD" + updateModel.GroupId + "_MEMBID";
            foreach (var item in updateModel.SamplesDeleted)
            {
                var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                    updateModel.GroupId, AuditTrailType.Changed, "LB_" + item, null, propertyName, null, null);
                auditTrailManager?.Add(auditTrail, true, false, true);
            }
        }

        /// <summary>
        /// Stored comments are read before deletion so the audit trail can hold each deleted
        /// comment's text. Ids arrive as strings and are compared with the comment numbers in text
        /// form; an id with no match is deleted but not audited.
        /// </summary>
        private async Task CommentsDelete(string groupId, IEnumerable<string> commentsDeleted,
            IAuditTrailManager auditTrailManager, AuditTrailReasonModel updateModelReason)
        {
            if (commentsDeleted == null || !commentsDeleted.Any()) return;
            var oldComments = await _commentsQueries.GetCommentsAsync(OBJ_TYPE, groupId);
            await _commentsQueries.DeleteComments(OBJ_TYPE, groupId, commentsDeleted);
            foreach (var deletedCommentId in commentsDeleted)
            {
                var deletedComment = oldComments
                    ?.Where(com => com.CommentNumber.ToString() == deletedCommentId)
                    .FirstOrDefault();
                if (deletedComment != null)
                {
                    var action = "Comments";
                    var objType = string.Format(AuditTrailParamsMap, _objTypeAudit, action.ToUpper());
                    var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        groupId, AuditTrailType.Changed, deletedComment.CommentText,
                        null, action, updateModelReason?.Reason, objType);
                    var audTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        groupId, AuditTrailType.Added, deletedComment.CommentText, null,
                        action, "Comment deleted", objType);
                    auditTrailManager?.Add(audTrail, true, false, true);
                    auditTrailManager?.Add(auditTrail, false, true, true);
                }
            }
        }

        /// <summary>
        /// Saves only comments that are new or whose text differs from the stored one. When the
        /// comment number has no stored match, the audit says "Comment added"; otherwise it says
        /// "Comment changed".
        /// </summary>
        private async Task CommentsChange(string groupId, IEnumerable<LabObjCommentModel> commentsChanged,
            IAuditTrailManager auditTrailManager, AuditTrailReasonModel updateModelReason)
        {
            if (commentsChanged == null || !commentsChanged.Any()) return;
            var oldComments = await _commentsQueries.GetCommentsAsync(OBJ_TYPE, groupId);
            foreach (var comment in commentsChanged)
            {
                var originComment = oldComments
                    ?.Where(com => com.CommentNumber == comment.CommentNumber)
                    .FirstOrDefault();
                // When originComment is null, the expression falls back to false and is negated,
                // so a new comment always counts as a change.
                if (!(originComment?.CommentText.Equals(comment.CommentText) ?? false))
                {
                    var commentModel = new LabObjCommentModel
                    {
                        ObjectType = OBJ_TYPE,
                        ObjectId = groupId,
                        CommentNumber = comment.CommentNumber,
                        CommentText = comment.CommentText
                    };
                    await _commentsQueries.SaveCommentAsync(commentModel);

                    var action = "Comments";
                    var objType = string.Format(AuditTrailParamsMap, _objTypeAudit, action.ToUpper());
                    var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                            groupId, AuditTrailType.Changed, originComment?.CommentText, commentModel.CommentText,
                            action, updateModelReason?.Reason, objType);
                    var audTrail = _auditTrailBasicLogic.GetAuditTrailString(
                            groupId, AuditTrailType.Added, originComment?.CommentText, commentModel.CommentText,
                            action, originComment == null ? "Comment added" : "Comment changed", objType);
                    auditTrailManager?.Add(audTrail, true, false, true);
                    auditTrailManager?.Add(auditTrail, false, true, true);
                }
            }
        }

        /// <summary>
        /// Stored parameters are read before deletion so the audit can name each deleted one. Ids
        /// are matched with ParamNumber in text form, and unmatched ids produce no audit entry.
        /// </summary>
        private async Task ParametersDelete(string groupId, IEnumerable<string> parametersDeleted,
                IAuditTrailManager auditTrailManager, AuditTrailReasonModel reason)
        {
            if (parametersDeleted == null || !parametersDeleted.Any()) return;

            var parametersOld = await _groupQueries.GetGroupParamsAsync(groupId);
            await _groupQueries.DeleteParameters(groupId, parametersDeleted);
            foreach (var deletedParamId in parametersDeleted)
            {
                var deletedParameter = parametersOld
                    ?.FirstOrDefault(po => po.ParamNumber.ToString() == deletedParamId);
                if (deletedParameter != null)
                {
                    var action = "Parameter " + deletedParameter.ParamName;
                    var objType = string.Format(AuditTrailParamsMap, _objTypeAudit, "PARAMETER");
                    var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        groupId, AuditTrailType.Changed, deletedParameter.ParamName,
                        null, action, reason?.Reason, objType);
                    var audTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        groupId, AuditTrailType.Added, deletedParameter.ParamName,
                        null, action, "Parameter deleted", objType);
                    auditTrailManager?.Add(audTrail, true, false, true);
                    auditTrailManager?.Add(auditTrail, false, true, true);
                }
            }
        }

        /// <summary>
        /// A parameter whose name and number both match a stored one is updated only if its value
        /// changed. Any other parameter is created with the next free number. With stored numbers
        /// 1, 2 and 5, two new parameters get 6 and 7.
        /// </summary>
        private async Task ParametersChange(string groupId, IEnumerable<GroupParameter> parametersChange,
                IAuditTrailManager auditTrailManager, AuditTrailReasonModel reason)
        {
            if (parametersChange == null || !parametersChange.Any()) return;

            var parametersOld = await _groupQueries.GetGroupParamsAsync(groupId);
            var paramNumber = 0;
            if (parametersOld != null && parametersOld.Any())
                paramNumber = parametersOld.Max(param => param.ParamNumber);
            foreach (var changedParam in parametersChange)
            {
                var oldParameter = parametersOld.FirstOrDefault(
                    par => par.ParamName.Equals(changedParam.ParamName) && par.ParamNumber == changedParam.ParamNumber
                );

                var action = "Parameter name";
                var objType = string.Format(AuditTrailParamsMap, _objTypeAudit, "PARAMETER");
                if (oldParameter == null)
                {
                    var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        groupId, AuditTrailType.Changed, null, changedParam.ParamName,
                        action, reason?.Reason, objType);
                    var audTrail = _auditTrailBasicLogic.GetAuditTrailString(
                        groupId, AuditTrailType.Added, null, changedParam.ParamName,
                        action, "Parameter added", objType);
                    auditTrailManager?.Add(audTrail, true, false, true);
                    auditTrailManager?.Add(auditTrail, false, true, true);

                    // GrpId is set here because parameters built from configuration may carry no
                    // group id.
                    changedParam.ParamNumber = ++paramNumber;
                    changedParam.GrpId = groupId;
                    if (!string.IsNullOrEmpty(changedParam.ParamValue))
                    {
                        // The value entry with fixed "Parameter changed" text is added only when
                        // the user gave no reason. The reason-carrying Changed entry is always
                        // added.
                        var paramValueTrail = AuditTrailParameterValuesModel(groupId, "Parameter changed", changedParam, objType, oldParameter, AuditTrailType.Added);
                        if (string.IsNullOrEmpty(reason?.Reason))
                            auditTrailManager?.Add(paramValueTrail, true, false, true);
                        var auditTrailParams = AuditTrailParameterValuesModel(groupId, reason?.Reason, changedParam, objType, oldParameter, AuditTrailType.Changed);
                        auditTrailManager?.Add(auditTrailParams, false, true, true);
                    }
                    await _groupQueries.CreateGroupParamAsync(changedParam);
                }
                else if (!(oldParameter.ParamValue?.Equals(changedParam.ParamValue) ?? false))
                {
                    var paramValueTrail = AuditTrailParameterValuesModel(groupId, "Parameter changed", changedParam, objType, oldParameter, AuditTrailType.Added);
                    if (string.IsNullOrEmpty(reason?.Reason))
                        auditTrailManager?.Add(paramValueTrail, true, false, true);
                    var auditTrailParams = AuditTrailParameterValuesModel(groupId, reason?.Reason, changedParam, objType, oldParameter, AuditTrailType.Changed);
                    auditTrailManager?.Add(auditTrailParams, false, true, true);
                    changedParam.GrpId = groupId;
                    await _groupQueries.UpdateGroupParamAsync(changedParam);
                }
            }
        }

        /// <summary>
        /// Builds a value audit entry whose form depends on the parameter type. Dates and numbers
        /// are parsed so they are recorded as typed values; text, pick-list and unknown types are
        /// recorded as raw strings.
        /// </summary>
        private AuditTrailValuesModel AuditTrailParameterValuesModel(string groupId, string reason, GroupParameter changedParam,
            string objType, GroupParameter oldParameter, AuditTrailType auditTrailType)
        {
            var action = $"Parameter {changedParam.ParamName}";

            AuditTrailValuesModel auditTrailParams = null;
            switch (changedParam.ParamType)
            {
                case "PICKLIST":
                case "TEXT":
                    auditTrailParams = _auditTrailBasicLogic.GetAuditTrailString(groupId, auditTrailType,
                        oldParameter?.ParamValue, changedParam.ParamValue, action, reason, objType);
                    break;

                // Stored date strings are in database time, so the offset is subtracted and the
                // result marked as UTC. This matches the read path in AlignDateTimeParams.
                // Unparsable values are recorded as null.
                case "DATE":
                    DateTime? olderDate = DateTime.TryParse(oldParameter?.ParamValue, out var op)
                        ? DateTime.SpecifyKind(op.AddMinutes(-_applicationContext.ConnectionInfo.TimeZoneInMinutes), DateTimeKind.Utc)
                        : (DateTime?)null;
                    DateTime? changedDate = DateTime.TryParse(changedParam.ParamValue, out var cp)
                        ? DateTime.SpecifyKind(cp.AddMinutes(-_applicationContext.ConnectionInfo.TimeZoneInMinutes), DateTimeKind.Utc)
                        : (DateTime?)null;

                    auditTrailParams = _auditTrailBasicLogic.GetAuditTrailDate(objType, groupId, auditTrailType, olderDate,
                        changedDate, action, reason);
                    break;
                case "NUMBER":
                    // Unparsable numbers are recorded as null; the float helper takes no object
                    // type, so it is set afterwards.
                    double? olderNumber = double.TryParse(oldParameter?.ParamValue, out var op1) ? op1 : (double?)null;
                    double? changedNumber = double.TryParse(changedParam.ParamValue, out var cp1) ? cp1 : (double?)null;
                    auditTrailParams = _auditTrailBasicLogic.GetAuditTrailFloat(groupId, auditTrailType,
                        olderNumber, changedNumber, action, reason);
                    auditTrailParams.ObjectType = objType;
                    break;
                default:
                    auditTrailParams = _auditTrailBasicLogic.GetAuditTrailString(groupId, auditTrailType,
                        oldParameter?.ParamValue, changedParam.ParamValue, action, reason, objType);
                    break;
            }

            return auditTrailParams;
        }

        [Obsolete("Dont use till we delete special fields")]
        private async Task SpecFieldsDelete(string groupId, IEnumerable<string> specFieldsDeleted,
            IAuditTrailManager auditTrailManager, AuditTrailReasonModel updateModelReason)
        {
            if (specFieldsDeleted == null || !specFieldsDeleted.Any()) return;

            await _specialFieldsQueries.GetSpecFieldsAsync(groupId, OBJ_TYPE, null);
            await _specialFieldsQueries.DeleteSpecFieldsAsync(specFieldsDeleted, OBJ_TYPE, groupId);
        }

        /// <summary>
        /// A field is matched to a stored one by field name and form number. Fields with no match
        /// are always saved. Matched fields are saved only when their new non-null value differs,
        /// because a null new value never compares as false. An audit entry with the old and new
        /// values is written for every matched field.
        /// </summary>
        private async Task SpecFieldsChange(string groupId, IEnumerable<SpecFieldModel> specFieldsChange,
            IAuditTrailManager auditTrailManager,
            AuditTrailReasonModel updateModelReason)
        {
            if (specFieldsChange == null || !specFieldsChange.Any()) return;
            var specialFieldsOld = await _specialFieldsQueries.GetSpecFieldsAsync(groupId, OBJ_TYPE, null);
            var specialFieldsModify = new List<SpecFieldModel>();
            foreach (var changedSpecField in specFieldsChange)
            {
                var oldSpecField = specialFieldsOld?.FirstOrDefault(sf =>
                    sf.FieldName == changedSpecField.FieldName && sf.FormNo == changedSpecField.FormNo);
                if (oldSpecField == null)
                {
                    specialFieldsModify.Add(changedSpecField);
                    continue;
                }

                if (changedSpecField.FieldValue?.Equals(oldSpecField.FieldValue) == false)
                    specialFieldsModify.Add(changedSpecField);
                var action = "Special information field " + changedSpecField.FieldPrompt;
                var objType = string.Format(AuditTrailParamsTripleMap, _objTypeAudit, "SIFORM", "ORDERNUMBER|FIELD");
                var auditTrail = _auditTrailBasicLogic.GetAuditTrailString(
                    groupId, AuditTrailType.Changed, oldSpecField?.FieldValue,
                    changedSpecField.FieldValue, action, updateModelReason?.Reason, objType);
                auditTrailManager?.Add(auditTrail, true, false, true);
            }

            // New and changed fields are written in one batch call after all comparisons are done.
            await _specialFieldsQueries.AddOrUpdateBatchSpecFieldsAsync(groupId, OBJ_TYPE, specialFieldsModify);
        }
        #endregion

        public async Task<IEnumerable<string>> GetLogBatchTypes()
        {
            return await _logBatchQueries.GetLogBatchTypes();
        }

        #region PickLists

        /// <summary>
        /// Lists pick-list names whose value contains the search text, ignoring case, starting with
        /// those the batch type's configuration defines. When AllowUnspecifiedParams is "true",
        /// every other stored pick list that matches is appended, and Except keeps names already
        /// listed from appearing twice.
        /// </summary>
        public async Task<IEnumerable<string>> GetBatchesPickListsNames(string logBatchType, string pickListName, int take)
        {
            var result = await GetLogBatchConfiguration(logBatchType);
            var definedPickList = result?.Parameters?
                .Where(pr => pr.Type == Priletor.Online.Common.Utils.EnumExtensions.GetTitle(LogBatchParameterTypeEnum.PickList)
                && (string.IsNullOrEmpty(pickListName)
                || pr.Value.ToUpperInvariant().Contains(pickListName.ToUpperInvariant())))
                .Select(flPr => flPr.Value)
                .ToList();

            if (definedPickList == null)
                definedPickList = new List<string>();

            // bool.Parse accepts only "true" or "false" in any letter case, so any other stored
            // text throws here.
            var isClearText = bool.Parse(result?.AllowUnspecifiedParams ?? "false");
            if (isClearText)
            {
                var allPickLists = await _pickListQueries.GetAllPickListsNames();

                var additionalPickList = allPickLists?.Where(pl => string.IsNullOrEmpty(pickListName)
                || pl.ToUpperInvariant().Contains(pickListName.ToUpperInvariant())).Except(definedPickList);

                if (additionalPickList != null && additionalPickList.Any())
                    definedPickList.AddRange(additionalPickList);
            }
            return definedPickList;
        }

        /// <summary>
        /// A missing pick-list name gives an empty list. A take of zero or less defaults to 10
        /// items.
        /// </summary>
        public async Task<IEnumerable<PickListBatchModel>> GetLogBatchPickListsContent(string plName, string plItem, int take)
        {
            if (string.IsNullOrEmpty(plName))
            {
                return new List<PickListBatchModel>();
            }

            var items = await _pickListQueries.GetLogBatchPickLists(plName, plItem);
            take = take > 0 ? take : 10;
            return items.Take(take);
        }

        #endregion

        /// <summary>
        /// Loads the batch type's configuration as XML and deserialises it. The default group type
        /// tells the query to use its default lookup, an empty type throws, and an empty result
        /// gives a blank configuration.
        /// </summary>
        public async Task<LogBatchConfigModel> GetLogBatchConfiguration(string logBatchType)
        {
            if (string.IsNullOrEmpty(logBatchType))
            {
                throw new ArgumentException("Type of logbatch cant be empty");
            }
            var isDefault = logBatchType.Equals(DefaultBatchGrp);
            var res = await _logBatchQueries.GetLogBatchConfiguration(logBatchType, isDefault);
            if (string.IsNullOrEmpty(res))
            {
                return new LogBatchConfigModel();
            }
            using (TextReader reader = new StringReader(res))
            {
                var serializer = new XmlSerializer(typeof(LogBatchConfigModel));
                return (LogBatchConfigModel)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Resolves the configuration through the stored batch's group type; an unknown id gives a
        /// blank configuration.
        /// </summary>
        public async Task<LogBatchConfigModel> GetLogBatchConfigurationById(string groupId)
        {
            var result = new LogBatchConfigModel();
            var logBatch = await _logBatchQueries.GetAsync(groupId);
            if (logBatch != null)
            {
                result = await GetLogBatchConfiguration(logBatch.GrpType);
            }

            return result;
        }

        public async Task<PageResponse<SampleCoreModel>> GetLogBatchSamples(
            PageRequest<SampleCoreFilterModel> requestModel
        )
        {
            var resultItems = await _logBatchQueries.GetLogBatchSamples(requestModel);
            // Paging fields are copied into a plain request for the response, and the total is
            // read from the first row as in Search.
            var pageResult = new PageResponse<SampleCoreModel>(new PageRequest
            {
                SortOrder = requestModel.SortOrder,
                SortField = requestModel.SortField,
                Take = requestModel.Take,
                Skip = requestModel.Skip
            })
            {
                PageItems = resultItems,
                TotalCount = resultItems?.FirstOrDefault()?.Total ?? 0
            };
            return pageResult;
        }

        /// <summary>
        /// Reads the last issued batch number and the name format, builds the next id using the
        /// connection's time-zone offset, and stores it back. Both steps run in one transaction so
        /// the read and the update commit together.
        /// </summary>
        public async Task<string> GenerateNextLogBatchId()
        {
            var logBatchNumber = "";
            var transactionOptions = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = new TimeSpan(0, 30, 0)
            };
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions,
                    TransactionScopeAsyncFlowOption.Enabled))
            {
                // The option rows are told apart by option name; a missing option is passed to the
                // generator as an empty string.
                var lbNumbersAndFormats = await _logBatchQueries.GetLastLogBatchNumberAndFormat();
                var batchNumber = lbNumbersAndFormats.Where(x => x.SYSMGROPT == "LOGBATCHIDFORMAT").FirstOrDefault();
                var BatchFormat = lbNumbersAndFormats.Where(x => x.SYSMGROPT == "LOGINBATCHNAME").FirstOrDefault();

                var lbNumber = batchNumber == null ? "" : batchNumber.SYSMGRVAL;
                var lbFormat = BatchFormat == null ? "" : BatchFormat.SYSMGRVAL;
                var offset = _applicationContext.ConnectionInfo.TimeZoneInMinutes;
                var lbGenerator = new LogBatchNumberGenerator(offset);
                logBatchNumber = lbGenerator.GenerateNewLogBatchNumber(lbNumber, lbFormat);
                await _logBatchQueries.UpdateLogBatchNumberAsync(logBatchNumber);
                transactionScope.Complete();
            }

            return logBatchNumber;
        }
    }
}
