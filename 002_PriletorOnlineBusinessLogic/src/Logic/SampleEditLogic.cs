/*
 * Adds the edit-specific steps to the shared sample save in TotalSaveLogic, and SaveAsync forwards
 * straight to that base save. ValidateModel checks edit permission and concurrent changes for
 * every sample before base validation runs. AddUpdateSampleScript renames user field keys from
 * field names to column names before the base builds the sample update.
 * AddUpdateSingleAnalysisResultsScript and AddResultScript add one update script per result to the
 * shared QBulk, and put the matching audit trail entries into the analysis audit log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Validators;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using FieldType = Priletor.Online.Common.Enums.FieldType;

namespace Priletor.Online.BusinessLogic.Logic
{
    /// <summary>
    ///     Sample edition logic
    /// </summary>
    public class SampleEditLogic : TotalSaveLogic<EditModel, EditSampleModel,
        EditAnalysisModel, EditResultModel, EditSpecModel>, ISampleEditLogic
    {
        // ReSharper disable InconsistentNaming
        private readonly IAnalysisQueries _analysisQueries;
        private readonly IAnalyteQueries _analyteQueries;
        private readonly IApplicationContext _applicationContext;
        private readonly IAttachmentQueries _attachmentQueries;
        private readonly IFileQueries _fileQueries;
        private readonly IAuditTrailLogBoxFactory _auditTrailLogBoxFactory;
        private readonly IAuditTrailLogic _auditTrailLogic;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IReplicateQueries _replicateQueries;
        private readonly IBatchLogic _batchLogic;
        private readonly ICollectionGroupLogic _collectionGroupLogic;
        private readonly IAccessRightLogic _accessRightLogic;
        private readonly ICalculationLogic _calculationLogic;
        private readonly IUserProfileRepository _userProfileRepository;
        private readonly IFieldQueries _fieldQueries;
        private readonly IPermissionLogic _permissionLogic;
        private readonly ILastViewedRepository _lastViewedRepository;
        private readonly IMailLogic _mailLogic;
        private readonly ISampleQueries _sampleQueries;
        private readonly ISpecialFieldsQueries _specialFieldsQueries;
        private readonly IResultSpecificationQueries _resultSpecificationQueries;
        private readonly IUserFieldsQueries _userFieldsQueries;
        private readonly ISampleLogic _sampleLogic;
        private readonly ILocationListQueries _locationQueries;
        private readonly IResultQueries _resultQueries;
        private readonly IPickListQueries _pickListQueries;
        // ReSharper restore InconsistentNaming

        /// <summary>
        ///     Sample edition logic
        /// </summary>
        public SampleEditLogic(IAnalysisQueries analysisQueries,
            ILocationListQueries locationListQueries,
            IAttachmentQueries attachmentQueries, IApplicationContext applicationContext,
            IAnalyteQueries analyteQueries, IResultSpecificationQueries resultSpecificationQueries,
            IUserFieldsQueries userFieldsQueries, ILastViewedRepository lastViewedRepository,
            IAuditTrailLogBoxFactory auditTrailLogBoxFactory, ISampleLogic sampleLogic,
            ICalculationLogic calculationLogic, IConfigurationLogic configurationLogic,
            IAccessRightLogic accessRightLogic, IAuditTrailLogic auditTrailLogic, IPricingLogic pricingLogic,
            ISampleQueries sampleQueries, IMailLogic mailLogic, IResultQueries resultQueries,
            ISpecialFieldsQueries specialFieldsQueries, IPickListQueries pickListQueries,
            ICollectionGroupQueries collectionGroupQueries, ILabObjCommentsQueries labObjCommentsQueries,
            ISystemManagerQueries systemManagerQueries, IAuditTrailQueries auditTrailQueries,
            IQueryExecutor queryExecutor,
            IDateCalculationManager<EditModel, EditSampleModel, EditAnalysisModel, EditResultModel, EditSpecModel>
                dateCalculationManager,
            IStatusTransitionsTotalAnalysisManager<EditAnalysisModel, EditResultModel, EditSpecModel>
                analysisStatusTransitionsManager,
            ISampleValidator<EditAnalysisModel, EditResultModel, EditSpecModel> sampleValidator,
            IChecksumGenerator checksumGenerator, IFileQueries fileQueries, ICollectionGroupLogic collectionGroupLogic,
            IReplicateQueries replicateQueries, IBatchLogic batchLogic, IUserProfileRepository userProfileRepository,
            IFieldQueries fieldQueries, IPermissionLogic permissionLogic,
            IEnrichSampleEditManager enrichSampleEditManager)
            : base(applicationContext, auditTrailLogBoxFactory, sampleLogic, calculationLogic, configurationLogic,
                accessRightLogic, auditTrailLogic, pricingLogic, sampleQueries, analysisQueries, resultQueries,
                specialFieldsQueries, resultSpecificationQueries, pickListQueries, collectionGroupQueries,
                labObjCommentsQueries, systemManagerQueries, auditTrailQueries, queryExecutor, dateCalculationManager,
                analysisStatusTransitionsManager, sampleValidator, checksumGenerator, enrichSampleEditManager)
        {
            // Each dependency is kept in a field of this class, and many are also handed to the
            // base constructor above, so this class and the base work against the same instances.
            _analysisQueries = analysisQueries;
            _locationQueries = locationListQueries;
            _attachmentQueries = attachmentQueries;
            _applicationContext = applicationContext;
            _analyteQueries = analyteQueries;
            _resultSpecificationQueries = resultSpecificationQueries;
            _userFieldsQueries = userFieldsQueries;
            _specialFieldsQueries = specialFieldsQueries;
            _sampleQueries = sampleQueries;
            _mailLogic = mailLogic;
            _lastViewedRepository = lastViewedRepository;
            _sampleLogic = sampleLogic;
            _fileQueries = fileQueries;
            _auditTrailQueries = auditTrailQueries;
            _collectionGroupLogic = collectionGroupLogic;
            _replicateQueries = replicateQueries;
            _auditTrailLogic = auditTrailLogic;
            _resultQueries = resultQueries;
            _pickListQueries = pickListQueries;
            _batchLogic = batchLogic;
            _userProfileRepository = userProfileRepository;
            _accessRightLogic = accessRightLogic;
            _fieldQueries = fieldQueries;
            _calculationLogic = calculationLogic;
            _permissionLogic = permissionLogic;
            _auditTrailLogBoxFactory = auditTrailLogBoxFactory;
        }
        /// <summary>
        /// Only forwards to the base save with the same arguments, so the state transition still
        /// runs by default.
        /// </summary>
        public override async Task<EditModel> SaveAsync(EditModel model, bool performStateTransition = true)
        {
            return await base.SaveAsync(model, performStateTransition);
        }

        /// <summary>
        ///     Validates whether the sample is modified by other by
        ///     comparing the last modification dates and
        ///     available permissions on the sample level
        /// </summary>
        protected override void ValidateModel(EditModel model)
        {
            // Samples are checked in order and the first failing check throws, so later samples
            // are not checked and base validation does not run.
            foreach (var sample in model.Samples)
            {
                //Check sample permissions
                var sampleAccessRightsAndPermissions = sample.AccessRightsAndPermissions.FirstOrDefault();
                // Only the first access-rights entry of the sample is used; any further entries
                // have no effect on the edit check.
                var accessRightsAndPermissionsModel =
                    AccessRightsConverter.ToEntityAccessRightsModel(sampleAccessRightsAndPermissions);

                // The message joins all reasons with "; " and ends with a period, so the reasons
                // "Locked" and "Signed" give "Locked; Signed.".
                if (!accessRightsAndPermissionsModel.AccessEdit)
                {
                    throw new LogicValidationException(
                        $"{String.Join("; ", accessRightsAndPermissionsModel.AccessEditReasons)}.");
                }

                // Origin holds the stored sample fields that are compared below, so a sample
                // without it cannot be checked for concurrent changes and is reported as not
                // found.
                if (sample.Origin == null)
                {
                    throw new ObjectNotFoundException("No SAMPLE was found with the id: " + sample.SampleId);
                }

                // The stored modification date is read by its query alias and cast to a nullable
                // DateTime, so a stored null stays null instead of failing.
                var originLastViewedOn = (DateTime?) sample.Origin.SampleFields[
                        SampleMapping.Map[SampleField.Moddate]
                            .QueryAlias];

                // Nullable comparison: two nulls count as equal, but a null on only one side
                // counts as a change, just as two different dates do.
                if (originLastViewedOn != sample.OriginModified)
                {
                    // ForceUpdate is nullable, so only an explicit true lets the overwrite
                    // through; false and null both raise the exception.
                    if (model.ForceUpdate != true)
                    {
                        throw new OverwritingException("The Sample " + sample.SampleId + " was changed by another user.");
                    }
                }
            }

            // Runs only after every sample has passed the permission and modification-date checks.
            base.ValidateModel(model);
        }

        /// <summary>
        ///     Adds sample modification script to the query bulk
        /// </summary>
        protected override async Task AddUpdateSampleScript(QBulk qBulk, EditSampleModel sample,
            IAuditTrailLog atLogSample, string reason)
        {
            // The keys are copied into a separate list first because the loop below adds and
            // removes entries in the same collection, which cannot be done while enumerating it
            // directly. A null UserFields gives an empty list and the loop is skipped.
            var userFields = sample.UserFields?.Select(x => x.Key).ToList();
            if (userFields == null)
            {
                userFields = new List<string>();
            }

            foreach (var userField in userFields)
            {
                // The description is matched by field name; for example, the key "Colour" with a
                // description whose ColumnName is "U_COLOUR" moves its value to the key
                // "U_COLOUR".
                var userFieldModel = sample.UserFieldDescriptions?.FirstOrDefault(x => x.FieldName == userField);
                if (userFieldModel?.ColumnName != null)
                {
                    sample.UserFields.Add(userFieldModel.ColumnName, sample.UserFields[userField]);
                }

                // The original key is removed whether or not it was remapped, so a user field
                // without a description or column name is left out of the update.
                sample.UserFields.Remove(userField);
            }

            // The base builds the sample update from the remapped user fields.
            await base.AddUpdateSampleScript(qBulk, sample, atLogSample, reason);
        }

        /// <summary>
        ///     Adds single analysis modification script to the query bulk
        /// </summary>
        protected override IEnumerable<EditResultModel> AddUpdateSingleAnalysisResultsScript(QBulk qBulk,
            EditAnalysisModel analysis, IAuditTrailLog atLogAnalysis)
        {
            // An analysis of a skipped type returns this empty list, so no result scripts are
            // added for it.
            var results = new List<EditResultModel>();
            // Narrative, bottle/container and multi-component analyses are skipped entirely here
            // and return an empty list.
            if (analysis.AnalysisType != AnalysisType.Narrative &&
                analysis.AnalysisType != AnalysisType.BottleContainer &&
                analysis.AnalysisType != AnalysisType.MultiComponent)
            {
                // The active result is the first one whose replicate number reads "0"; replicates
                // carry a number greater than zero and are handled in the loop below.
                var result = analysis.Results.FirstOrDefault(x =>
                    x.ResultFields[
                        ResultMapping.Map[ResultField.ReplNum]
                            .QueryAlias].ToString() ==
                    "0");

                // The analyst is handled only when the analysis fields carry an analyst value.
                if (analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias))
                {
                    // When no active result was sent and no results were deleted, a result is
                    // built from the first stored result so that the analyst change still reaches
                    // a result row. It takes the stored analyte and keeps the stored result as its
                    // Origin, so it updates that row rather than being new.
                    if (result == null && analysis.DeletedResults.Count() == 0)
                    {
                        var origin = analysis.Origin?.Results.FirstOrDefault();
                        if (origin != null)
                        {
                            result = new EditResultModel
                            {
                                SampleId = analysis.SampleId,
                                AnalysisCode = analysis.AnalysisCode,
                                Analyte = (string) origin.ResultFields[
                                    ResultMapping.Map[ResultField.Analyte]
                                        .QueryAlias],
                                Origin = origin
                            };
                        }
                    }

                    if (result != null)
                    {
                        // The analyst of the analysis is copied into the result, so the
                        // analysis-level field and the result stay in step.
                        result.ResultFields[ResultMapping
                                .Map[ResultField.Analyst].QueryAlias] =
                            analysis.AnalysisFields[
                                AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias];
                    }
                }

                // Only the active result gets its specification violations worked out; replicates
                // go through the loop below without them.
                if (result != null)
                {
                    results.Add(AddResultScript(qBulk, result, atLogAnalysis, true));
                }

                // The cast to int requires the replicate number to be stored as an int; the comparison
                // to "0" above works on its string form.
                foreach (var deletedResult in analysis.Results.Where(x => ((int) x.ResultFields[
                                                                                ResultMapping.Map[ResultField.ReplNum]
                                                                                    .QueryAlias] > 0)))
                {
                    // Each replicate, that is each result with a number above zero, gets its own
                    // update script and audit entries.
                    results.Add(AddResultScript(qBulk, deletedResult, atLogAnalysis, false));
                }
            }
            // Holds the active result first, if there is one, followed by the replicates in their
            // order in Results.
            return results;
        }

        /// <summary>
        /// Builds the script for one result in a fixed order: first defaults, then violations when
        /// asked, then the update script, then the audit trail entries. The same result object is
        /// returned, now carrying the values set by these steps.
        /// </summary>
        private EditResultModel AddResultScript(QBulk qBulk, EditResultModel result, IAuditTrailLog atLogAnalysis,
            bool populateViolations)
        {
            // Defaults are filled before the script is generated so that the script and the audit
            // comparison both see the completed fields.
            PopulateResultDefaults(result);
            if (populateViolations)
            {
                PopulateResultViolation(result);
            }

            // The script writes its parameters into the bulk's shared DynamicParameters. It is
            // also told whether the result has no Origin, which is what separates a new result
            // from an existing one.
            qBulk.Add(_resultQueries.GenerateUpdateScript(qBulk.DynamicParameters, result.SampleId,
                result.AnalysisCode,
                result.Analyte, result.ResultFields, result.Origin == null, true));
            // The audit entries compare the stored fields with the new ones. For a result without
            // Origin the stored side is null, and every entry returned is added to the analysis
            // audit log.
            foreach (var auditTrailToAdd in _auditTrailLogic.GetResultAuditTrails(result.SampleId, result.AnalysisCode,
                result.Analyte, result.Origin?.ResultFields, result.ResultFields))
            {
                atLogAnalysis.Add(auditTrailToAdd);
            }

            return result;
        }
    }
}
