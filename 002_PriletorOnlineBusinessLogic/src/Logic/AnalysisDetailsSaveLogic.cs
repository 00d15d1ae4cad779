/*
 * Extends the shared total-save pipeline for analysis details with optimistic-concurrency checks
 * and attachment handling. Before the base class queues the analysis save, the stored analysis
 * modification date is compared with the one the client loaded. Results are checked the same way
 * before the base queues result updates. After the base analysis script, attachment description
 * edits and deletions go into the same QBulk and are logged under one sample-level audit entry.
 * Calculation is skipped when the model asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.BusinessLogic.Models;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic
{
    public sealed class AnalysisDetailsSaveLogic : TotalSaveLogic<
        AnalysisDetailsModel,
        AnalysisDetailsSampleModel,
        AnalysisDetailsAnalysisModel,
        AnalysisDetailsResultModel,
        AnalysisDetailsSpecModel>, IAnalysisDetailsSaveLogic
    {
        /// <summary>
        /// Builds the attachment update and delete scripts; it is used only after the base analysis
        /// script has been added.
        /// </summary>
        private readonly IFileLogic _fileLogic;

        /// <summary>
        /// Every dependency except fileLogic goes straight to the base pipeline.
        /// </summary>
        public AnalysisDetailsSaveLogic(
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
            IDateCalculationManager<
                AnalysisDetailsModel,
                AnalysisDetailsSampleModel,
                AnalysisDetailsAnalysisModel,
                AnalysisDetailsResultModel,
                AnalysisDetailsSpecModel> dateCalculationManager,
            IStatusTransitionsTotalAnalysisManager<
                AnalysisDetailsAnalysisModel,
                AnalysisDetailsResultModel,
                AnalysisDetailsSpecModel> analysisStatusTransitionsManager,
            ISampleValidator<
                AnalysisDetailsAnalysisModel,
                AnalysisDetailsResultModel,
                AnalysisDetailsSpecModel> sampleValidator,
            IChecksumGenerator checksumGenerator,
            IFileLogic fileLogic,
            IEnrichAnalysisDetailsManager enrichAnalysisManager)
            : base(
                applicationContext,
                auditTrailLogBoxFactory,
                sampleLogic,
                calculationLogic,
                configurationLogic,
                accessRightLogic,
                auditTrailLogic,
                pricingLogic,
                sampleQueries,
                analysisQueries,
                resultQueries,
                specialFieldsQueries,
                resultSpecificationQueries,
                pickListQueries,
                collectionGroupQueries,
                labObjCommentsQueries,
                systemManagerQueries,
                auditTrailQueries,
                queryExecutor,
                dateCalculationManager,
                analysisStatusTransitionsManager,
                sampleValidator,
                checksumGenerator,
                enrichAnalysisManager)
        {
            _fileLogic = fileLogic;
        }

        protected override IEnumerable<AnalysisDetailsResultModel> AddSaveAnalysisScript(
            QBulk qBulk,
            AnalysisDetailsSampleModel sample,
            AnalysisDetailsAnalysisModel analysis,
            DateTime dateTimeNow,
            IAuditTrailLogBox auditTrailLogBox,
            string reason)
        {
            // With Origin null, the field lookup is skipped and null is passed to the cast.
            var origModified = TypeUtils.Cast<DateTime?>(analysis.Origin?.AnalysisFields[
                    AnalysisMapping.Map[AnalysisField.Amoddate].QueryAlias]);
            // A mismatch throws unless ForceUpdate is exactly true; a null flag counts as not
            // forced. Example: the client loaded 10:00 and another user saved at 10:05, so the
            // origin holds 10:05, which differs from 10:00 and throws. The check runs before the
            // base call, so no analysis script is queued.
            if (origModified != analysis.OriginModified && analysis.ForceUpdate != true)
            {
                throw new OverwritingException("The Analysis was changed by another user.");
            }

            // The base result list is returned unchanged at the end; attachment handling does not
            // alter it.
            var resultOrig = base.AddSaveAnalysisScript(qBulk, sample, analysis, dateTimeNow, auditTrailLogBox, reason);

            // add editFile and removeFile
            var atSampleLog = auditTrailLogBox.Add(sample.AuditTrailConfigurationModel.ToFullLabobjobjectConfiguration(), false);

            // Edits and removals are handled separately, and each only when its list is non-null
            // and non-empty.
            if (analysis.AttachmentsDiff?.Changed != null && analysis.AttachmentsDiff.Changed.Any())
            {
                foreach (var editFile in analysis.AttachmentsDiff.Changed)
                {
                    // Null entries in the changed list are skipped.
                    if (editFile != null)
                    {
                        // The original attachment is matched on ObjType, ObjId and ObjNumb
                        // together; with no match, null is passed on as the original.
                        var origFileInfo = analysis.OriginAttachments.FirstOrDefault(x =>
                            editFile.ObjType == x.ObjType && editFile.ObjId == x.ObjId &&
                            editFile.ObjNumb == x.ObjNumb);
                        _fileLogic.ApplyUpdateFileDescScript(
                            qBulk,
                            editFile,
                            origFileInfo,
                            atSampleLog,
                            reason);
                    }
                }
            }

            if (analysis.AttachmentsDiff?.Removed != null && analysis.AttachmentsDiff.Removed.Any())
            {
                // Removals are keyed by the sample id and analysis code joined with "_|_", so
                // sample "S1" with code "PH" gives "S1_|_PH". Only the ObjNumb of each removed
                // item is passed, along with the original attachment list.
                _fileLogic.ApplyDeleteScript(
                    qBulk,
                    sample.SampleId + "_|_" + analysis.AnalysisCode,
                    "SAMP_ANALYSIS",
                    analysis.AttachmentsDiff.Removed.Select(val => val.ObjNumb).ToArray(),
                    analysis.OriginAttachments,
                    "SAMP_ANALYSIS",
                    atSampleLog,
                    reason);
            }

            return resultOrig;
        }

        /// <summary>
        /// Checks every client-edited result against its stored modification date before the base
        /// class queues result updates.
        /// </summary>
        protected override IEnumerable<AnalysisDetailsResultModel> AddUpdateAnalysisResultsScript(
            QBulk qBulk,
            AnalysisDetailsAnalysisModel analysis,
            IAuditTrailLog atLogAnalysis)
        {
            // For a non-single analysis, each original result is paired with the client result
            // that has the same analyte. Original results with no client counterpart are not
            // checked.
            if (analysis.AnalysisCode.ToAnalysisType() != AnalysisType.SingleAnalysis)
            {
                foreach (var resOrig in analysis.Origin.Results)
                {
                    var res = analysis.Results.FirstOrDefault(r =>
                        r.Analyte == (string)resOrig.ResultFields[ResultMapping.Map[ResultField.Analyte].QueryAlias]);

                    var resOrigModified = TypeUtils.Cast<DateTime?>(resOrig.ResultFields[ResultMapping.Map[ResultField.ResultModDate].QueryAlias]);
                    // Throws only when a paired result exists, its loaded date differs from the
                    // stored one, and ForceUpdate is not true.
                    if (res != null && res.OriginModified != resOrigModified && res.ForceUpdate != true)
                    {
                        throw new OverwritingException("The Result was changed by another user.");
                    }
                }
            }
            else
            {
                // For a single analysis, only the first result on each side is compared, without
                // analyte matching. If either list is empty, no check is made.
                var resOrig = analysis.Origin.Results.FirstOrDefault();
                var res = analysis.Results.FirstOrDefault();
                if (resOrig != null && res != null)
                {
                    var origModified = TypeUtils.Cast<DateTime?>(resOrig.ResultFields[ResultMapping.Map[ResultField.ResultModDate].QueryAlias]);
                    if (origModified != res.OriginModified && res.ForceUpdate != true)
                    {
                        throw new OverwritingException("The Result was changed by another user.");
                    }
                }
            }

            // This is reached only when no conflict was found, so result scripts are never queued
            // for a stale result.
            return base.AddUpdateAnalysisResultsScript(qBulk, analysis, atLogAnalysis);
        }

        protected override void Calculate(AnalysisDetailsModel model, IEnumerable<AnalysisDetailsResultModel> updatedResults)
        {
            // When SkipCalculation is set, no calculation runs for any updated result.
            if (model.SkipCalculation)
            {
                return;
            }

            base.Calculate(model, updatedResults);
        }
    }
}
