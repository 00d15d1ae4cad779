/*
 * Saves a batch of samples with their analyses, results, comments and special fields, and writes
 * audit entries alongside. SaveAsync runs enrichment in one transaction and validates outside any
 * transaction. In a second transaction it computes due dates, lets AddSaveAllScript walk samples,
 * analyses and results to append SQL statements and parameters to one QBulk, executes that batch
 * and refreshes result checksums. Calculations and automatic sample state transitions run only
 * after that transaction completes. The shared QBulk and audit log box carry state from stage to
 * stage, and each stage is a protected virtual method that a derived class can replace while the
 * call order stays fixed.
 */
using Dapper;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common;
using Priletor.Online.Common.Constants;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Resources;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultModels;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using static Priletor.Online.BusinessLogic.Extensions.AuditTrailRawModelExtensions;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// Generic over the model, sample, analysis, result and specification types; the new()
    /// constraint on TRes lets the multi-component and single-result paths build result objects
    /// that the caller never sent.
    /// </summary>
    public abstract class TotalSaveLogic<TMod, TSmp, TAnl, TRes, TSpec>: ITotalSaveLogic<TMod,TSmp,TAnl,TRes,TSpec> 
        where TMod : TotalModel<TSmp, TAnl, TRes, TSpec>
        where TSmp : TotalSampleModel<TAnl, TRes, TSpec>
        where TAnl : TotalAnalysisModel<TRes, TSpec>, new()
        where TRes : TotalResultModel<TSpec>, new()
        where TSpec : TotalSpecModel
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IAuditTrailLogBoxFactory _auditTrailLogBoxFactory;
        private readonly ISampleLogic _sampleLogic;
        private readonly ICalculationLogic _calculationLogic;
        private readonly IConfigurationLogic _configurationLogic;
        private readonly IAccessRightLogic _accessRightLogic;
        private readonly IAuditTrailLogic _auditTrailLogic;
        private readonly IPricingLogic _pricingLogic;
        private readonly ISampleQueries _sampleQueries;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly IResultQueries _resultQueries;
        /// <summary>
        /// Protected, unlike the other dependencies, so it is reachable from derived classes; in
        /// this class it is used only by AddUpdateAnalysisSpecialFieldsScript.
        /// </summary>
        protected readonly ISpecialFieldsQueries specialFieldsQueries;
        private readonly IResultSpecificationQueries _resultSpecificationQueries;
        private readonly IPickListQueries _pickListQueries;
        private readonly ICollectionGroupQueries _collectionGroupQueries;
        private readonly ILabObjCommentsQueries _labObjCommentsQueries;
        private readonly ISystemManagerQueries _systemManagerQueries;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IQueryExecutor _queryExecutor;
        private readonly IDateCalculationManager<TMod, TSmp, TAnl, TRes, TSpec> _dateCalculationManager;
        private readonly IStatusTransitionsTotalAnalysisManager<TAnl, TRes, TSpec> _analysisStatusTransitionsManager;
        private readonly ISampleValidator<TAnl, TRes, TSpec> _sampleValidator;
        private readonly IChecksumGenerator _checksumGenerator;
        /// <summary>
        /// Besides enrichment it supplies DateTimeNow, the single timestamp handed to every sample
        /// and analysis in one save.
        /// </summary>
        private readonly IEnrichTotalSampleManager<TMod, TSmp, TAnl, TRes, TSpec> _enrichSampleManager;



        /// <summary>
        /// Stores the injected services as they are; none are checked for null here.
        /// </summary>
        public TotalSaveLogic(
            IApplicationContext applicationContext,
            IAuditTrailLogBoxFactory auditTrailLogBoxFactory,
            ISampleLogic sampleLogic,
            ICalculationLogic calculationLogic,
            IConfigurationLogic configurationLogic,
            IAccessRightLogic accessRightLogic,
            IAuditTrailLogic auditTrailLogic,
            IPricingLogic pricingLogic,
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
            IDateCalculationManager<TMod, TSmp, TAnl, TRes, TSpec> dateCalculationManager,
            IStatusTransitionsTotalAnalysisManager<TAnl, TRes, TSpec> analysisStatusTransitionsManager,
            ISampleValidator<TAnl, TRes, TSpec> sampleValidator,
            IChecksumGenerator checksumGenerator,
            IEnrichTotalSampleManager<TMod, TSmp, TAnl, TRes, TSpec> enrichSampleManager
            )
        {
            _applicationContext = applicationContext;
            _auditTrailLogBoxFactory = auditTrailLogBoxFactory;
            _sampleLogic = sampleLogic;
            _calculationLogic = calculationLogic;
            _configurationLogic = configurationLogic;
            _accessRightLogic = accessRightLogic;
            _auditTrailLogic = auditTrailLogic;
            _pricingLogic = pricingLogic;
            _sampleQueries = sampleQueries;
            _analysisQueries = analysisQueries;
            _resultQueries = resultQueries;
            this.specialFieldsQueries = specialFieldsQueries;
            _resultSpecificationQueries = resultSpecificationQueries;
            _pickListQueries = pickListQueries;
            _collectionGroupQueries = collectionGroupQueries;
            _labObjCommentsQueries = labObjCommentsQueries;
            _systemManagerQueries = systemManagerQueries;
            _auditTrailQueries = auditTrailQueries;
            _queryExecutor = queryExecutor;
            _dateCalculationManager = dateCalculationManager;
            _analysisStatusTransitionsManager = analysisStatusTransitionsManager;
            _sampleValidator = sampleValidator;
            _checksumGenerator = checksumGenerator;
            _enrichSampleManager = enrichSampleManager;
        }


        /// <summary>
        /// Passed to the enrichment step; the base always returns false, and an override changes
        /// only what enrichment is told.
        /// </summary>
        public virtual bool SkipCheckRoles => false;

        

        /// <summary>
        /// Returns the same model instance it received, with errors, enriched data, generated
        /// results and IsCalculated flags written onto it. When performStateTransition is false the
        /// save ends after calculations and sample states are left untouched.
        /// </summary>
        public virtual async Task<TMod> SaveAsync(TMod model, bool performStateTransition = true)
        {

            // Enrichment runs in its own scope, which completes before validation starts, so
            // validation and the write stage both work on the model as enrichment left it.
            using (var scope = GetTransactionScope())
            {
                await _enrichSampleManager.EnrichTotalSampleModels(model, SkipCheckRoles);

                scope.Complete();
            }

            // Validation runs outside any transaction and only records errors on each sample; on
            // its own it never stops the save.
            ValidateModel(model);


            // With AllOrNothing set, any error returns before a single statement is built;
            // otherwise the save continues and AddSaveSampleScript skips every sample whose
            // PassedVerification is false.
            if (model.AllOrNothing == true && model.Errors.Any()) return model;

            IEnumerable<TRes> updatedResults;

            using (var scope = GetTransactionScope())
            {
                // Due dates are computed before any statement is generated, inside the same
                // transaction as the write.
                await _dateCalculationManager.CalculateDueDates(model.Samples);

                // One bulk holds every statement and its DynamicParameters for the whole model;
                // the Oracle flag is passed on so the bulk matches the target database.
                var qBulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);

                updatedResults = await AddSaveAllScript(qBulk, model);

                // Nothing reaches the database until here: the statements for all samples,
                // analyses, results and audit entries run together as one batch under this scope.
                await _queryExecutor.ExecuteAsync(qBulk);

                // Checksums are refreshed only for the results returned by the script stage, keyed
                // by sample, analysis code and analyte; narrative results are not among them
                // because their checksum goes straight into their own update statement.
                await _checksumGenerator.UpdateChecksums(updatedResults.Select(x => new ResultKeyModel(x.SampleId, x.AnalysisCode, x.Analyte)));

                // Completing the scope commits the batch and the checksum updates together; an
                // exception before this line disposes the scope uncommitted and rolls both back.
                scope.Complete();
            }

            // Calculations run after the commit, against the stored data, and mark the affected
            // samples IsCalculated.
            Calculate(model, updatedResults);

            // Each passing sample gets its own automatic transition call after the commit, so a
            // failure here leaves the saved data in place.
            if (performStateTransition) 
                foreach (var sample in model.Samples)
                    if (sample.PassedVerification)
                    {
                        // The primary key is passed as a column-to-value map; for sample S1 it is
                        // SAMPNO = S1.
                        var pk = new Dictionary<string, object> { { "SAMPNO", sample.SampleId } };
                        // Called with the raw connection string and context values rather than
                        // inside the transaction above; a missing user id becomes the default
                        // value of its type.
                        CalroTec.StateManager.PerformAutomaticTransition(
                            _applicationContext.ConnectionInfo.RawConnectionString,
                            _applicationContext.ConnectionInfo.IsOracle,
                            "Sample",
                            pk,
                            _applicationContext.UserId.GetValueOrDefault(),
                            _applicationContext.Hsec,
                            _applicationContext.ConnectionInfo.ChecksumVersion,
                            _applicationContext.ConnectionInfo.TimeZoneInMinutes);
                    }

            return model;
        }

        /// <summary>
        /// Required joins an ambient transaction when one exists and otherwise starts one, with
        /// ReadCommitted isolation and a 30-minute timeout. Async flow must stay enabled, because
        /// without it the ambient transaction would not follow the awaits inside the using blocks.
        /// </summary>
        protected virtual TransactionScope GetTransactionScope(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted) =>
            new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = isolationLevel, Timeout = new TimeSpan(0, 30, 0) }, TransactionScopeAsyncFlowOption.Enabled);

        /// <summary>
        /// Each sample is validated on its own; its errors are appended to that sample's Errors,
        /// and a null or empty result from the validator adds nothing.
        /// </summary>
        protected virtual void ValidateModel(TMod model)
        {
            foreach (var sample in model.Samples)
            {
                var errors = _sampleValidator.DoValidation(sample, _applicationContext.ConnectionInfo.IsOracle);

                if (errors != null && errors.Any()) sample.Errors.AddRange(errors);
            }
        }

        /// <summary>
        /// The reason is resolved once, and one audit log box collects entries from all samples.
        /// The box's statements are appended only after every sample, so they follow all data
        /// statements in the batch.
        /// </summary>
        protected virtual async Task<IEnumerable<TRes>> AddSaveAllScript(QBulk qBulk, TMod model)
        {
            // When the reason carries an Id, the stored reason replaces the one sent; the reason
            // text passed down is null when no reason model was given.
            var ensuredReason = await EnsureReason(model.Reason);
            var auditTrailLogBox = _auditTrailLogBoxFactory.Get(ensuredReason);

            List<TRes> updatedResults = new();

            foreach (var sample in model.Samples)
            {
                // Every sample and analysis in one save shares the same DateTimeNow value.
                var results = await AddSaveSampleScript(qBulk, sample, _enrichSampleManager.DateTimeNow, auditTrailLogBox, ensuredReason?.Reason);
                updatedResults.AddRange(results);
            }
            _auditTrailLogBoxFactory.Save(qBulk, _applicationContext.ConnectionInfo.IsOracle, _applicationContext.ConnectionInfo.TimeZoneInMinutes);

            return updatedResults;
        }

        /// <summary>
        /// Returns an empty list for a sample that failed verification, adding no statements and no
        /// audit entries for it.
        /// </summary>
        protected virtual async Task<IEnumerable<TRes>> AddSaveSampleScript(QBulk qBulk, TSmp sample, DateTime dateTimeNow, IAuditTrailLogBox auditTrailLogBox, string reason)
        {
            List<TRes> updatedResults = new();

            if (sample.PassedVerification)
            {
                // One audit log per sample, opened as new or changed according to IsNew; the
                // analyses below open their own logs in the same box.
                var atLogSample = auditTrailLogBox.Add(AuditTrailConverter.ToFullSampleConfiguration(sample.AuditTrailConfigurationModel), sample.IsNew);

                // New samples go through AddInsertNewSampleScript, which adds nothing in this base
                // class; existing samples get an update script that carries the reason.
                if (sample.IsNew)
                    await AddInsertNewSampleScript(qBulk, sample, atLogSample);
                else
                    await AddUpdateSampleScript(qBulk, sample, atLogSample, reason);

                // Results from every analysis are gathered so the caller can refresh checksums and
                // run calculations for them.
                foreach (TAnl analysis in sample.Analyses)
                {
                    var results = AddSaveAnalysisScript(qBulk, sample, analysis, dateTimeNow, auditTrailLogBox, reason);
                    updatedResults.AddRange(results);
                }

                // Each default specification becomes one sample-type result spec statement; a spec
                // whose generated script is empty adds nothing.
                if (sample.DefaultSpecifications != null && sample.DefaultSpecifications.Any())
                {
                    foreach (var spec in sample.DefaultSpecifications)
                    {
                        var script = ResultSpecificationQueries.GenerateSampleTypeResultSpecsQuery(sample.SampleId, spec.AnalysisCode, spec.Analyte, spec, qBulk.DynamicParameters, _applicationContext);

                        if (!string.IsNullOrEmpty(script)) qBulk.Add(script);
                    }
                }
            }
            return updatedResults;
        }

        /// <summary>
        /// The base version adds no statement and returns an already completed task.
        /// </summary>
        protected virtual Task AddInsertNewSampleScript(QBulk qBulk, TSmp sample, IAuditTrailLog atLogSample)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Delegates the whole sample update, with its audit entries, to the sample logic, which
        /// writes into the shared bulk and its parameters.
        /// </summary>
        protected virtual Task AddUpdateSampleScript(QBulk qBulk, TSmp sample, IAuditTrailLog atLogSample, string reason)
        {
            _sampleLogic.ApplyUpdateScript(qBulk, qBulk.DynamicParameters, sample, atLogSample, _applicationContext.ConnectionInfo.IsOracle, reason);
            return Task.CompletedTask;
        }

        /// <summary>
        /// An analysis counts as new when it has no Origin. The steps run in a fixed order: fields,
        /// comment, special fields, results, then status. Status comes last, so it sees
        /// analysis.Results after the multi-component path has appended any generated NOT DETECTED
        /// results.
        /// </summary>
        protected virtual IEnumerable<TRes> AddSaveAnalysisScript(QBulk qBulk, TSmp sample, TAnl analysis, DateTime dateTimeNow, IAuditTrailLogBox auditTrailLogBox, string reason)
        {
            var isNewAnalysis = analysis.Origin == null;
            // Each analysis gets its own audit log, built from the sample's audit configuration
            // and opened as an addition when the analysis is new.
            var atLogAnalysis = auditTrailLogBox.Add(AuditTrailConverter.ToFullAnalysisConfiguration(sample.AuditTrailConfigurationModel), isNewAnalysis);

            AddUpdateAnalysisFieldsScript(qBulk, analysis, isNewAnalysis, dateTimeNow, atLogAnalysis);
            AddUpdateAnalysisCommentsScript(qBulk, analysis, atLogAnalysis, reason);
            AddUpdateAnalysisSpecialFieldsScript(qBulk, analysis, isNewAnalysis, atLogAnalysis);
            var updatedResults = AddUpdateAnalysisResultsScript(qBulk, analysis, atLogAnalysis);
            AnalysisStatusTransition(qBulk, analysis, atLogAnalysis);

            return updatedResults;
        }

        /// <summary>
        /// Removes every row for the listed analysis codes from one sample: rows keyed by sample
        /// and code, rows keyed by the combined object id, container links and result specs, plus
        /// two audit entries per code. A null code list or an empty sample number adds nothing.
        /// </summary>
        protected void AddRemoveAnalysisScript(QBulk qBulk, string sampleNo, IEnumerable<string> aCodes, IAuditTrailLog auditTrailLog, string reason)
        {
            if (aCodes == null || string.IsNullOrEmpty(sampleNo)) return;

            // The sample number is bound once as a parameter, and its placeholder is reused in
            // every statement.
            var qSampNo = qBulk.DynamicParameters.Param("sampNo", sampleNo, _applicationContext.ConnectionInfo.IsOracle);

            foreach (var aCode in aCodes)
            {
                // A parameter is created for each code before that code's statements are built.
                var qACode = qBulk.DynamicParameters.Param("aCode", aCode, _applicationContext.ConnectionInfo.IsOracle);

                // These tables carry SAMPNO and ACODE columns, so one statement per table removes
                // the analysis rows.
                var deleteAssociatedTableInSample = new string[] { "ANALYSIS", "NTRLTS", "RESULT", "REPLICATEGRAPHCONFIG", "RLSMPANL" };
                foreach (var assTable in deleteAssociatedTableInSample)
                {
                    string strDeleteStatement = $@"DELETE FROM {assTable} WHERE SAMPNO = {qSampNo} AND ACODE = {qACode}";

                    qBulk.Add(strDeleteStatement);
                }

                var deleteObjIdAssociatedTable = new string[] { "LABOBJCOMMENTS", "LABOBJOBJECTS", "LABOBJSPECINFO" };
                foreach (var assTable in deleteObjIdAssociatedTable)
                {
                    // OBJID joins sample and code with the _|_ separator used for analysis object
                    // ids, so S1 and PH give S1_|_PH. CONCAT is nested because Oracle's CONCAT
                    // takes exactly two arguments; both plain and replicate analysis object types
                    // are removed.
                    string strDeleteStatement = $@"DELETE FROM {assTable} WHERE OBJID = CONCAT({qSampNo},CONCAT('_|_', {qACode})) AND OBJTYPE IN ('SAMP_ANALYSIS','SAMP_ANALYSIS_REPL')";

                    qBulk.Add(strDeleteStatement);
                }

                // Container-analysis rows are keyed by container, so only the containers whose
                // header belongs to this sample lose the code.
                var contAnalSIQS = $@"DELETE FROM CONTAINER_ANALYSIS WHERE ACODE = {qACode} AND CONT_NO IN (SELECT CONT_NO FROM CONTAINER_HEADER WHERE OBJID = {qSampNo})";
                var delCompStdFromSample = $@"DELETE FROM RESULTSPECS WHERE OBJECTID = {qSampNo} AND ANALYSISCODE = {qACode} ";

                qBulk.Add(contAnalSIQS);
                qBulk.Add(delCompStdFromSample);

                // Two entries per code: an Added entry with the fixed text Analysis deleted, and a
                // Modified entry carrying the reason, passed with skipIfSilent: true.
                auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleNo, aCode, null, AuditTrailType.Added, "Analysis deleted").AddStringValues(aCode, null, "Analysis code"));
                auditTrailLog.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(sampleNo, aCode, null, AuditTrailType.Modified, reason).AddStringValues(aCode, null, "Analysis code"), skipIfSilent: true);
            }
        }

        /// <summary>
        /// Adjusts a few fields before the update statement, and only when the analysis belongs to
        /// an existing sample; on a new sample the fields are written as sent.
        /// </summary>
        protected virtual void AddUpdateAnalysisFieldsScript(QBulk qBulk, TAnl analysis, bool isNewAnalysis, DateTime dateTimeNow, IAuditTrailLog atLogAnalysis)
        {
            if (!analysis.IsNewSample)
            {
                if (isNewAnalysis)
                {
                    // The status is reset to pending (0) only when no result came from the defaults.
                    if (!analysis.Results.Any(r => r.AutomaticallyAddedFromDefault))
                    {
                        analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = 0;
                    }

                    // Both variables are always 0, so the two fields below are written as 0.
                    int? actual_field_id = 0;
                    int? actual_field_version_id = 0;

                    // A new analysis is neither QA/QC batched nor priced by hand.

                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Qbatched].QueryAlias] = actual_field_id;
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Apriceset].QueryAlias] = actual_field_version_id;
                }
                // The validation date and user are cleared on every save of an existing sample,
                // even for analyses that already exist.
                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Avaldate].QueryAlias] = null;
                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Avaluser].QueryAlias] = null;
            }

            // The analysis statement is generated from the field map and inserts or updates
            // according to isNewAnalysis.
            qBulk.Add(_analysisQueries.GenerateUpdateScript(qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, analysis.AnalysisFields, isNewAnalysis, useMapping: true));

            // Audit entries come from comparing the stored fields, which are null for a new
            // analysis, with the fields being saved.
            var auditTrails = _auditTrailLogic.GetAnalysisAuditTrails(analysis.SampleId, analysis.AnalysisCode, analysis.Origin?.AnalysisFields, analysis.AnalysisFields, isNewAnalysis);

            // The third argument is true only for a Modified entry whose ChangedItem also has an
            // Added entry in the same list; formatting with F gives the enum member name to
            // compare with AuditType.
            foreach (var auditTrail in auditTrails)
                atLogAnalysis.Add(auditTrail, true, auditTrail.AuditType == AuditTrailType.Modified.ToString("F") && auditTrails.Any(at => at != auditTrail && at.ChangedItem == auditTrail.ChangedItem && at.AuditType == AuditTrailType.Added.ToString("F")));

        }

        /// <summary>
        /// Runs only when the comment key is present among the analysis fields, even with a null
        /// value; without the key the stored comment is left alone.
        /// </summary>
        protected virtual void AddUpdateAnalysisCommentsScript(QBulk qBulk, TAnl analysis, IAuditTrailLog atLogAnalysis, string reason)
        {
            if (analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Comment].QueryAlias))
            {
                var commentText = (string)analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Comment].QueryAlias];
                // For sample S1 and code PH the comment is saved as comment number 1 of object
                // S1_|_PH with type SAMP_ANALYSIS, and insertOnly is turned off.
                qBulk.Add(_labObjCommentsQueries.GenerateSaveCommentScript(qBulk.DynamicParameters, new LabObjCommentModel { ObjectType = "SAMP_ANALYSIS", ObjectId = analysis.SampleId + "_|_" + analysis.AnalysisCode, CommentText = commentText, CommentNumber = 1 }, insertOnly: false));

                // The old value comes from Origin; for a new analysis it is null.
                var origValue = (string)analysis.Origin?.AnalysisFields[AnalysisMapping.Map[AnalysisField.Comment].QueryAlias];
                // Logged as a Modified entry with the reason, under the item CT_ followed by the
                // code, such as CT_PH.
                atLogAnalysis.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Modified, reason)
                    .AddStringValues(origValue, commentText, "CT_" + analysis.AnalysisCode));
            }
        }

        /// <summary>
        /// There are two paths. A new analysis whose special fields contain SINFOFRM gets only the
        /// default-form script and no audit entries; in every other case the sent fields are
        /// matched to the stored ones by name.
        /// </summary>
        protected virtual void AddUpdateAnalysisSpecialFieldsScript(QBulk qBulk, TAnl analysis, bool isNewAnalysis, IAuditTrailLog atLogAnalysis)
        {
            if (isNewAnalysis && analysis.SpecialFields != null)
            {
                if (analysis.SpecialFields.Any(x => x.Key.Equals("SINFOFRM")))
                {
                    // The return skips every other special field sent with the new analysis.
                    specialFieldsQueries.ApplyAddAnalysisDefaultScript(qBulk, qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, analysis.SpecialFields["SINFOFRM"]);
                    return;
                }
            }

            // Nothing happens for a null or empty map.
            if (analysis.SpecialFields != null && analysis.SpecialFields.Count > 0)
            {
                var allSpecFields = new List<SpecFieldModel>();

                if (analysis.Origin != null)
                {
                    // Inner join on field name, case-sensitive: only fields that are both stored
                    // and sent are written, taking form data from the stored field and the value
                    // from the sent one. A sent name with no stored field is dropped.
                    allSpecFields = analysis.Origin.SpecFields.Join(analysis.SpecialFields, osf => osf.FieldName, sf => sf.Key,
                        (osf, sf) => new SpecFieldModel
                        {
                            ObjectId = analysis.SampleId + "_|_" + analysis.AnalysisCode,
                            ObjectType = "SAMP_ANALYSIS",
                            FieldName = osf.FieldName,
                            FormNo = osf.FormNo,
                            FormName = osf.FormName,
                            FieldNumber = osf.FieldNumber,
                            FieldValue = sf.Value,
                            FieldPrompt = osf.FieldPrompt
                        }).ToList();

                    // An analysis with no Origin gets no update script from this block.
                    specialFieldsQueries.ApplyUpdateScript(qBulk, qBulk.DynamicParameters, allSpecFields);
                }

                // Each sent field with a stored counterpart gets a Modified audit entry named
                // SI_SI, then the field number, then the field name; number 3 and name COLOR give
                // SI_SI3_COLOR.
                foreach (var changedSpecField in analysis.SpecialFields)
                {
                    var origSpecField = analysis.Origin?.SpecFields.FirstOrDefault(sf => sf.FieldName == changedSpecField.Key);

                    if (origSpecField != null)
                    {

                        var atItemTextFormat = $@"SI_SI{origSpecField.FieldNumber}_{origSpecField.FieldName}";
                        var atLogSpecField = _auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, analysis.Analyte, AuditTrailType.Modified, null)
                            .AddStringValues(origSpecField.FieldValue, changedSpecField.Value?.ToString(), atItemTextFormat);

                        atLogAnalysis.Add(atLogSpecField);
                    }
                }
            }
        }

        /// <summary>
        /// Deleted results are scripted first, then the analysis type chooses one path. Narrative
        /// results are written but not returned, so checksums and calculations skip them. Every
        /// type other than narrative and multi-component goes to the single-result path.
        /// </summary>
        protected virtual IEnumerable<TRes> AddUpdateAnalysisResultsScript(QBulk qBulk, TAnl analysis, IAuditTrailLog atLogAnalysis)
        {
            AddDeleteAnalysisResultsScript(qBulk, analysis, atLogAnalysis);

            if (analysis.AnalysisType == AnalysisType.Narrative)
            {
                AddUpdateNarrativeResultsScript(qBulk, analysis, atLogAnalysis);
            }
            else if (analysis.AnalysisType == AnalysisType.MultiComponent)
            {
                return AddUpdateMultiComponentResultsScript(qBulk, analysis, atLogAnalysis);
            }
            else
            {
                return AddUpdateSingleAnalysisResultsScript(qBulk, analysis, atLogAnalysis);

            }
            return new TRes[0];
        }

        protected virtual void AddDeleteAnalysisResultsScript(QBulk qBulk, TAnl analysis, IAuditTrailLog atLogAnalysis)
        {
            // Runs only when there are deleted analytes; whether the analysis is narrative is
            // passed on to the query builder.
            if (analysis.DeletedResults != null && analysis.DeletedResults.Any())
            {
                _resultQueries.GenerateDeleteResultsScript(qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, analysis.DeletedResults, analysis.AnalysisType == AnalysisType.Narrative)
                    .ToList().ForEach(x => qBulk.Add(x));

                foreach (var analyte in analysis.DeletedResults)
                {
                    // Audit entries are written for an analyte that Origin holds, that is one
                    // actually stored and now deleted. The comparison ignores case.
                    if (analysis.Origin != null && analysis.Origin.Results.Any(x => ((string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower() == analyte?.ToLower()))
                    {
                        // Two entries per deleted analyte under the item AH__, code, underscore,
                        // analyte (for example AH__PH_LEAD): an Added entry with the text
                        // Component deleted, and a Modified entry passed with skipIfSilent: true.
                        atLogAnalysis.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, analyte, AuditTrailType.Added, "Component deleted")
                            .AddStringValues(analyte, null, $@"AH__{analysis.AnalysisCode}_{analyte}"));

                        atLogAnalysis.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, analyte, AuditTrailType.Modified)
                            .AddStringValues(analyte, null, $@"AH__{analysis.AnalysisCode}_{analyte}"), skipIfSilent: true);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first result counts for a narrative analysis, and nothing happens when there
        /// are no results.
        /// </summary>
        protected virtual void AddUpdateNarrativeResultsScript(QBulk qBulk, TAnl analysis, IAuditTrailLog atLogAnalysis)
        {
            if (analysis.AnalysisType != AnalysisType.Narrative || !analysis.Results.Any()) return;

            var result = analysis.Results.First();
            // A value sent in the result wins; without the key the stored narrative value is used,
            // so the checksum and the audit entry use the value that will end up in the database.
            var newValue = result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Ntresult].QueryAlias) ?
                (string)result.ResultFields[ResultMapping.Map[ResultField.Ntresult].QueryAlias] :
                (string)result.Origin?.ResultFields[ResultMapping.Map[ResultField.Ntresult].QueryAlias];

            var narrativeResult = new NarrativeResultModel
            {
                SampleId = analysis.SampleId,
                AnalysisCode = analysis.AnalysisCode,
                NarativeResult = newValue
            };

            // Logged as a long string change under R1_ followed by the code, with the old value
            // taken from Origin.
            atLogAnalysis.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(analysis.SampleId, analysis.AnalysisCode, null, AuditTrailType.Modified)
                .AddLongStringValues((string)result.Origin?.ResultFields[ResultMapping.Map[ResultField.Ntresult].QueryAlias], newValue, $@"R1_{analysis.AnalysisCode}"));

            // The checksum covers sample, analysis code and narrative text, and is handed to the
            // update statement instead of being refreshed after execution.
            string checksum = _checksumGenerator.GenerateChecksum(narrativeResult);

            qBulk.Add(_resultQueries.GenerateUpdateNarrativeScript(qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, result.ResultFields, checksum, true));
        }

        /// <summary>
        /// Writes multi-component results, including the report-all case. When repAll holds, empty
        /// values are written as NOT DETECTED, and missing spec analytes and stored empty results
        /// are filled in the same way. Every written result is returned, and generated ones are
        /// appended to analysis.Results.
        /// </summary>
        protected virtual IEnumerable<TRes> AddUpdateMultiComponentResultsScript(QBulk qBulk, TAnl analysis, IAuditTrailLog atLogAnalysis)
        {
            List<TRes> addUpdateResults = new();
            if (analysis.AnalysisType == AnalysisType.MultiComponent)
            {
                // Analytes present after the save: stored analytes minus deleted ones, plus those
                // sent. Except compares case-sensitively here, while the later spec lookup ignores
                // case. With stored A and B, deleted B and sent C, the array is A, C.
                var inDatabaseAnalyte = (analysis.Origin?.Results.Select(r => (string)r.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias]) ?? new string[0])
                    .Except(analysis.DeletedResults)
                    .Union(analysis.Results.Select(r => r.Analyte))
                    .Distinct()
                    .ToArray() ?? new string[0];

                // Holds result values, not analytes: the stored values of results that are neither
                // deleted nor resent with a result value, plus every sent result value. Union
                // removes duplicates, so several empty values count once.
                List<string> storedAnalyte = (analysis.Origin?.Results
                        .Where(x => !analysis.DeletedResults.Any(y => y?.ToLower() == ((string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower()))
                        .Where(x => !analysis.Results.Any(y => y.Analyte?.ToLower() == ((string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower()
                            && y.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias)))
                        .Select(r => (string)r.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]) ?? new string[0])
                    .Union(
                         analysis.Results.Where(r => r.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias))
                         .Select(r => (string)r.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias])
                    )
                    .ToList();

                // repAll needs the RepAll right and at least one value in storedAnalyte that is
                // non-empty. An empty value counts only if a stored, non-deleted result has
                // HasValidResult equal to 1. Values empty and 5.2 give true; an empty list gives
                // false.
                bool repAll = analysis.AccessRightsAndPermissions.RepAll && storedAnalyte.Any(x =>
                {
                    if (string.IsNullOrEmpty(x))
                        return analysis.Origin != null && analysis.Origin.Results
                            .Where(z => !analysis.DeletedResults.Any(y => y.ToLower() == ((string)z.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower()))
                            .Any(y => (y.ResultFields["HasValidResult"] as int?) == 1);
                    else
                        return true;
                });

                foreach (var result in analysis.Results)
                {
                    // A result with no Origin that did not come from a spec is a user-added
                    // component and gets Added and Modified audit entries under AH__, code,
                    // underscore, analyte.
                    if (result.Origin == null && (result.Specification == null || !result.Specification.FromSpec))
                    {
                        atLogAnalysis.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(result.SampleId, result.AnalysisCode, result.Analyte, AuditTrailType.Added, "Component added")
                            .AddStringValues(null, result.Analyte, $@"AH__{result.AnalysisCode}_{result.Analyte}"));

                        atLogAnalysis.Add(_auditTrailLogic.GetBasicAuditTrailAnalysis(result.SampleId, result.AnalysisCode, result.Analyte, AuditTrailType.Modified)
                            .AddStringValues(null, result.Analyte, $@"AH__{result.AnalysisCode}_{result.Analyte}"), false, true);
                    }

                    // The effective value is the sent one when present, else the stored one; NOT
                    // DETECTED is written into the fields only when that value is empty and repAll
                    // holds.
                    var resultValue = result.ResultFields.Keys.Contains(ResultMapping.Map[ResultField.Result].QueryAlias) ?
                                                (string)result.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias] :
                                                (string)result.Origin?.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias];

                    if (repAll && string.IsNullOrEmpty(resultValue))
                        result.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias] = "NOT DETECTED";

                    // Defaults apply only to new results, while violation fields are recomputed
                    // for every result before its statement is built.
                    PopulateResultDefaults(result);
                    PopulateResultViolation(result);

                    // Inserted when there is no Origin, updated otherwise.
                    qBulk.Add(_resultQueries.GenerateUpdateScript(qBulk.DynamicParameters, result.SampleId, result.AnalysisCode, result.Analyte, result.ResultFields, isNew: result.Origin == null, useMapping: true));
                    addUpdateResults.Add(result);

                    foreach (var auditTrail in _auditTrailLogic.GetResultAuditTrails(result.SampleId, result.AnalysisCode, result.Analyte, result.Origin?.ResultFields, result.ResultFields))
                        atLogAnalysis.Add(auditTrail);
                }

                if (repAll)
                {
                    // Spec analytes marked FromSpec that are missing from inDatabaseAnalyte,
                    // compared ignoring case, each get a new NOT DETECTED result, which is
                    // inserted and appended to analysis.Results.
                    var repAllSpecs = analysis.Specifications?.Where(x => x.FromSpec && !inDatabaseAnalyte.Contains(x.Analyte, StringComparer.InvariantCultureIgnoreCase)).ToArray() ?? new TSpec[0];
                    foreach (var spec in repAllSpecs)
                    {
                        TRes result = new TRes { Specification = spec };
                        result.ResultFields.Add(ResultMapping.Map[ResultField.Result].QueryAlias, "NOT DETECTED");
                        result.SampleId = analysis.SampleId;
                        result.AnalysisCode = analysis.AnalysisCode;
                        result.Analyte = spec.Analyte;
                        analysis.Results.Add(result);

                        PopulateResultDefaults(result);
                        PopulateResultViolation(result);

                        qBulk.Add(_resultQueries.GenerateUpdateScript(qBulk.DynamicParameters, analysis.SampleId, analysis.AnalysisCode, result.Analyte, result.ResultFields, isNew: true, useMapping: true));
                        addUpdateResults.Add(result);

                        foreach (var auditTrail in _auditTrailLogic.GetResultAuditTrails(analysis.SampleId, analysis.AnalysisCode, result.Analyte, null, result.ResultFields))
                            atLogAnalysis.Add(auditTrail);
                    }

                    // Stored results that are not deleted, not in the current results list and
                    // have an empty stored value are updated to NOT DETECTED. The query is
                    // evaluated after the loop above, so results that loop appended are already
                    // part of analysis.Results.
                    var specifications = analysis.Origin?.Results
                        .Where(x => !analysis.DeletedResults.Any(y => y?.ToLower() == ((string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower()))
                        .Where(x => !analysis.Results.Any(y => y.Analyte?.ToLower() == ((string)x.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias])?.ToLower()))
                        .Where(x => string.IsNullOrEmpty((string)x.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias]))
                        .ToArray() ?? new ResultSyncModel[0];
                    foreach (var spec in specifications)
                    {
                        // The new object keeps the stored row as Origin, so it is written as an
                        // update; defaults and violation fields are not applied to it.
                        TRes result = new TRes()
                        {
                            SampleId = (string)spec.ResultFields[ResultMapping.Map[ResultField.Sampno].QueryAlias],
                            AnalysisCode = (string)spec.ResultFields[ResultMapping.Map[ResultField.Acode].QueryAlias],
                            Analyte = (string)spec.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias],
                            Origin = spec
                        };
                        // Only the analyte and the result value are written for these rows.
                        result.ResultFields = new Dictionary<string, object> { { ResultMapping.Map[ResultField.Analyte].QueryAlias, result.Analyte }, { ResultMapping.Map[ResultField.Result].QueryAlias, "NOT DETECTED" } };
                        string sqlUpdateResult = _resultQueries.GenerateUpdateScript(qBulk.DynamicParameters, result.SampleId, result.AnalysisCode, result.Analyte, result.ResultFields, isNew: false, useMapping: true);
                        qBulk.Add(sqlUpdateResult);
                        addUpdateResults.Add(result);
                        analysis.Results.Add(result);
                        foreach (var auditTrail in _auditTrailLogic.GetResultAuditTrails(analysis.SampleId, analysis.AnalysisCode, result.Analyte, null, result.ResultFields))
                            atLogAnalysis.Add(auditTrail);
                    }
                }
            }
            return addUpdateResults;
        }

        /// <summary>
        /// Single-result analyses: only the first result is used. Bottle/container analyses are
        /// excluded and write no results here.
        /// </summary>
        protected virtual IEnumerable<TRes> AddUpdateSingleAnalysisResultsScript(QBulk qBulk, TAnl analysis, IAuditTrailLog atLogAnalysis)
        {
            // Returns an empty list for the excluded types or when no result is left to write.
            List<TRes> addUpdateResults = new();
            if (analysis.AnalysisType != AnalysisType.Narrative
                    && analysis.AnalysisType != AnalysisType.BottleContainer
                    && analysis.AnalysisType != AnalysisType.MultiComponent)
            {
                var result = analysis.Results.FirstOrDefault();

                // When the analysis carries an analyst field, the stored result is reloaded so the
                // analyst can be copied into the result, even when no result was sent. This is
                // skipped when results are being deleted.
                if (analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias))
                {
                    if (result == null && analysis.DeletedResults.Count() == 0)
                    {
                        var origResult = analysis.Origin?.Results.FirstOrDefault();
                        if (origResult != null)
                        {
                            // The analyte comes from the stored first result, and keeping Origin
                            // makes the write an update rather than an insert.
                            result = new TRes()
                            {
                                SampleId = analysis.SampleId,
                                AnalysisCode = analysis.AnalysisCode,
                                Analyte = (string)origResult.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias],
                                Origin = origResult
                            };
                        }
                    }

                    // The analyst value is copied as it is, null included.
                    if (result != null)
                        result.ResultFields[ResultMapping.Map[ResultField.Analyst].QueryAlias] = analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias];
                }
                if (result != null)
                {
                    // Defaults are applied only to a result without Origin; violation fields are
                    // then recomputed.
                    PopulateResultDefaults(result);
                    PopulateResultViolation(result);

                    qBulk.Add(_resultQueries.GenerateUpdateScript(qBulk.DynamicParameters, result.SampleId, result.AnalysisCode, result.Analyte, result.ResultFields, isNew: result.Origin == null, useMapping: true));
                    addUpdateResults.Add(result);
                    foreach (var auditTrail in _auditTrailLogic.GetResultAuditTrails(result.SampleId, result.AnalysisCode, result.Analyte, result.Origin?.ResultFields, result.ResultFields))
                        atLogAnalysis.Add(auditTrail);
                }
            }
            return addUpdateResults;
        }

        /// <summary>
        /// With an Id, the stored reason is fetched and returned in place of the one given; a null
        /// model or one without an Id comes back unchanged.
        /// </summary>
        protected virtual async Task<AuditTrailReasonModel> EnsureReason(AuditTrailReasonModel reasonModel)
        {
            if (reasonModel?.Id.HasValue == true)
                return await _auditTrailQueries.GetReasonById(reasonModel.Id.Value);
            return reasonModel;
        }

        /// <summary>
        /// Fills missing fields on new results only; a key that is present, even with a null value,
        /// is left as it is. Dilution factor 1, result part MEAN_AVG and replicate 0 are fixed
        /// values, while MDL, PQL, unit and method come from the specification when there is one.
        /// </summary>
        protected virtual void PopulateResultDefaults(TRes result)
        {
            if (result.Origin != null) return;

            if (!result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.DilutionFactor].QueryAlias))
                result.ResultFields[ResultMapping.Map[ResultField.DilutionFactor].QueryAlias] = 1;
            if (!result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.ResultPart].QueryAlias))
                result.ResultFields[ResultMapping.Map[ResultField.ResultPart].QueryAlias] = ResultValueParts.MEAN_AVG;
            if (!result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.ReplNum].QueryAlias))
                result.ResultFields[ResultMapping.Map[ResultField.ReplNum].QueryAlias] = 0;

            var spec = result.Specification;
            if (spec == null) return;
            if (!result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Mdl].QueryAlias))
                result.ResultFields[ResultMapping.Map[ResultField.Mdl].QueryAlias] = spec.Mdl;
            if (!result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Pql].QueryAlias))
                result.ResultFields[ResultMapping.Map[ResultField.Pql].QueryAlias] = spec.Pql;
            if (!result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Unit].QueryAlias))
                result.ResultFields[ResultMapping.Map[ResultField.Unit].QueryAlias] = spec.Unit;
            if (!result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Method].QueryAlias))
                result.ResultFields[ResultMapping.Map[ResultField.Method].QueryAlias] = spec.Method;
        }

        /// <summary>
        /// The observed value is the sent result if present, else the stored one, and is checked
        /// against the specification. ViolationType is always written. Value, date and user are set
        /// on a violation and cleared to null otherwise, so a result that stops violating loses its
        /// old details. The date is DateTime.UtcNow, not the save timestamp used elsewhere.
        /// </summary>
        protected virtual void PopulateResultViolation(TRes result)
        {
            var observedResult = result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.Result].QueryAlias) ?
                (string)result.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias] :
                (string)result.Origin?.ResultFields[ResultMapping.Map[ResultField.Result].QueryAlias];

            var (vType, vDetail) = ResultViolationConverter.ToViolation(result.Specification, observedResult);

            result.ResultFields[ResultMapping.Map[ResultField.ViolationType].QueryAlias] = vType;

            if (vType != ResultViolationType.NoViolation)
            {
                result.ResultFields[ResultMapping.Map[ResultField.ViolationValue].QueryAlias] = vDetail;
                result.ResultFields[ResultMapping.Map[ResultField.ViolationDate].QueryAlias] = DateTime.UtcNow;
                result.ResultFields[ResultMapping.Map[ResultField.ViolationUser].QueryAlias] = _applicationContext.UserName;
            }
            else
            {
                result.ResultFields[ResultMapping.Map[ResultField.ViolationValue].QueryAlias] = null;
                result.ResultFields[ResultMapping.Map[ResultField.ViolationDate].QueryAlias] = null;
                result.ResultFields[ResultMapping.Map[ResultField.ViolationUser].QueryAlias] = null;
            }

        }

        /// <summary>
        /// Calculation runs on the keys of every written result. Each returned sample number marks
        /// the matching sample IsCalculated, ignoring case, and a number with no matching sample is
        /// skipped.
        /// </summary>
        protected virtual void Calculate(TMod model, IEnumerable<TRes> updatedResults)
        {
            // make calcs now
            foreach (var sampno in _calculationLogic.Calculate(updatedResults.Select(x => new ResultKeyModel { SampleId = x.SampleId, AnalysisCode = x.AnalysisCode, Analyte = x.Analyte })))
            {
                var sample = model.Samples.FirstOrDefault(x => x.SampleId.Equals(sampno, StringComparison.InvariantCultureIgnoreCase));
                if (sample != null) sample.IsCalculated = true;
            }
        }

        /// <summary>
        /// Status is set through the transition manager, which adds its statements to the bulk and
        /// its entries to the analysis log.
        /// </summary>
        protected virtual void AnalysisStatusTransition(QBulk qBulk, TAnl analysis, IAuditTrailLog auditTrailLog)
        {
            _analysisStatusTransitionsManager.SetAnalysisStatus(qBulk, analysis, auditTrailLog);
        }

    }

}
