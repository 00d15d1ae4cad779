/*
 * Builds the database scripts that save an edited sample and its analyses, extending a shared
 * total-save pipeline with checks and extra steps. ValidateModel checks only the first sample. It
 * rejects missing rights, a missing stored sample or a stale modification date by throwing. Field,
 * new-analysis and duplicate-code problems are appended to the sample's Errors list instead.
 * AddSaveSampleScript then skips any sample whose Errors list is not empty. The overridden script
 * steps queue batch, QA/QC batch, attachment, mail list, replicate and special-field changes onto
 * the shared QBulk. Audit entries go into the logs handed down by the base steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.SIMC.Models;
using Serilog;

namespace Priletor.Online.BusinessLogic.Logic
{
    /// <summary>
    /// Most overrides call the base step and add their own scripts to the same QBulk, so the order
    /// of those calls decides the order of the queued statements.
    /// </summary>
    public sealed class SampleDetailsSaveLogic : TotalSaveLogic<SampleDetailsModel, SampleDetailsSampleModel, SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel>, ISampleDetailsSaveLogic
    {
        private readonly IApplicationContext _applicationContext;
        private readonly ISampleValidator<SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel> _sampleValidator;
        private readonly IMailLogic _mailLogic;

        private readonly IAuditTrailLogic _auditTrailLogic;

        private readonly IQaqcBatchQueries _qaqcBatchQueries;

        private readonly IFileLogic _fileLogic;

        private readonly IBatchLogic _batchLogic;

        private readonly IAuditTrailLogBoxFactory _auditTrailLogBoxFactory;
        /// <summary>
        /// Holds the same instance that the constructor also passes to the base class as
        /// analysisStatusTransitionsManager.
        /// </summary>
        private readonly IStatusTransitionsTotalAnalysisManager<SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel> _analysisAddedStatusTransitionsManage;
        /// <summary>
        /// Holds the same special-fields query object that the base class receives, and here is
        /// used only to insert special fields for new analyses.
        /// </summary>
        private readonly ISpecialFieldsQueries _specialFieldsAddedQueries;
        private readonly IFileQueries _fileQueries;
        private IAnalysisValidator<SampleDetailsResultModel, SampleDetailsSpecModel> _analysisValidator;
        private readonly IReplicateLogic _replicateLogic;

        public SampleDetailsSaveLogic(
            IApplicationContext applicationContext, 
            IAuditTrailLogBoxFactory auditTrailLogBoxFactory,
            ISampleLogic sampleLogic,
            ICalculationLogic calculationLogic,
            IConfigurationLogic configurationLogic,
            IAccessRightLogic accessRightLogic,
            IAuditTrailLogic auditTrailLogic,
            IPricingLogic pricingLogic,
            IBatchLogic batchLogic,
            ISampleQueries sampleQueries,
            IAnalysisQueries analysisQueries,
            IResultQueries resultQueries,
            ISpecialFieldsQueries specialFieldsQueries,
            IResultSpecificationQueries resultSpecificationQueries,
            IPickListQueries pickListQueries,
            ICollectionGroupQueries collectionGroupQueries,
            ILabObjCommentsQueries labObjCommentsQueries,
            ISystemManagerQueries systemManagerQueries,
            IAuditTrailQueries auditTrailQueries,
            IQueryExecutor queryExecutor,
            IDateCalculationManager<SampleDetailsModel, SampleDetailsSampleModel, SampleDetailsAnalysisModel, SampleDetailsResultModel,
                SampleDetailsSpecModel> dateCalculationManager,
            IStatusTransitionsTotalAnalysisManager<SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel> analysisStatusTransitionsManager,
            ISampleValidator<SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel> sampleValidator,
            IChecksumGenerator checksumGenerator,
            IMailLogic mailLogic,
            IQaqcBatchQueries qaqcBatchQueries,
            IFileLogic fileLogic,
            IEnrichSampleDetailsManager enrichSampleDetailsManager,
            IFileQueries fileQueries,
            IAnalysisValidator<SampleDetailsResultModel, SampleDetailsSpecModel> analysisValidator,
            IReplicateLogic replicateLogic)
            : base(applicationContext, auditTrailLogBoxFactory, sampleLogic, calculationLogic, configurationLogic, accessRightLogic, auditTrailLogic, pricingLogic, sampleQueries, analysisQueries, resultQueries, specialFieldsQueries, resultSpecificationQueries, pickListQueries, collectionGroupQueries, labObjCommentsQueries, systemManagerQueries, auditTrailQueries, queryExecutor, dateCalculationManager, analysisStatusTransitionsManager, sampleValidator, checksumGenerator, enrichSampleDetailsManager)
        {
            _applicationContext = applicationContext;
            _sampleValidator = sampleValidator;
            _mailLogic = mailLogic;
            _auditTrailLogic = auditTrailLogic;
            _qaqcBatchQueries = qaqcBatchQueries;
            _fileLogic = fileLogic;
            _batchLogic = batchLogic;
            _auditTrailLogBoxFactory = auditTrailLogBoxFactory;
            _analysisAddedStatusTransitionsManage = analysisStatusTransitionsManager;
            _specialFieldsAddedQueries = specialFieldsQueries;
            _fileQueries = fileQueries;
            _analysisValidator = analysisValidator;
            this._replicateLogic = replicateLogic;
        }

        /// <summary>
        /// The base scripts are queued first and their results are returned unchanged. The extra
        /// batch updates are appended after them.
        /// </summary>
        protected override async Task<IEnumerable<SampleDetailsResultModel>> AddSaveAllScript(QBulk qBulk, SampleDetailsModel model)
        {
            var res = await base.AddSaveAllScript(qBulk, model);

            foreach (var sample in model.Samples)
            {
                // Only samples whose field map holds the log-batch alias get a batch update. A
                // sample without that key is skipped.
                if (sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.LogBatch].QueryAlias))
                {
                    // The cast throws InvalidCastException if the stored value is not a string. A
                    // null value passes through as null.
                    var actualBatchCountId = (string)sample.SampleFields[SampleMapping.Map[SampleField.LogBatch].QueryAlias];
                    await _batchLogic.ApplyUpdateScryptAsync(actualBatchCountId, qBulk);
                }
            }

            return res;
        }

        /// <summary>
        /// Problems with rights, existence or concurrency throw and stop the save. Content problems
        /// are only recorded on the sample, so the caller still reaches AddSaveSampleScript, which
        /// checks them.
        /// </summary>
        protected override void ValidateModel(SampleDetailsModel model)
        {
            var oneSample = model.Samples?.FirstOrDefault();

            // A null or empty Samples list skips validation entirely.
            if (oneSample == null)
            {
                return;
            }

            // Only the first access-rights entry decides edit permission.
            var oneSampleAccessRights = oneSample.AccessRightsAndPermissions.FirstOrDefault().ToEntityAccessRightsModel(false);
            if (!oneSampleAccessRights.AccessEdit)
            {
                // The reasons are joined into one message ending with a period, so reasons
                // "Locked" and "Released" give "Locked; Released.".
                throw new LogicValidationException(string.Join("; ", oneSampleAccessRights.AccessEditReasons) + ".");
            }

            // A null Origin means no stored copy of the sample was loaded for this id.
            if (oneSample.Origin == null)
            {
                throw new ObjectNotFoundException("No SAMPLE was found with the id: " + oneSample.SampleId);
            }

            // Optimistic concurrency check: the stored modification date must equal
            // OriginModified, which was captured when the sample was read. Only ForceUpdate ==
            // true skips the check; false or null still enforce it.
            if ((DateTime?)oneSample.Origin.SampleFields[(SampleMapping.Map[SampleField.Moddate].QueryAlias)] !=
                oneSample.OriginModified && model.ForceUpdate != true)
            {
                throw new OverwritingException("The Sample was changed by another user.");
            }

            var validationOfSample = _sampleValidator.Validate(oneSample, _applicationContext.ConnectionInfo.IsOracle);

            var validationErrors = new List<Tuple<string, string>>();
            var errors = new List<EntityValidationModel>();

            // An analysis without an Origin has no stored counterpart, so it is treated as newly
            // added.
            var addedAnalyses =
                oneSample.Analyses.Where(a => a.Origin == null).ToList();

            if (addedAnalyses.Any())
            {
                foreach (var added in addedAnalyses)
                {
                    var addedValidation = _analysisValidator.Validate(added, _applicationContext.ConnectionInfo.IsOracle);
                    if (addedValidation.Any())
                    {
                        validationErrors.AddRange(addedValidation);
                    }
                }

                if (oneSample.Origin?.Analyses != null)
                {
                    // A new analysis is a duplicate when its code equals the stored Acode value of
                    // any existing analysis. With stored codes {PH, TOC} and new codes {TOC, NA},
                    // only TOC is reported.
                    var equelAnalyses = addedAnalyses.Where(added =>
                        oneSample.Origin.Analyses.Any(oa =>
                            oa.AnalysisFields[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias].Equals(added.AnalysisCode)));
                    var equelAnalysesNames = equelAnalyses.Select((f) => f.AnalysisCode);
                    foreach (var newAnalysisName in equelAnalysesNames)
                    {
                        var error = new EntityValidationModel(EntityType.Analysis, "Analysis already exists", newAnalysisName);
                        errors.Add(error);
                    }
                }
            }

            // All three error sources are appended to the sample rather than thrown. A non-empty
            // Errors list makes AddSaveSampleScript produce no scripts for this sample.
            if (validationOfSample.Any())
            {
                oneSample.Errors.AddRange(validationOfSample);
            }

            if (validationErrors.Any())
            {
                oneSample.Errors.AddRange(validationErrors);
            }

            if (errors.Any())
            {
                // Duplicate-analysis errors are flattened to (Name, Message) pairs to match the
                // tuple format of the other errors.
                oneSample.Errors.AddRange(errors.Select(error => new Tuple<string, string>(error.Name, error.Message)));
            }
        }

        protected override async Task AddUpdateSampleScript(QBulk qBulk, SampleDetailsSampleModel sample, IAuditTrailLog atLogSample, string reason = null)
        {
            await base.AddUpdateSampleScript(qBulk, sample, atLogSample, reason);

            // A null QaqcBatches list leaves QA/QC batch membership and its audit trail untouched.
            // An empty list removes every original batch.
            if (sample.QaqcBatches != null)
            {
                // The set differences give the batches to remove and add. With original {B1, B2}
                // and current {B2, B3}, B1 is removed and B3 is added. Except also collapses
                // duplicate entries.
                var removedQaqcBatches = sample.OriginQaqcBatches?.Except(sample.QaqcBatches ?? new string[0]) ?? new string[0];
                this._qaqcBatchQueries.ApplyRemoveSampleBatchesScript(qBulk, sample.SampleId, removedQaqcBatches);

                var addedQaqcBatches = sample.QaqcBatches?.Except(sample.OriginQaqcBatches ?? new string[0]) ?? new string[0];
                this._qaqcBatchQueries.ApplyAddSampleBatchesScript(qBulk, sample.SampleId, addedQaqcBatches);

                // Each batch change writes two audit entries: a Modified entry with the old or new
                // value, and an Added entry carrying a text description. The two entries pass
                // different flag combinations.
                foreach (var removedQaqcBatch in removedQaqcBatches)
                {
                    atLogSample.Add(this._auditTrailLogic.GetAuditTrailString(
                        sample.SampleId, 
                        AuditTrailType.Modified,
                        removedQaqcBatch,
                        null,
                        "SH_QAQCBAT_QAQC batch"), false, true, true);

                    atLogSample.Add(this._auditTrailLogic.GetAuditTrailString(
                        sample.SampleId,
                        AuditTrailType.Added,
                        removedQaqcBatch,
                        null,
                        "SH_QAQCBAT_QAQC batch",
                        "QA/QC batch deleted"), true, false, true);
                }

                foreach (var addedQaqcBatch in addedQaqcBatches)
                {
                    atLogSample.Add(this._auditTrailLogic.GetAuditTrailString(
                        sample.SampleId,
                        AuditTrailType.Modified,
                        null,
                        addedQaqcBatch,
                        "SH_QAQCBAT_QAQC batch"), false, true, true);

                    atLogSample.Add(this._auditTrailLogic.GetAuditTrailString(
                        sample.SampleId,
                        AuditTrailType.Added,
                        null,
                        addedQaqcBatch,
                        "SH_QAQCBAT_QAQC batch",
                        "QA/QC batch added"), true, false, true);
                }
            }

            // File changes are audited in their own log, built from the lab-object configuration,
            // and not in atLogSample.
            IAuditTrailLog logBoxFile = this._auditTrailLogBoxFactory.Get().Add(sample.AuditTrailConfigurationModel.ToFullLabobjobjectConfiguration());

            if (sample.AttachmentsDiff?.Changed?.Any() == true)
            {
                foreach (var editFile in sample.AttachmentsDiff.Changed)
                {
                    if (editFile != null)
                    {
                        // The changed attachment is matched to its original by type, id and number
                        // together. If nothing matches, a null original is passed on.
                        var attachment = sample.OriginAttachments.FirstOrDefault(x =>
                            editFile.ObjType == x.ObjType &&
                            editFile.ObjId == x.ObjId &&
                            editFile.ObjNumb == x.ObjNumb);
                        this._fileLogic.ApplyUpdateFileDescScript(qBulk, editFile, attachment, logBoxFile, reason);
                    }
                }
            }

            // Removed attachments are identified to the delete script only by their ObjNumb
            // values.
            if (sample.AttachmentsDiff?.Removed?.Any() == true)
            {
                this._fileLogic.ApplyDeleteScript(
                    qBulk,
                    sample.SampleId,
                    "SAMPLE",
                    sample.AttachmentsDiff.Removed.Select((val) => val.ObjNumb).ToArray(),
                    sample.OriginAttachments,
                    "SAMPLE",
                    logBoxFile,
                    reason);
            }

            // The mail-list diff is applied on every sample update, whether or not the QA/QC or
            // attachment blocks ran.
            await this._mailLogic.ApplyMailListUpdateScript(qBulk, sample.SampleId, EntityType.Sample.GetTitle(), sample.MailListsDiff, atLogSample, reason);
        }

        /// <summary>
        /// Returns an empty list for a sample with validation errors. Otherwise it removes analyses
        /// first, then stores new analysis attachments, then runs the base save and collects its
        /// results.
        /// </summary>
        protected override async Task<IEnumerable<SampleDetailsResultModel>> AddSaveSampleScript(
            QBulk qBulk,
            SampleDetailsSampleModel sample,
            DateTime dateTimeNow,
            IAuditTrailLogBox auditTrailLogBox,
            string reason)
        {
            List<SampleDetailsResultModel> updatedResults = new List<SampleDetailsResultModel>();
            if (sample.Errors.Count == 0)
            {
                // The analysis audit log for removals is created here from the full analysis
                // configuration and passed to the removal script.
                AddRemoveAnalysisScript(qBulk, sample.SampleId, sample.AnalysisRemoved, auditTrailLogBox.Add(sample.AuditTrailConfigurationModel.ToFullAnalysisConfiguration(), false), reason);
                // Attachments are written through the file queries as each call runs, not added to
                // qBulk.
                await SaveAttachmentsOfSampleAnalysis(sample);
                var results = await base.AddSaveSampleScript(qBulk, sample, dateTimeNow, auditTrailLogBox, reason);
                updatedResults.AddRange(results);
            }
            return updatedResults;
        }

        protected override IEnumerable<SampleDetailsResultModel> AddSaveAnalysisScript(QBulk qBulk,
            SampleDetailsSampleModel sample,
            SampleDetailsAnalysisModel analysis,
            DateTime dateTimeNow,
            IAuditTrailLogBox auditTrailLogBox,
            string reason)
        {
            // The replicate script is queued before the base analysis script and uses the sample's
            // location code.
            _replicateLogic.AddReplicatesSaveScript(qBulk, analysis, sample.LocationCode);
            return base.AddSaveAnalysisScript(qBulk, sample, analysis, dateTimeNow, auditTrailLogBox, reason);
        }

        private async Task SaveAttachmentsOfSampleAnalysis(SampleDetailsSampleModel sample)
        {
            if (sample?.Analyses == null)
            {
                return;
            }
            foreach (var analysis in sample.Analyses)
            {
                // Each analysis's files are keyed as sample id, "_|_", then analysis code. For
                // example, S100 and PH give "S100_|_PH", the same key format used for special
                // fields below.
                await SaveAddedAttachments(analysis.FilesToSave, sample.SampleId + "_|_" + analysis.AnalysisCode);
            }
        }

        private async Task SaveAddedAttachments(List<FileDataModel> files, string objId)
        {
            // Nothing happens for a null or empty file list or an empty key.
            if (files != null && files.Any() && !string.IsNullOrEmpty(objId))
            {
                // The loop iterates over an array copy of the list. Each file model's ObjId is
                // overwritten before it is stored, so the caller's objects are changed.
                foreach (var file in files.ToArray())
                {
                    file.ObjId = objId;
                    await this._fileQueries.AddFileQueryAsync(file);
                }
            }
        }


        /// <summary>
        /// Replaces the base step without calling it, so special fields are inserted only for new
        /// analyses that have at least one field. Special fields of existing analyses are not
        /// updated here and receive no audit entries.
        /// </summary>
        protected override void AddUpdateAnalysisSpecialFieldsScript(QBulk qBulk, SampleDetailsAnalysisModel analysis,
            bool isNewAnalysis, IAuditTrailLog atLogAnalysis)
        {
            if (isNewAnalysis && analysis.SpecialFields != null && analysis.SpecialFields.Any())
            {
                // Special fields are keyed by the same sample id "_|_" analysis code string as the
                // attachments, under the object type SAMP_ANALYSIS.
                this._specialFieldsAddedQueries.ApplyInsertScript(qBulk, qBulk.DynamicParameters, analysis.SampleId + "_|_" + analysis.AnalysisCode, "SAMP_ANALYSIS", analysis.SpecialFields);
            }
        }
    }
}
