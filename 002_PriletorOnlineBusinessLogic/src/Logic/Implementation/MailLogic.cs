/*
 * Manages the mail recipient lists attached to objects. It reads them through IMailQueries,
 * filters and pages them in memory, and saves or removes them while recording audit trail entries.
 * Each save or remove path builds one Added and one Deleted audit entry per recipient, then hands
 * the write to the query layer. The async methods pass entries to an IAuditTrailManager and run
 * their queries at once. The Apply* methods instead queue scripts on a caller-supplied QBulk and
 * log to an IAuditTrailLog, so nothing is written until the caller runs that bulk.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.WebAPI.Extensions;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class MailLogic : IMailLogic
    {
        private readonly IMailQueries _mailQueries;

        private const string AuditTrailParamsMap = "{0}|{1}";
        /// <summary>
        /// Builds the audit parameter string "entity|MAILREFERENCE|OBJECTNUMBER" used by every save
        /// and remove path below.
        /// </summary>
        private const string AuditTrailParamsTripleMap = "{0}|{1}|{2}";
        private const string LabObjMailListMailProp = "LabObjMailListMailProp";

        private readonly IAuditTrailBasicLogic _auditTrailBasicLogic;

        public MailLogic(IMailQueries mailQueries, IAuditTrailBasicLogic auditTrailBasicLogic)
        {
            _mailQueries = mailQueries;
            _auditTrailBasicLogic = auditTrailBasicLogic;
        }

        public async Task<IEnumerable<MailModel>> GetAsync(string id, string objType)
        {
            return await _mailQueries.GetAsync(id, objType);
        }

        public async Task<PageResponse<IDictionary<string, object>>> GetMailsAsync(PageRequest<MailRequestModel> requestModel)
        {
            var entityType = string.Empty;
            // ObjectType is upper-cased only for matching, so "sample" or "LogBatch" hit the
            // cases. A null request, filter or type falls to default and yields "". Any other
            // value is passed on unchanged, without upper-casing.
            switch (requestModel?.Filter?.ObjectType?.ToUpper())
            {
                case "SAMPLE":
                    entityType = EntityType.Sample.GetTitle().ToUpper();
                    break;
                case "LOGBATCH":
                    entityType = EntityType.LogBatch.GetTitle2();
                    break;
                default:
                    entityType = requestModel?.Filter?.ObjectType ?? "";
                    break;
            }

            // The query returns every matching row; exclusion, inclusion and paging are all done
            // here in memory afterwards.
            var mails = await _mailQueries.GetMailsAsync(entityType,  requestModel);

            // The two comparers are built with different key lists. Exclusion matches on
            // mlreference and objnumb, while inclusion matches on mlreferenceSaved plus objnumb,
            // objid and objtype.
            var comparer = new MailListEqualityComparer(new List<string>
            {
                "mlreference", "objnumb"
            });

            var comparerIncluded = new MailListEqualityComparer(new List<string>
            {
                "mlreferenceSaved", "objnumb", "objid", "objtype"
            });

            var excluded = requestModel.Filter?.ExcludedMails;
            var included = requestModel.Filter?.IncludedMails;

            var appenderOfExcludedEmails = AppenderOfFilteredEmails(excluded);
            var appenderOfIncludedEmails = AppenderOfFilteredEmails(included);

            // An empty exclusion list skips this filter, so all rows are kept.
            if (appenderOfExcludedEmails != null && appenderOfExcludedEmails.Any())
            {
                mails = mails?.Where(ml => !appenderOfExcludedEmails.Any(ex => comparer.IsEqual(ex, ml)));
            }

            // Inclusion runs after exclusion, so a mail listed both as excluded and as included is
            // dropped. When the list is non-empty, only rows matching some included entry survive.
            if (appenderOfIncludedEmails != null && appenderOfIncludedEmails.Any())
            {
                mails = mails?.Where(mlF => appenderOfIncludedEmails.Any(ex => comparerIncluded.IsEqual(ex, mlF)));
            }

            // The count is taken after filtering but before Skip/Take, so TotalCount is the full
            // filtered size. For example, 25 matches with Skip 10 and Take 10 give items 11 to 20
            // and TotalCount 25. A null result gives 0.
            int? count = mails?.Count();

            mails = mails?.Skip(requestModel.Skip).Take(requestModel.Take);
            
            return new PageResponse<IDictionary<string, object>>(requestModel)
            {
                PageItems = mails,
                TotalCount = count ?? 0
            };
        }

        /// <summary>
        /// Turns the request's mail models into dictionaries keyed like the query rows so the
        /// comparers can match them. Null or empty input returns an empty list, never null.
        /// </summary>
        private static List<IDictionary<string, object>> AppenderOfFilteredEmails(
            IEnumerable<MailBasicModel> mails)
        {
            var mailList = new List<IDictionary<string, object>>();
            if (mails != null && mails.Any())
            {
                foreach (var mail in mails)
                {
                    mailList.Add(new Dictionary<string, object>
                    {
                        { "objid", mail.ObjectId },
                        { "objtype", mail.ObjectType },
                        { "mlreference", mail.MlReference },
                        { "mlreferenceSaved", mail.MlReferenceSaved },
                        { "objnumb", mail.ObjNumb }
                    });
                }
            }

            return mailList;
        }

        public async Task<PageResponse<MailRefs>> GetMailRefsAsync(PageRequest<MailRefsFilter> filter)
        {
            return await _mailQueries.GetMailsRefsAsync(filter);
        }

        public async Task<PageResponse<IDictionary<string, object>>> ByRefsGetMailsAsync(PageRequest<MailRequestModel> requestModel)
        {
            // A null or empty reference list is rejected before any query runs.
            if (requestModel.Filter.MlReferencesList == null || !requestModel.Filter.MlReferencesList.Any())
            {
                throw new ArgumentException("Reference list cant be empty");
            }
            return await _mailQueries.GetMailsByRefsAsync(requestModel);
        }

        public async Task SaveMailListAsync(IEnumerable<MailModel> mailList, IAuditTrailManager auditTrailManager,
            string objectType, string objectId, AuditTrailReasonModel modelReason)
        {
            // For a mail with MlReference "R1" and ObjNumb 2, both entries carry the new value
            // "R1-2" and no old value. Only the Added entry uses the caller's reason; the Deleted
            // entry gets fixed text. An objectType of "group" in any case selects the LogBatch
            // title, and any other type selects the upper-cased Sample title.
            foreach (var mail in mailList)
            {
                const string tableNameForPropertyColumn = "Report recipient";
                var auditTrailParams = string.Format(AuditTrailParamsTripleMap, objectType.Equals("group", StringComparison.InvariantCultureIgnoreCase) ? EntityType.LogBatch.GetTitle3() : EntityType.Sample.GetTitle().ToUpper(),"MAILREFERENCE", "OBJECTNUMBER");
                var addedLogModel = _auditTrailBasicLogic.GetAuditTrailString(objectId,
                    AuditTrailType.Added, null, $"{mail.MlReference}-{mail.ObjNumb}", tableNameForPropertyColumn, modelReason?.Reason, auditTrailParams);
                var deletedLogModel = _auditTrailBasicLogic.GetAuditTrailString(objectId,
                    AuditTrailType.Deleted, null, $"{mail.MlReference}-{mail.ObjNumb}", tableNameForPropertyColumn, "Report recipient added", auditTrailParams);
                // A null manager skips auditing but the save still runs. The flag pairs passed for
                // the two entries are opposite.
                auditTrailManager?.Add(addedLogModel, false, true);
                auditTrailManager?.Add(deletedLogModel, true, false);
            }
            await _mailQueries.SaveMailListAsync(mailList, objectType, objectId);
        }

        private void ApplySaveMailListScript(QBulk qBulk, IEnumerable<MailModel> mailList, IEnumerable<Dictionary<string, object>> namedMailList,
            IAuditTrailLog auditTrailLog, string objectType, string objectId, string reason)
        {
            foreach (var mail in mailList)
            {
                const string tableNameForPropertyColumn = "Report recipient";
                var auditTrailParams = string.Format(AuditTrailParamsTripleMap, objectType.Equals("group", StringComparison.InvariantCultureIgnoreCase) ? EntityType.LogBatch.GetTitle3() : EntityType.Sample.GetTitle().ToUpper(),"MAILREFERENCE", "OBJECTNUMBER");
                var addedLogModel = _auditTrailBasicLogic.GetAuditTrailString(objectId,
                    AuditTrailType.Added, null, $"{mail.MlReference}-{mail.ObjNumb}", tableNameForPropertyColumn, reason, auditTrailParams);
                var deletedLogModel = _auditTrailBasicLogic.GetAuditTrailString(objectId,
                    AuditTrailType.Deleted, null, $"{mail.MlReference}-{mail.ObjNumb}", tableNameForPropertyColumn, "Report recipient added", auditTrailParams);
                // Unlike the async path, the Deleted entry is logged only when no reason is given,
                // while the Added entry is always logged. The script is only queued on qBulk, not
                // executed.
                if (string.IsNullOrEmpty(reason))
                {
                    auditTrailLog.Add(deletedLogModel, true, false);
                }
                auditTrailLog.Add(addedLogModel, false, true);
            }
            _mailQueries.ApplySaveMailListScript(qBulk, mailList, objectType, objectId, namedMailList);
        }

        public async Task RemoveMailListAsync(IEnumerable<MailBasicModel> mailList, IAuditTrailManager auditTrailManager, 
            string objectType, string objectId, AuditTrailReasonModel modelReason)
        {
            foreach (var mail in mailList)
            {
                const string tableNameForPropertyColumn = "Report recipient";
                var auditTrailParams = string.Format(AuditTrailParamsTripleMap, objectType.Equals("group", StringComparison.InvariantCultureIgnoreCase) ? EntityType.LogBatch.GetTitle3() : EntityType.Sample.GetTitle().ToUpper(),"MAILREFERENCE", "OBJECTNUMBER");
                // Mirrors the save path with the values swapped. "ref-numb" is the old value and
                // the new value is null, marking the recipient as removed.
                var addedLogModel = _auditTrailBasicLogic.GetAuditTrailString(objectId, AuditTrailType.Added,
                    $"{mail.MlReference}-{mail.ObjNumb}", null, tableNameForPropertyColumn, modelReason?.Reason, auditTrailParams);
                var deletedLogModel = _auditTrailBasicLogic.GetAuditTrailString(objectId, AuditTrailType.Deleted, 
                    $"{mail.MlReference}-{mail.ObjNumb}", null, tableNameForPropertyColumn, "Report recipient deleted", auditTrailParams);
                // The manager is not null-checked here, unlike in SaveMailListAsync.
                auditTrailManager.Add(deletedLogModel, true, false);
                auditTrailManager.Add(addedLogModel, false, true);
            }

            await _mailQueries.RemoveMailListAsync(mailList);
        }

        /// <summary>
        /// Queues the removal on qBulk and logs to auditTrailLog. As in the save script path, the
        /// Deleted entry is added only when reason is empty.
        /// </summary>
        private void ApplyRemoveMailListScript(QBulk qBulk, IEnumerable<MailBasicModel> mailList,
            IAuditTrailLog auditTrailLog, string objectType, string objectId, string reason)
        {
            foreach (var mail in mailList)
            {
                const string tableNameForPropertyColumn = "Report recipient";
                var auditTrailParams = string.Format(AuditTrailParamsTripleMap, objectType.Equals("group", StringComparison.InvariantCultureIgnoreCase) ? EntityType.LogBatch.GetTitle3() : EntityType.Sample.GetTitle().ToUpper(),"MAILREFERENCE", "OBJECTNUMBER");
                var addedLogModel = _auditTrailBasicLogic.GetAuditTrailString(objectId, AuditTrailType.Added,
                    $"{mail.MlReference}-{mail.ObjNumb}", null, tableNameForPropertyColumn, reason, auditTrailParams);
                var deletedLogModel = _auditTrailBasicLogic.GetAuditTrailString(objectId, AuditTrailType.Deleted,
                    $"{mail.MlReference}-{mail.ObjNumb}", null, tableNameForPropertyColumn, "Report recipient deleted", auditTrailParams);
                if (string.IsNullOrEmpty(reason))
                {
                    auditTrailLog.Add(deletedLogModel, true, false);
                }
                auditTrailLog.Add(addedLogModel, false, true);
            }
            _mailQueries.ApplyRemoveMailListScript(qBulk, mailList);
        }

        public async Task MailListChanges(string objectId, string entityType, MailListsDiffModel model, IAuditTrailManager auditTrailManager, AuditTrailReasonModel modelReason)
        {
            // Removals run before additions so a recipient in both lists ends up present. A null
            // Removed list counts as empty; a null Added list fails in the foreach.
            await RemoveMailListAsync(model?.Removed ?? Enumerable.Empty<MailBasicModel>(), auditTrailManager, entityType, objectId, modelReason);
            await SaveMailListAsync(model?.Added, auditTrailManager, entityType, objectId, modelReason);
        }

        public async Task ApplyMailListUpdateScript(QBulk qBulk, string objectId, string entityType, MailListsDiffModel model,
            IAuditTrailLog auditTrailLog, string reason)
        {
            // A removed recipient with the same MlReference and ObjNumb as an added one is
            // skipped, so re-adding an entry in the same diff does not delete it. A null Removed
            // list becomes empty.
            ApplyRemoveMailListScript(qBulk, model?.Removed?.Where(removed => model.Added?.Any(added =>
                removed.MlReference == added.MlReference && removed.ObjNumb == added.ObjNumb) != true) ?? Enumerable.Empty<MailBasicModel>(),
                auditTrailLog, entityType, objectId, reason);
            // Reads the recipients already stored for the object, with the entity type
            // upper-cased, so additions can be checked against them.
            var existedEmail = await _mailQueries.GetAsync(objectId, entityType.ToUpper());
            // Only additions not already stored are scripted. Together with the removal filter
            // above, a recipient in both lists that already exists is left untouched and gets no
            // audit entries.
            var filterForApply = model.Added.Where(mdlAdded =>
                !existedEmail.Any(existed =>
                    mdlAdded.MlReference == existed.MlReference && mdlAdded.ObjNumb == existed.ObjNumb));
            // The named mail list is fetched once and passed through to the query layer's save
            // script.
            var namedMailList = await _mailQueries.GetNamedMailList();
            ApplySaveMailListScript(qBulk, filterForApply, namedMailList, auditTrailLog, entityType, objectId, reason);
        }

        public void ApplyMailListInsertScript(QBulk qBulk, string objectId, string entityType, MailListsDiffModel model,
            IEnumerable<Dictionary<string, object>> namedMailList, IAuditTrailLog auditTrailLog, string reason)
        {
            // Unlike the update path, this performs no removals and no check against stored
            // recipients, so every entry in Added is scripted and audited.
            ApplySaveMailListScript(qBulk, model.Added, namedMailList, auditTrailLog, entityType, objectId, reason);
        }

        public Task<IDictionary<string, string>> GetTableColumnNames()
        {
            // Returns the query layer's task directly without awaiting it. The column list is
            // passed as given, with "hsec" in both lower and upper case.
            return _mailQueries.GetTableColumnNames("LABOBJMAILLIST",
                new List<string> { "hsec", "HSEC", "OBJID", "OBJTYPE", "OBJNUMB" });
        }
    }
}
