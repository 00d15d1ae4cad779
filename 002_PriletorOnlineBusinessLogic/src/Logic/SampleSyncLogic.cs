/*
 * Saves samples that arrive through sync by building on the generic total-save logic, and adds two
 * steps around the base save. Before the save script is built, a new sample with no errors gets a
 * fixed owner and the SAMP_READY_TO_COLLECT state. After the base save, and only when state
 * transitions are requested, each verified sample whose current state is one of three collection
 * states goes through a manual workflow transition. The transition uses the connection, user and
 * checksum settings of the application context. A refused transition adds a validation error to
 * the sample, while an exception is logged and otherwise ignored.
 */
using Dapper;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using CalroTec;
using Newtonsoft.Json;
using Serilog;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic
{
    public sealed class SampleSyncLogic : TotalSaveLogic<SyncModel, SyncSampleModel, SyncAnalysisModel, SyncResultModel, SyncSpecModel>, ISampleSyncLogic
    {
        /// <summary>
        /// Kept so that SaveAsync can read the connection string, database kind, user id, Hsec,
        /// checksum version and time zone offset for the manual transition.
        /// </summary>
        private readonly IApplicationContext _applicationContext;

        /// <summary>
        /// Every dependency goes to the base constructor unchanged; this class keeps only the
        /// application context for itself.
        /// </summary>
        public SampleSyncLogic(
            IAnalysisQueries analysisQueries,
            IApplicationContext applicationContext,
            IResultSpecificationQueries resultSpecificationQueries,
            IAuditTrailLogBoxFactory auditTrailLogBoxFactory,
            ISampleLogic sampleLogic,
            ICalculationLogic calculationLogic,
            IConfigurationLogic configurationLogic,
            IAccessRightLogic accessRightLogic,
            IAuditTrailLogic auditTrailLogic,
            IPricingLogic pricingLogic,
            ISampleQueries sampleQueries,
            IResultQueries resultQueries,
            ISpecialFieldsQueries specialFieldsQueries,
            IPickListQueries pickListQueries,
            ICollectionGroupQueries collectionGroupQueries,
            ILabObjCommentsQueries labObjCommentsQueries,
            ISystemManagerQueries systemManagerQueries,
            IAuditTrailQueries auditTrailQueries,
            IQueryExecutor queryExecutor,
            IDateCalculationManager<SyncModel, SyncSampleModel, SyncAnalysisModel, SyncResultModel, SyncSpecModel> dateCalculationManager,
            IStatusTransitionsTotalAnalysisManager<SyncAnalysisModel, SyncResultModel, SyncSpecModel> analysisStatusTransitionsManager,
            ISampleValidator<SyncAnalysisModel, SyncResultModel, SyncSpecModel> sampleValidator,
            IChecksumGenerator checksumGenerator,
            IEnrichTotalSampleManager<SyncModel, SyncSampleModel, SyncAnalysisModel, SyncResultModel, SyncSpecModel> enrichSampleManager
            ) : base(applicationContext, auditTrailLogBoxFactory, sampleLogic, calculationLogic, configurationLogic, accessRightLogic, auditTrailLogic, pricingLogic, sampleQueries, analysisQueries, resultQueries, specialFieldsQueries, resultSpecificationQueries, pickListQueries, collectionGroupQueries, labObjCommentsQueries, systemManagerQueries, auditTrailQueries, queryExecutor, dateCalculationManager, analysisStatusTransitionsManager, sampleValidator, checksumGenerator, enrichSampleManager)
        {
            _applicationContext = applicationContext;
        }
        #region Properties
        public override bool SkipCheckRoles => true;
        #endregion Properties

        /// <summary>
        /// The defaults are written into the sample's fields before the base call, so the script
        /// the base builds already contains them.
        /// </summary>
        protected override Task<IEnumerable<SyncResultModel>> AddSaveSampleScript(QBulk qBulk, SyncSampleModel sample, DateTime dateTimeNow, IAuditTrailLogBox auditTrailLogBox, string reason)
        {
            // Existing samples and samples that already carry errors are not touched, so a stored
            // owner or state is never overwritten here.
            if (sample.IsNew && !sample.Errors.Any())
            {
                // The owner is written as the string "1" under the field's query alias, the key
                // the sample fields use.
                sample.SampleFields[SampleMapping.Map[SampleField.Owner].QueryAlias] = "1";
                sample.SampleFields[SampleMapping.Map[SampleField.CurrentState].QueryAlias] = "SAMP_READY_TO_COLLECT";
            }
            return base.AddSaveSampleScript(qBulk, sample, dateTimeNow, auditTrailLogBox, reason);
        }

        /// <summary>
        /// Transitions start only after the base save has finished, so each new sample already
        /// exists when the state manager acts on it. Errors found here go onto the samples of the
        /// passed model, and the base result is returned as it is.
        /// </summary>
        public override async Task<SyncModel> SaveAsync(SyncModel model, bool performStateTransition = true)
        {
            var result = await base.SaveAsync(model, performStateTransition);

            // With performStateTransition false, nothing beyond the base save runs.
            if (performStateTransition)
            {
                foreach (var sample in model.Samples)
                {
                    // A sample that failed verification is skipped and gets no transition.
                    if (sample.PassedVerification)
                    {
                        // The SAMPNO key names the sample row that the state manager transitions.
                        Dictionary<string, object> mapping = new Dictionary<string, object>
                        {
                            { "SAMPNO", sample.SampleId }
                        };

                        // When there are no fields, no mapping entry for the current state, or no
                        // value under its alias, the sample is skipped without an error.
                        if (sample.SampleFields != null
                            && SampleMapping.Map.ContainsKey(SampleField.CurrentState)
                            && sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.CurrentState].QueryAlias))
                        {
                            // The status is read by its query alias, the key the sample fields
                            // use.
                            var statusFieldValue = sample.SampleFields[SampleMapping.Map[SampleField.CurrentState].QueryAlias]?.ToString();

                            // Only these three states lead to a transition. For example, a new
                            // verified sample that AddSaveSampleScript stamped with
                            // SAMP_READY_TO_COLLECT qualifies. A null value or any other state is
                            // skipped.
                            if (new[] { "SAMP_READY_TO_COLLECT", "SAMP_NOT_COLLECTED", "SAMP_COLLECTED" }.Contains(statusFieldValue))
                            {
                                try
                                {
                                    // This reads the same value a second time. The check above
                                    // only lets it through if it is one of the three states, so it
                                    // is not null here.
                                    var newStatusValue = sample.SampleFields[SampleMapping.Map[SampleField.CurrentState].QueryAlias].ToString();
                                    // The old value is used only in the error text. A new sample
                                    // has no Origin, so it is null there and the transition still
                                    // runs.
                                    var oldStatusValue = sample.Origin?.SampleFields[SampleMapping.Map[SampleField.CurrentState].QueryAlias].ToString();
                                    // The call takes the entity name "Sample", the key mapping,
                                    // the target state and the current user's id. If UserId has no
                                    // value, .Value throws, and the catch below handles it.
                                    var transitioned = StateManager.PerformManualTransition(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle, "Sample", mapping, null, newStatusValue, _applicationContext.UserId.Value, _applicationContext.Hsec, _applicationContext.ConnectionInfo.ChecksumVersion, _applicationContext.ConnectionInfo.TimeZoneInMinutes, string.Empty);
                                    // Only a false result records an error. The base save is
                                    // already done and is not undone.
                                    if (transitioned == false)
                                    {
                                        sample.Errors.Add(new EntityValidationModel(EntityType.Sample, $"Sample status cannot be changed from \"{oldStatusValue}\" to \"{newStatusValue}\" because it is out of configured sample status workflow.", sample.SampleId));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The short message is logged at error level and the full
                                    // exception at debug level. Because the exception is
                                    // swallowed, the loop goes on to the remaining samples and
                                    // this sample gets no error.
                                    Log.Error("Error while manual transition.");
                                    Log.Debug(ex.ToString());
                                }
                            }
                        }
                    }
                }
            }

            // The base result is returned unchanged, whatever happened during the transitions.
            return result;
        }
    }
}
