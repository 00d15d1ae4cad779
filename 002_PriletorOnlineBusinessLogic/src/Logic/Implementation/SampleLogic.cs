/*
 * Serves the sample explorer and the sample edit and delete flows. Searches and groupings go
 * through a details tile that the tile factory picks by name, and field descriptions for the
 * "explorer" page are loaded first. Sample inserts and updates do not run SQL themselves; they
 * append scripts to a shared QBulk and its parameters, and queue audit records for the caller to
 * save. The status history turns state-change rows into timed, merged periods with percentages.
 * Sample numbers are reserved from a stored counter and formatted as two letters plus five digits.
 * Deletion and department changes check access rights per sample, then write audit trails through
 * managers made by the audit factory.
 */
using Dapper;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Tiles;
using Priletor.Online.BusinessLogic.Models;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Tiles.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.CollectionGroups;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.SampleModels;
using Priletor.Online.Models.Tiles;
using Priletor.Online.SIMC.Models;
using Priletor.Online.SIMCProxy;
using CalroTec;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// Holds no mutable state of its own; every field is an injected dependency, so one instance
    /// can serve concurrent calls as far as those dependencies allow.
    /// </summary>
    public class SampleLogic : ISampleLogic
    {
        private readonly ITileFactory tileFactory;
        private readonly ISampleRepository sampleRepository;
        private readonly ILastViewedRepository lastViewedRepository;
        private readonly ITopViewedRepository topViewedRepository;
        private readonly IFieldRepository fieldRepository;
        private readonly IFieldValueQueries fieldValueQueries;
        private readonly ISampleQueries sampleQueries;
        private readonly ILabObjCommentsQueries commentQueries;
        private readonly IResultQueries resultQueries;
        private readonly ISpecialFieldsQueries specialFieldsQueries;
        private readonly IUserFieldsQueries userFieldsQueries;
        private readonly IAnalysisQueries analysisQueries;
        private readonly IQaqcBatchQueries qaqcBatchQueries;
        private readonly Priletor.Online.Common.Utils.IApplicationContext applicationContext;
        private readonly IChecksumGenerator checksumGenerator;
        private readonly ISystemManagerQueries _systemManagerQueries;
        private readonly IAccessRightLogic _accessRightLogic;
        private readonly ILocationListQueries _locationListQueries;
        private readonly IAuditTrailManagerFactory _auditTrailManagerFactory;
        private readonly IPageRepository _pageRepository;
        private readonly ISettingLogic _settingLogic;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly ICollectionGroupQueries _collectionGroupQueries;
        private readonly IAuditTrailLogic _auditTrailLogic;
        private readonly IFileLogic _fileLogic;
        private readonly IMailLogic _mailLogic;
        private readonly IConfigurationLogic _configurationLogic;
        private readonly IUserProfileLogic _userProfileLogic;
        private readonly IFieldQueries _fieldQueries;
        private readonly IPrivilegeLogic _privilegeLogic;
        private readonly IPSScheduleLogic _psScheduleLogic;
        private readonly IDateCalculationManager<EditModel, EditSampleModel, EditAnalysisModel, EditResultModel, EditSpecModel> _dateCalculationManager;
        private readonly IStateMasterQueries _stateMasterQueries;

        /// <summary>
        /// Only stores each dependency in its field; nothing is checked or called here.
        /// </summary>
        public SampleLogic(ITileFactory tileFactory, ISampleRepository sampleRepository, ILastViewedRepository lastViewedRepository, ITopViewedRepository topViewedRepository, IFieldRepository fieldRepository, IFieldValueQueries fieldValueQueries, ISampleQueries sampleQueries, ILabObjCommentsQueries commentQueries, IResultQueries resultQueries, ISpecialFieldsQueries specialFieldsQueries, IUserFieldsQueries userFieldsQueries, IAnalysisQueries analysisQueries, IQaqcBatchQueries qaqcBatchQueries, Priletor.Online.Common.Utils.IApplicationContext applicationContext, IChecksumGenerator checksumGenerator, ISystemManagerQueries systemManagerQueries, IAccessRightLogic accessRightLogic, ILocationListQueries locationListQueries, IAuditTrailManagerFactory auditTrailManagerFactory, IPageRepository pageRepository, ISettingLogic settingLogic, IAuditTrailQueries auditTrailQueries, ICollectionGroupQueries collectionGroupQueries, IAuditTrailLogic auditTrailLogic, IFileLogic fileLogic, IMailLogic mailLogic, IConfigurationLogic configurationLogic, IUserProfileLogic userProfileLogic, IFieldQueries fieldQueries, IPrivilegeLogic privilegeLogic, IPSScheduleLogic psScheduleLogic, IDateCalculationManager<EditModel, EditSampleModel, EditAnalysisModel, EditResultModel, EditSpecModel> dateCalculationManager, IStateMasterQueries stateMasterQueries)
        {
            this.tileFactory = tileFactory;
            this.sampleRepository = sampleRepository;
            this.lastViewedRepository = lastViewedRepository;
            this.topViewedRepository = topViewedRepository;
            this.fieldRepository = fieldRepository;
            this.fieldValueQueries = fieldValueQueries;
            this.sampleQueries = sampleQueries;
            this.commentQueries = commentQueries;
            this.resultQueries = resultQueries;
            this.specialFieldsQueries = specialFieldsQueries;
            this.userFieldsQueries = userFieldsQueries;
            this.analysisQueries = analysisQueries;
            this.qaqcBatchQueries = qaqcBatchQueries;
            this.applicationContext = applicationContext;
            this.checksumGenerator = checksumGenerator;
            _systemManagerQueries = systemManagerQueries;
            _accessRightLogic = accessRightLogic;
            _locationListQueries = locationListQueries;
            _auditTrailManagerFactory = auditTrailManagerFactory;
            _pageRepository = pageRepository;
            _settingLogic = settingLogic;
            _auditTrailQueries = auditTrailQueries;
            _collectionGroupQueries = collectionGroupQueries;
            _auditTrailLogic = auditTrailLogic;
            _fileLogic = fileLogic;
            _mailLogic = mailLogic;
            _configurationLogic = configurationLogic;
            _userProfileLogic = userProfileLogic;
            _fieldQueries = fieldQueries;
            _privilegeLogic = privilegeLogic;
            _psScheduleLogic = psScheduleLogic;
            _dateCalculationManager = dateCalculationManager;
            _stateMasterQueries = stateMasterQueries;
        }

        /// <summary>
        /// Returns one page of explorer rows as column-to-value dictionaries, with the total row
        /// count taken from the "Total" column of the first row.
        /// </summary>
        public async Task<PageResponse<IDictionary<string, object>>> SearchDatamartAsync(PageRequest<SampleFilter> request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The two view-history tile names also switch on a flag in the filter, which changes
            // the caller's request object before the tile reads it.
            if (request.Filter?.Tile?.Name != null)
            {
                if (request.Filter.Tile.Name.Equals("topViewedSamples", StringComparison.InvariantCultureIgnoreCase))
                {
                    request.Filter.ShowTopViewed = true;
                }
                else if (request.Filter.Tile.Name.Equals("lastViewedSamples", StringComparison.InvariantCultureIgnoreCase))
                {
                    request.Filter.ShowLastViewed = true;
                }
            }

            var fields = await _fieldQueries.GetPageFieldDescriptions("explorer");
            // The tile name is passed as it came in, so "topViewedSamples" resolves to the
            // "topViewedSamplesDetails" tile with ShowTopViewed already set.
            var details = await GetDetailsTile(request.Filter?.Tile?.Name, request, fields).GetDatamartAsync(cancellationToken);

            // Only the first row is read for "Total", which assumes every row carries the same
            // total; an empty page or a row without that key yields 0.
            var totalCount = details.FirstOrDefault()?.ContainsKey("Total") ?? false ? details.FirstOrDefault()["Total"] : 0;
            return new PageResponse<IDictionary<string, object>>(request)
            {
                TotalCount = totalCount is decimal decimalTotal ? (int)decimalTotal : (int)totalCount,
                PageItems = details
            };
        }

        /// <summary>
        /// Groups the matching samples by the given field through the same tile choice as the
        /// search, then fills in collection counts for the group of samples with no collection
        /// group.
        /// </summary>
        public async Task<PageResponse<SampleGroupModel>> GetSampleGroupsAsync(string groupBy, PageRequest<SampleFilter> request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var fields = await _fieldQueries.GetPageFieldDescriptions("explorer");
            // The fields list is passed so the tile can resolve groupBy and filter columns against
            // the explorer page's field descriptions.
            var sampleGroupModels = await GetDetailsTile(request.Filter?.Tile?.Name, request, fields).GetSampleGroupsAsync(groupBy, cancellationToken);

            // Materialized once so the enrichment below edits the same objects that are returned
            // in the page.
            var data = sampleGroupModels.ToList();

            await EnrichUngroupedSamplesInfo(data);

            return new PageResponse<SampleGroupModel>(request)
            {
                TotalCount = data.FirstOrDefault()?.Total ?? 0,
                PageItems = data
            };
        }

        /// <summary>
        /// Only the first group without a CollectionGroupId is updated, and only when the query
        /// returns data; other groups keep whatever counts the tile produced.
        /// </summary>
        private async Task EnrichUngroupedSamplesInfo(List<SampleGroupModel> groups)
        {
            var sampleUngroupedGroup = groups?.FirstOrDefault(x => !x.CollectionGroupId.HasValue);
            if (sampleUngroupedGroup != null)
            {
                var ungroupedSamplesInfo = await _collectionGroupQueries.GetUngroupedSamplesInfo();
                if (ungroupedSamplesInfo != null)
                {
                    sampleUngroupedGroup.CollectionGroupCollectedSamples = ungroupedSamplesInfo.CollectedSamples;
                    sampleUngroupedGroup.CollectionGroupPendingSamples = ungroupedSamplesInfo.PendingSamples;
                    sampleUngroupedGroup.CollectionGroupNotCollectedSamples = ungroupedSamplesInfo.NotCollectedSamples;
                }
            }
        }

        /// <summary>
        /// Picks the tile by rule: a given name maps to name + "Details" and must exist, or a
        /// LogicValidationException is thrown; without a name, filters that include user fields get
        /// "DefaultExplorerDetails" and all others get "DefaultDetails".
        /// </summary>
        private IDetailsTile GetDetailsTile(string tileName, PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields = null)
        {
            IDetailsTile details = null;
            if (tileName != null)
            {
                details = tileFactory.GetDetailsTile(tileName + "Details", request, fields);

                if (details == null)
                {
                    throw new LogicValidationException("Tile " + tileName + " not found.");
                }
            }
            else if (request?.Filter?.UserFieldsIncluded == true)
            {
                details = tileFactory.GetDetailsTile("DefaultExplorerDetails", request, fields);
            }
            else
            {
                details = tileFactory.GetDetailsTile("DefaultDetails", request, fields);
            }

            return details;
        }

        /// <summary>
        /// Loads one sample and, when it exists, records the view in both the last-viewed and
        /// top-viewed lists under the sample's owner values; a missing sample returns null and
        /// records nothing.
        /// </summary>
        public async Task<SampleOutputModel> GetByIdAsync(string sampNo)
        {
            var sample = await sampleQueries.GetAsync(sampNo);

            if (sample != null)
            {
                await lastViewedRepository.UpdateOrInsertLastViewedSampleAsync(null, sample.SampNo, EntityType.Sample.GetTitle(), sample.Owner, sample.SReadOwner);
                await topViewedRepository.UpdateOrInsertTopViewedSampleAsync(null, sample.SampNo, sample.Owner, sample.SReadOwner);
            }

            return sample;
        }

        /// <summary>
        /// Returns the identifiers of the QC batches the sample belongs to; the flag passed is
        /// forwarded unchanged.
        /// </summary>
        public async Task<IEnumerable<string>> GetQaQcBatchesByIdAsync(string sampNo)
        {
            return await qaqcBatchQueries.GetSampleBatches(sampNo, true);
        }

        /// <summary>
        /// Lists distinct values of one explorer field for a page; the total comes from the Total
        /// carried on the first item, or 0 when none come back.
        /// </summary>
        public async Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValueFilter> request)
        {
            var fields = await fieldValueQueries.GetDistinct(field, request.Skip, request.Take, request.Filter, CustomizablePage.Explorer);

            return new PageResponse<IdValueModel>(request)
            {
                PageItems = fields,
                TotalCount = fields.Any() ? fields.First().Total : 0
            };
        }

        /// <summary>
        /// Same shape as the overload above, but the values come from the intersection query driven
        /// by a multi-field filter.
        /// </summary>
        public async Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValuesFilter> request)
        {
            var fields = await fieldValueQueries.GetIntersection(field, request.Skip, request.Take, request.Filter, CustomizablePage.Explorer);

            return new PageResponse<IdValueModel>(request)
            {
                PageItems = fields,
                TotalCount = fields.Any() ? fields.First().Total : 0
            };
        }

        /// <summary>
        /// The save models key their sample fields by query alias, so the insert and update
        /// scripts map from that name to the column.
        /// </summary>
        private static readonly FieldMapping<SampleField> QueryAliasMapper = new FieldMapping<SampleField>(FieldMapType.QueryAlias, FieldMapType.ColumnName, SampleMapping.Map);

        /// <summary>
        /// Appends the scripts that create a new sample to qBulk in a fixed order: the sample row,
        /// its collection group link, its first comment, special fields and user fields; it then
        /// queues an "added" audit record. Nothing runs until the caller executes the bulk.
        /// </summary>
        public void ApplyInsertScript(QBulk qBulk, DynamicParameters dynamicParameters, LoginSampleModel model, IAuditTrailLog auditTrailLog, bool isOracle)
        {
            var sql = SampleQueryGenerator.GenerateInsertScript(dynamicParameters, model.SampleFields, false, applicationContext.Hsec, applicationContext.UserName, applicationContext.ConnectionInfo.IsOracle, applicationContext.ConnectionInfo.TimeZoneInMinutes, QueryAliasMapper);
            qBulk.Add(sql);

            // The group link is added right after the sample row so it follows the insert when the
            // bulk runs in order.
            if (model.CollectionGroupId != null)
            {
                 qBulk.Add(_collectionGroupQueries.GenerateAddSampleToGroupScript(qBulk.DynamicParameters, model.SampleId, model.CollectionGroupId.Value, true));
            }

            // The comment travels inside SampleFields under the comment's query alias and is saved
            // as comment number 1 in the separate comment table.
            if (model.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Comment].QueryAlias))
            {
                var comment = (string)model.SampleFields[SampleMapping.Map[SampleField.Comment].QueryAlias];
                sql = commentQueries.GenerateSaveCommentScript(dynamicParameters, new LabObjCommentModel
                {
                    ObjectType = "SAMPLE",
                    ObjectId = model.SampleId,
                    CommentText = comment,
                    CommentNumber = 1
                });
                qBulk.Add(sql);
            }

            if (model.SpecialFields != null && model.SpecialFields.Any())
            {
                specialFieldsQueries.ApplyInsertScript(qBulk, dynamicParameters, model.SampleId, "SAMPLE", model.SpecialFields);
            }

            if (model.UserFields != null && model.UserFields.Count > 0)
            {
                // Incoming user fields are keyed by field name and are renamed to column names
                // here; keys without a matching description are dropped by the join, and a
                // duplicate column name would make ToDictionary throw.
                var userFieldsDictionary = model.UserFields.Join(model.UserFieldDescriptions, uf => uf.Key, d => d.FieldName, (uf, d) => new
                {
                    FieldName = d.ColumnName,
                    Value = uf.Value == null && (EnumUtils.TryGetByTitle(d.DataType, out ColumnType columnType) && (columnType == ColumnType.Date || columnType == ColumnType.Datetime))
                        ? ConfigurationConstants.ReportUserFieldDefaultDate
                        : uf.Value
                }).ToDictionary(x => x.FieldName, x => x.Value);

                sql = UserFieldsQueryGenerator.GenerateSaveScript(qBulk.DynamicParameters, model.SampleId, userFieldsDictionary, applicationContext.Hsec, isOracle, true);
                qBulk.Add(sql);
            }

            // The sample number is passed both as the key and as the new value of the "Sample
            // number" property.
            var sampleAddedAuditTrails = _auditTrailLogic.GetAuditTrailString(model.SampleId, AuditTrailType.Added, string.Empty, model.SampleId, "Sample number", "Sample added", ExplorerTable.Sample.GetTitle());
            auditTrailLog.Add(sampleAddedAuditTrails, true, false, true);
        }

        /// <summary>
        /// Appends the scripts that update an existing sample to qBulk and queues matching audit
        /// records, comparing the model with model.Origin for old values. Origin must be set, and
        /// Origin.SpecFields and Origin.UserFields must be non-null when special or user fields are
        /// sent.
        /// </summary>
        public void ApplyUpdateScript<TAnl, TRes, TSpec>(QBulk qBulk, DynamicParameters dynamicParameters, TotalSampleModel<TAnl, TRes, TSpec> model, IAuditTrailLog auditTrailLog, bool isOracle, string reason) 
            where TAnl : TotalAnalysisModel<TRes, TSpec>
            where TRes : TotalResultModel<TSpec>
            where TSpec : TotalSpecModel
        {
            // A non-null CollectionGroupId always triggers a move script, even when it equals the
            // original group.
            if (model.CollectionGroupId != null)
            {
                // Group names for the audit are looked up first among the user's own groups, then
                // among public ones; an id found in neither gives a null name.
                var oldGroup = model.OwnCollectionGroups.FirstOrDefault(cg => cg.Id == model.Origin.CollectionGroupId) ?? model.PublicCollectionGroups.FirstOrDefault(cg => cg.Id == model.Origin.CollectionGroupId);
                var newGroup = model.OwnCollectionGroups.FirstOrDefault(cg => cg.Id == model.CollectionGroupId) ?? model.PublicCollectionGroups.FirstOrDefault(cg => cg.Id == model.CollectionGroupId);

                qBulk.Add(_collectionGroupQueries.GenerateMoveSampleToGroupScript(qBulk.DynamicParameters, model.SampleId, model.CollectionGroupId.Value));

                var auditTrail = _auditTrailLogic.GetBasicAuditTrail("SAMPLE", model.SampleId, AuditTrailType.Added, "Changed collection group").AddStringValues(oldGroup?.Name, newGroup?.Name, "Collection group");
                auditTrailLog.Add(auditTrail, true, false, true);
            }

            // The update script maps query aliases to column names through the shared mapper, so
            // only aliases in SampleMapping can be written.
            var sql = SampleQueryGenerator.GenerateUpdateScript(dynamicParameters, model.SampleId, model.SampleFields, applicationContext.Hsec, applicationContext.UserName, applicationContext.ConnectionInfo.IsOracle, applicationContext.ConnectionInfo.TimeZoneInMinutes, QueryAliasMapper);
            qBulk.Add(sql);

            // Audit records for the sample's own fields come from comparing the whole model,
            // separately from the special and user field audits below.
            foreach (var trail in _auditTrailLogic.GetAuditTrailModels(model))
            {
                auditTrailLog.Add(trail, true, false, true);
            }

            // As on insert, a comment alias in SampleFields saves the text as comment number 1.
            if (model.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Comment].QueryAlias))
            {
                var originComment = (string)model.Origin.SampleFields[SampleMapping.Map[SampleField.Comment].QueryAlias];
                var comment = (string)model.SampleFields[SampleMapping.Map[SampleField.Comment].QueryAlias];
                sql = commentQueries.GenerateSaveCommentScript(dynamicParameters, new LabObjCommentModel
                {
                    ObjectType = "SAMPLE",
                    ObjectId = model.SampleId,
                    CommentText = comment,
                    CommentNumber = 1
                });
                qBulk.Add(sql);
            }

            if (model.SpecialFields != null && model.SpecialFields.Count > 0)
            {
                specialFieldsQueries.ApplyUpdateScript(qBulk, dynamicParameters, model.SampleId, "SAMPLE", model.SpecialFields);

                // Only special fields that also exist in the original spec fields get an audit
                // record; a new field is saved but not audited here.
                foreach (var changedSpecField in model.SpecialFields)
                {
                    var originalSpecField = model.Origin.SpecFields.FirstOrDefault(sf => sf.FieldName == changedSpecField.Key);
                    if (originalSpecField != null)
                    {
                        // Builds the audit property name from the field number and name, so field
                        // number 3 named "PH" gives "SI_SI3_PH".
                        var propertyName = $"SI_SI{originalSpecField.FieldNumber}_{originalSpecField.FieldName}";
                        var auditTrail = _auditTrailLogic.GetAuditTrailString(model.SampleId, AuditTrailType.Modified, originalSpecField.FieldValue, changedSpecField.Value?.ToString(), propertyName);
                        auditTrailLog.Add(auditTrail, true, false, true);
                    }
                }
            }

            if (model.UserFields != null && model.UserFields.Count > 0)
            {
                // Unlike the insert, update keys user fields by column name, so the join matches
                // on ColumnName; the same null-date default applies.
                var userFieldsDictionary = model.UserFields.Join(model.UserFieldDescriptions, uf => uf.Key, d => d.ColumnName, (uf, d) => new
                {
                    FieldName = d.ColumnName,
                    Value = uf.Value == null && (EnumUtils.TryGetByTitle(d.DataType, out ColumnType columnType) && (columnType == ColumnType.Date || columnType == ColumnType.Datetime))
                        ? ConfigurationConstants.ReportUserFieldDefaultDate
                        : uf.Value
                }).ToDictionary(x => x.FieldName, x => x.Value);

                sql = UserFieldsQueryGenerator.GenerateSaveScript(dynamicParameters, model.SampleId, userFieldsDictionary, applicationContext.Hsec, isOracle, false);
                qBulk.Add(sql);

                // For auditing, both the new and the original values are rekeyed by field name so
                // the two dictionaries can be compared entry by entry.
                var changedUserFields = model.UserFields.Join(model.UserFieldDescriptions, uf => uf.Key, ufd => ufd.ColumnName, (uf, ufd) => new
                {
                    FieldName = ufd.FieldName,
                    Value = uf.Value
                }).ToDictionary(x => x.FieldName, x => x.Value);
                
                // Original user fields carry the column name in Id, which is why the join uses
                // uf.Id here.
                var originalUserFields = model.Origin.UserFields.Join(model.UserFieldDescriptions, uf => uf.Id, ufd => ufd.ColumnName, (uf, ufd) => new
                {
                    FieldName = ufd.FieldName,
                    Value = uf.Value
                }).ToDictionary(x => x.FieldName, x => x.Value);

                foreach (var trail in _auditTrailLogic.GetAuditTrailModels(model.SampleId, AuditTrailType.Modified, changedUserFields, originalUserFields, model.UserFieldDescriptions, AuditTrailNameHelper.GetAuditTrailUserFieldPropertyName, model.DesktopAliases))
                {
                    auditTrailLog.Add(trail, true, false, true);
                }
            }
        }

        /// <summary>
        /// Builds a timeline of the sample's states: each entry runs from its change time to the
        /// next change, the last runs up to now, and consecutive entries with the same state are
        /// merged. For example, A at t, B at t+60, B again at t+90, and now at t+150 give A for 60
        /// seconds and B for 90, a total of 150, so A is 40% and B is 60%.
        /// </summary>
        public async Task<SampleStatusHistoryModel> GetSampleStatusHistory(string sampleId)
        {
            var unorderedHistoryData = await sampleQueries.GetSampleStatusHistory(sampleId);
            // Sorting comes first, so Distinct keeps the earliest copy of each exact duplicate and
            // the list stays in time order.
            var history = unorderedHistoryData.OrderBy(x => x.ChangedOn).Distinct(new SampleLogModelEqualityComparer()).ToList();

            // No rows means no state at all, so an empty model is returned with zero duration.
            if (!history.Any())
            {
                return new SampleStatusHistoryModel()
                {
                    LastCurrentState = string.Empty,
                    TotalDuration = 0,
                    History = new List<SampleStatusHistoryEntryModel>()
                };
            }

            foreach (var model in history)
            {
                // Change times later than the clock are clamped to now so no duration comes out
                // negative.
                if (model.ChangedOn > DateTime.UtcNow)
                {
                    model.ChangedOn = DateTime.UtcNow;
                }
            }
            
            // The state is read before merging and before retired states are removed, so it
            // reports the last state even if it is later dropped from the list.
            string lastCurrentState = history.LastOrDefault() != null ? history.Last().CurrentState : string.Empty;

            var historyWithoutCurrentStatus = history.Select(x => new SampleStatusHistoryEntryModel()
            {
                DateStart = x.ChangedOn,
                CurrentState = x.CurrentState
            }).ToList();

            var last = historyWithoutCurrentStatus.Last();
            // A last entry that starts now or in the future is moved to now; its duration is then
            // recomputed from its start to now.
            last.Duration = (long)(DateTime.UtcNow - historyWithoutCurrentStatus.Last().DateStart).TotalSeconds;
            if (last.Duration <= 0)
            {
                last.DateStart = DateTime.UtcNow;
            }
            last.DateEnd = DateTime.UtcNow;
            last.Duration = (long)(last.DateEnd.Value - last.DateStart).TotalSeconds;

            // Every entry but the last ends where the next one starts.
            for (int i = 0; i < historyWithoutCurrentStatus.Count - 1; i++)
            {
                historyWithoutCurrentStatus[i].DateEnd = historyWithoutCurrentStatus[i + 1].DateStart;
                historyWithoutCurrentStatus[i].Duration = (long)(historyWithoutCurrentStatus[i].DateEnd.Value - historyWithoutCurrentStatus[i].DateStart).TotalSeconds;
            }

            // Merging adds each run of the same state into the first entry of that run, summing
            // durations and taking the end of the last one.
            var mergedHistory = new List<SampleStatusHistoryEntryModel> { historyWithoutCurrentStatus.First() };

            for (int i = 1; i < historyWithoutCurrentStatus.Count; i++)
            {
                var previous = mergedHistory.Last();
                if (historyWithoutCurrentStatus[i].CurrentState == previous.CurrentState)
                {
                    previous.DateEnd = historyWithoutCurrentStatus[i].DateEnd;
                    previous.Duration += historyWithoutCurrentStatus[i].Duration;
                }
                else
                {
                    mergedHistory.Add(historyWithoutCurrentStatus[i]);
                }
            }

            historyWithoutCurrentStatus = mergedHistory;

            last = historyWithoutCurrentStatus.Last();

            // Zero-length periods are raised to one second so every entry gets a non-zero share
            // and the sum used for percentages is never zero.
            foreach (var entry in historyWithoutCurrentStatus.Where(x => x.Duration == 0))
            {
                entry.Duration++;
            }

            // The total is taken before any retired entry is removed, so it can exceed the sum of
            // the returned entries.
            var totalDuration = historyWithoutCurrentStatus.Sum(x => x.Duration);

            var retiredStates = await _stateMasterQueries.GetStatuses(new StateMasterFilter()
            {
                ObjectType = "SAMPLE",
                StateType = "RETIRED",
            });

            // A last state that is one of the sample's RETIRED states is removed from the list, so
            // percentages are then split among the earlier states only.
            if (retiredStates.Select(x => x.StateName).Contains(last.CurrentState))
            {
                historyWithoutCurrentStatus.Remove(last);
            }
            // The current period has no end yet, so its DateEnd is cleared.
            last.DateEnd = null;

            foreach (var entry in historyWithoutCurrentStatus)
            {
                // Each percentage is a fraction between 0 and 1 of the durations that remain after
                // any retired entry is removed.
                entry.Percentage = (entry.Duration * 1.0f) / historyWithoutCurrentStatus.Sum(x => x.Duration);
            }

            return new SampleStatusHistoryModel()
            {
                LastCurrentState = lastCurrentState,
                TotalDuration = totalDuration,
                History = historyWithoutCurrentStatus
            };
        }

        /// <summary>
        /// Treats two log rows as the same when their change time, sample and state all match.
        /// </summary>
        private class SampleLogModelEqualityComparer : IEqualityComparer<SampleLogModel>
        {
            public bool Equals(SampleLogModel x, SampleLogModel y)
            {
                return x.ChangedOn == y.ChangedOn
                    && x.SampleId == y.SampleId
                    && x.CurrentState == y.CurrentState;
            }

            public int GetHashCode(SampleLogModel obj)
            {
                // Every row hashes to the same value, so Distinct tells rows apart by Equals
                // alone.
                return 0;
            }
        }

        /// <summary>
        /// Returns sync data for the given samples together with their analyses and the field
        /// descriptions for sample and user-field columns.
        /// </summary>
        public async Task<IEnumerable<SampleSyncModel>> GetSampleSyncInfoAsync(IEnumerable<string> sampleIds)
        {

            var sampleSyncFilter = new SampleSyncFilter()
            {
                RestrictFields = true
            };

            var samplesData = await sampleQueries.GetSampleSyncInfoAsync(sampleIds, sampleSyncFilter);
            var analysesData = await analysisQueries.GetAnalysesSyncInfoAsync(sampleIds, sampleSyncFilter);
            // The sample number column is left out of the fields list, since each sync model
            // already identifies its sample.
            var sampleSyncFields = (await fieldRepository.GetAsync()).Where(f => (f.TableName == ExplorerTable.Sample.GetTitle() || f.TableName == ExplorerTable.UserFields.GetTitle())
                                                                                         && f.ColumnName != "SAMPNO").Select(f => f.ToPsfModel());
            return samplesData.ToSampleSyncModel(analysesData, sampleSyncFields);
        }

        /// <summary>
        /// Splits the samples matched by the filter into changed and unchanged identifier lists,
        /// after checking the requested range against the configured maximum.
        /// </summary>
        public async Task<SyncIdentifiersModel<string>> GetSampleSyncInfoAsync(ChangedUnchangedSamplesFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            var syncMaxRange = await _settingLogic.GetValue(DataAccess.Enums.SettingKeys.SynchronizationRangeMaximum);
            // The limit applies only when the setting parses as an integer; otherwise any range is
            // accepted. With a limit of 30, a range of 31 is rejected and 30 passes.
            if (int.TryParse(syncMaxRange, out var maxRange) && filter.Range > maxRange)
            {
                throw new LogicValidationException($"Range of synchronization should not exceed {syncMaxRange} days.");
            }

            var sampleData = await sampleQueries.GetChangedUnchangedSampleIdsAsync(filter);
            // The two lists are lazy filters over the same result, each read again whenever it is
            // enumerated.
            var changedSampleIds = sampleData.Where(x => x.IsChanged).Select(x => x.SampNo);
            var unchangedSampleIds = sampleData.Where(x => !x.IsChanged).Select(x => x.SampNo);

            return new SyncIdentifiersModel<string>
            {
                ChangedEntitiesIdentifiers = changedSampleIds,
                UnchangedEntitiesIdentifiers = unchangedSampleIds
            };
        }

        public async Task<string> GetLocationCode(string sampNo)
        {
            return await sampleRepository.GetLocationCode(sampNo);
        }

        public async Task<SampleBarcodeScanModel> GetSampleFromScan(string sampleId)
        {
            return await sampleQueries.GetSampleFromScan(sampleId);
        }

        public async Task<IEnumerable<string>> ReserveSampleNumber(int count = 1)
        {
            // The stored counter is read and written back in one transaction, joining the
            // caller's if there is one; the read locks the row on SQL Server and Oracle's
            // serializable write fails on a concurrent change, so no number is handed out twice.
            // The numbers returned are the old value through old value + count - 1. A count of 0
            // returns an empty list and leaves the counter unchanged.
            long sysMgrValue;
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, new System.Transactions.TransactionOptions { IsolationLevel = applicationContext.ConnectionInfo.IsOracle ? System.Transactions.IsolationLevel.Serializable : System.Transactions.IsolationLevel.ReadCommitted }, System.Transactions.TransactionScopeAsyncFlowOption.Enabled))
            {
                sysMgrValue = await sampleQueries.GetSampleNumber();

                await sampleQueries.UpdateSampleNumber(sysMgrValue + count);
                scope.Complete();
            }
            var result = new List<string>();
            // With a stored value of 2,600,000 and a count of 2, this yields "BA00000" and
            // "BA00001", and the counter is left at 2,600,002.
            for (var i = sysMgrValue; i < sysMgrValue + count; i++)
            {
                result.Add(GetSampleNumber(i));
            }

            return result;
        }

        /// <summary>
        /// Turns a counter value into a sample number: 2,600,000 values per first letter, 100,000
        /// per second letter, then five digits. For example, 2,712,345 gives first letter index 1
        /// with remainder 112,345, second letter index 1 with remainder 12,345, so "BB12345".
        /// </summary>
        private string GetSampleNumber(long sysMgrValue)
        {
            string result;
            // Zero and negative values give "AA00001"; a value of 1 gives the same number.
            if (sysMgrValue < 1)
            {
                result = "AA00001";
            }
            else
            {
                var curValue = sysMgrValue;

                var div = (curValue / 2600000);
                curValue -= div * 2600000;
                // After the first step the remainder is below 2,600,000, so the second letter
                // index is always 0 to 25, which is A to Z.
                var pos = (curValue / 100000);
                curValue -= pos * 100000;
                result = Convert.ToChar(div + 65).ToString(System.Globalization.CultureInfo.InvariantCulture) + Convert.ToChar(pos + 65).ToString(System.Globalization.CultureInfo.InvariantCulture) + curValue.ToString().PadLeft(5, '0');

            }

            return result;
        }

		/// <summary>
		/// Moves each sample to the deleted state and removes it, returning the samples that could
		/// not be deleted with their reasons. With allOrNothing set, any rejection stops the whole
		/// call before anything is changed. An empty or null list returns an empty list.
		/// </summary>
		public async Task<IEnumerable<RejectedOperationModel>> DeleteSampleAsync(IEnumerable<string> sampleIds, string samplesReason, int? eSignUserId, bool? allOrNothing)
		{
            var excludedSamples = new List<string>();
			if (sampleIds == null || !sampleIds.Any())
			{
                return new List<RejectedOperationModel>();
            }

            var invalidSamplesWithReason = await _accessRightLogic.CheckSetSampleStateOperationAvailability(sampleIds, "SAMP_DELETED");

            if(invalidSamplesWithReason != null)
            {
                // When a signer id is supplied, rejections that only ask for an electronic
                // signature or a signature comment no longer block the samples.
                if (invalidSamplesWithReason.Any(x => x.NotAvailableReason == "ELECTRONIC_SIGNATURE_IS_REQUIRED" || x.NotAvailableReason == "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED") && eSignUserId.HasValue)
                {
                    invalidSamplesWithReason = invalidSamplesWithReason.Where(x => x.NotAvailableReason != "ELECTRONIC_SIGNATURE_IS_REQUIRED" && x.NotAvailableReason != "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED").ToList();
                }
            }

            if (invalidSamplesWithReason != null)
            {
                // With no signer id, a rejection that only asks for a signature comment is lifted
                // by signing as the current user; UserId must then be set.
                if (invalidSamplesWithReason.Any(x => x.NotAvailableReason == "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED") && !eSignUserId.HasValue)
                {
                    eSignUserId = applicationContext.UserId.Value;
                    invalidSamplesWithReason = invalidSamplesWithReason.Where(x => x.NotAvailableReason != "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED").ToList();
                }
            }

            if (allOrNothing == true)
			{
                if (invalidSamplesWithReason?.Any() ?? false)
				{
                    return invalidSamplesWithReason;
				}
			}

            // Samples still rejected are excluded, and the rest go ahead.
            excludedSamples.AddRange(invalidSamplesWithReason?.Select(s => s.EntityId) ?? new List<string>());

            // Except also removes duplicate ids, so each sample is processed once.
            var samplesToDelete = sampleIds.Except(excludedSamples);


            // Analysis audit records are written for all samples to be deleted before any sample
            // is touched.
            await CreateAnalysisAuditsBeforeDeleteTask(samplesToDelete, samplesReason);


            foreach (var sampNo in samplesToDelete)
            {
                var sampleNumberIdentifiers = new Dictionary<string, object>()
                {
                    {"SAMPNO", sampNo }
                };

                // Signature data is sent only when a signer id exists; the reason doubles as the
                // signing reason.
                var esign = !eSignUserId.HasValue ? null : new Dictionary<string, object>()
                {
                    {"SIGNREASON", samplesReason},
                    {"eSignUserId", eSignUserId}
                };

                // The state transition runs before the sample's own audit and delete, so the
                // sample reaches the deleted state first.
                StateManager.PerformManualTransition(applicationContext.ConnectionInfo.RawConnectionString, 
                                                    applicationContext.ConnectionInfo.IsOracle, 
                                                    "Sample", 
                                                    sampleNumberIdentifiers, 
                                                    esign,
                                                    "SAMP_DELETED", 
                                                    applicationContext.UserId.Value, 
                                                    applicationContext.Hsec, 
                                                    applicationContext.ConnectionInfo.ChecksumVersion,
                                                    applicationContext.ConnectionInfo.TimeZoneInMinutes,  
                                                    samplesReason);

                await DeleteSampleInnerTask(sampNo, samplesReason);
            }

            // Returns the remaining rejections, which may be null when the access check returned
            // null.
            return invalidSamplesWithReason;
        }

		/// <summary>
		/// Saves an "added" record with the "Sample deleted" text and a "modified" record for the
		/// sample number from the sample number to null, then deletes the row; the audit is saved
		/// before the delete runs.
		/// </summary>
		private async Task DeleteSampleInnerTask(string sampNo, string aggregateDtoReason)
		{
            var auditTrailManager = await _auditTrailManagerFactory.Create(ExplorerTable.Sample.GetTitle(),
                    new AuditTrailReasonModel() { Reason = aggregateDtoReason });

            var propertyNameInitialAudits = _auditTrailLogic.GetAuditTrailString(sampNo, AuditTrailType.Modified, sampNo, null, "Sample number");
            var auditTrailWhenDeleted = _auditTrailLogic.GetAuditTrailString(sampNo, AuditTrailType.Added, sampNo, null, "Sample number", "Sample deleted");

            auditTrailManager.Add(auditTrailWhenDeleted, true, false, true);
            auditTrailManager.Add(propertyNameInitialAudits, false, true, true);

            await auditTrailManager.Save();
            await sampleQueries.Delete(sampNo);
        }

        /// <summary>
        /// For each analysis code of each sample, records "added" and "modified" audit entries
        /// keyed as sample number and code joined by "|", and saves them in one call even when
        /// there are none.
        /// </summary>
        private async Task CreateAnalysisAuditsBeforeDeleteTask(IEnumerable<string> sampleNumbers, string aggregateDtoReason)
        {
            var auditTrailManagerAnalysis = await _auditTrailManagerFactory.Create(ExplorerTable.Sample.GetTitle() + "|" + ExplorerTable.Analysis.GetTitle(),
                    new AuditTrailReasonModel() { Reason = aggregateDtoReason });

            var analyses = await analysisQueries.GetAnalysisForSamplesAsync(sampleNumbers);

            if (analyses != null)
            {
                foreach (var analysis in analyses)
                {
                    if (analysis.AnalysisCodes != null)
                    {
                        foreach (var analysisCode in analysis.AnalysisCodes)
                        {
                            var auditTrailsInitialAnalysis = _auditTrailLogic.GetAuditTrailString(analysis.SampNo + "|" + analysisCode, AuditTrailType.Modified, analysisCode, null, "Analysis code");

                            var auditTrailAnalysis = _auditTrailLogic.GetAuditTrailString(analysis.SampNo + "|" + analysisCode, AuditTrailType.Added, analysisCode, null, "Analysis code", "Sample deleted");

                            auditTrailManagerAnalysis.Add(auditTrailAnalysis, true, false, true);
                            auditTrailManagerAnalysis.Add(auditTrailsInitialAnalysis, false, true, true);
                        }
                    }
                }
            }

            await auditTrailManagerAnalysis.Save();
        }

		/// <summary>
		/// Sets one department on all given samples and returns it. The whole call fails if any
		/// sample is unavailable for the change or the department is not a known schedule
		/// department.
		/// </summary>
		public async Task<string> ChangeDepartmentAsync(string[] sampleIds, string department, string aggregateDtoReason)
		{
			// A null id list or an empty department is rejected, but an empty id list is accepted
			// and only saves an empty audit.
			if (sampleIds == null || string.IsNullOrEmpty(department))
				throw new ArgumentNullException();

			var invalidSamples = (await _accessRightLogic.CheckSamplesOperationAvailability(sampleIds, SampleOperations.ChangeDepartment))
				?.Select(s => s.EntityId).ToList();
			// One unavailable sample rejects the whole request, and the message lists every
			// unavailable id.
			if (invalidSamples?.Any() ?? false)
				throw new LogicValidationException($"Sample(s) are not available: {string.Join(", ", invalidSamples)}");

			var departments = await _psScheduleLogic.GetPSScheduleDepartments(null);

			// When the department list comes back null, the comparison is not false, so any
			// department is accepted.
			if (departments?.Any(x => x.Equals(department)) == false)
				throw new ArgumentOutOfRangeException(SampleMapping.Map[SampleField.Department].WebName);

			var auditTrailManager = await _auditTrailManagerFactory.Create(ExplorerTable.Sample.GetTitle(),
				new AuditTrailReasonModel() { Reason = aggregateDtoReason });

			foreach (var sampNo in sampleIds)
			{
				// The old department is read before the update so the audit can show the change
				// from old to new.
				var originSample = await sampleQueries.GetSampleValuesForSpecifiedFields(sampNo, new List<SampleField> { SampleField.Department }, true);
				await sampleQueries.UpdateAsync(sampNo, new Dictionary<string, object> { { SampleMapping.Map[SampleField.Department].WebName, department } });

				// No audit record is made for a sample whose original values lack the department
				// alias, though its update still runs.
				if (originSample.ContainsKey(SampleMapping.Map[SampleField.Department].QueryAlias))
				{
					var originDepartment = originSample[SampleMapping.Map[SampleField.Department].QueryAlias]?.ToString();
					var auditTrail = _auditTrailLogic.GetAuditTrailString(sampNo, AuditTrailType.Modified, originDepartment, department, "SH_SOWN_OWNER");
					auditTrailManager.Add(auditTrail, true, false, true);
				}
			}

			// All audit records are saved together only after every sample is updated, so a
			// failure partway leaves earlier updates without saved audits.
			await auditTrailManager.Save();

			return department;
		}
	}
}
