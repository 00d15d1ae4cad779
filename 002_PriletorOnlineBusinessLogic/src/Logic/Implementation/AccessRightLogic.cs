/*
 * Decides what the current user may add, read or edit for analyses and samples, and which bulk
 * sample or analysis operations must be rejected. Permission flags come from the query objects;
 * the analysis and sample rules turn them into EntityAccessRightsModel values, each with a boolean
 * per access kind plus a list of reason keys explaining any denial. Analysis rows for analyses
 * that do not exist yet get personnel-training flags copied in from a separate query before the
 * rules run. The bulk check methods chain these pieces: first they filter items by access rights,
 * then they ask the queries or the workflow state manager whether the operation itself is
 * possible. Each bulk check returns only the rejected items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// Holds no mutable state of its own, so every call works only on the injected collaborators
    /// and on its arguments.
    /// </summary>
    public class AccessRightLogic : IAccessRightLogic
    {
        /// <summary>
        /// Supplies the connection info (raw connection string, Oracle flag) and the user id used
        /// by the reorder check and the workflow state lookup.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IAccessRightQueries _accessRightQueries;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly IPrivilegeLogic _privilegeLogic;
        private readonly ISampleQueries _sampleQueries;
        private readonly IConfigurationLogic _configurationLogic;
        /// <summary>
        /// Source of personnel-training rules per analysis code, used when an analysis row does not
        /// exist yet.
        /// </summary>
        private readonly IAnalysesListQueries _analysesListQueries;

        public AccessRightLogic(
            IApplicationContext applicationContext,
            IAccessRightQueries accessRightQueries,
            IAnalysisQueries analysisQueries, 
            ISampleQueries sampleQueries, 
            IPrivilegeLogic privilegeLogic,
            IConfigurationLogic configurationLogic, 
            IAnalysesListQueries analysesListQueries)
        {
            _applicationContext = applicationContext;
            _accessRightQueries = accessRightQueries;
            _analysisQueries = analysisQueries;
            _sampleQueries = sampleQueries;
            _privilegeLogic = privilegeLogic;
            _configurationLogic = configurationLogic;
            _analysesListQueries = analysesListQueries;
        }

        /// <summary>
        /// Pure rule evaluation with no I/O. A null input gives null. Each reason check below runs
        /// on its own, so one denial can list several reasons. Example: an existing analysis with
        /// status zero, RoleAnalysisEnter set, ownership inactive, and an analyst by status with no
        /// method or test rule active gets AccessEdit and AccessRead true and AccessAdd false.
        /// </summary>
        public EntityAccessRightsModel GetAccessRightsFromPermissions(IAnalysisPermissionsModel permissions, bool checkNew,
            bool skipCheckRoles = false)
        {
            if (permissions == null)
            {
                return null;
            }
            
            // Every access kind needs a type other than AnalysisType.None, so an unresolved code
            // denies all three.
            var analysisType = permissions.AnalysisCode.ToAnalysisType();
            // Adding is only possible when the analysis does not exist yet.
            var accessAdd = !permissions.AnalysisExists;
            // Which role counts depends on status: RoleAnalysisEnter while the status is zero,
            // RoleAnalysisEdit otherwise; skipCheckRoles stands in for either role.
            var accessEdit = (skipCheckRoles || permissions.RoleAnalysisEnter) && permissions.AnalysisStatusIsZero ||
                              (skipCheckRoles || permissions.RoleAnalysisEdit) && !permissions.AnalysisStatusIsZero;
            var accessRead = true;
            
            // True when ownership is not enforced, or when the user is a super, full or optimistic
            // owner; a read-only owner does not qualify for editing.
            var notAssignedAsOwner = !permissions.AnalysisOwnershipActive ||
                                     permissions.UserIsSuperOwner ||
                                     permissions.UserIsAnalysisOwner ||
                                     permissions.UserIsAnalysisOptimisticOwner;
            var accessReadOwnership = notAssignedAsOwner || permissions.UserIsAnalysisReadOwner;
            // Requires analyst-by-status in every case. Beyond that it is enough that neither
            // method nor test rules are active, or that an active test rule or an active method
            // rule (plain or pessimistic) is satisfied. Example: method rules active, test rules
            // active, user analyst by test only → true.
            var isNotLimitedByTrainingRules = permissions.UserIsAnalystByStatus &&
                                              ((!permissions.AnalystByMethodIsActive && !permissions.AnalystByTestIsActive) ||
                                              (permissions.AnalystByTestIsActive && permissions.UserIsAnalystByTest) ||
                                              (permissions.AnalystByMethodIsActive && permissions.UserIsAnalystByMethodPessimistic) ||
                                              (permissions.AnalystByMethodIsActive && permissions.UserIsAnalystByMethod));
            
            // For a new analysis, edit depends only on the type and the enter role; role-by-status
            // and ownership apply only to existing ones.
            var result = new EntityAccessRightsModel
            {
                AccessAdd = accessAdd && analysisType != AnalysisType.None,
                AccessEdit =(permissions.AnalysisExists && analysisType != AnalysisType.None && accessEdit && notAssignedAsOwner) ||
                             (!permissions.AnalysisExists && analysisType != AnalysisType.None &&
                              (skipCheckRoles || permissions.RoleAnalysisEnter))
            };
            // Training rules are applied after the initializer, so they restrict both the existing
            // and the new analysis branches.
            result.AccessEdit = result.AccessEdit && isNotLimitedByTrainingRules;
            // With checkNew false a missing analysis can still be readable, which the bulk check
            // relies on when it passes false.
            result.AccessRead = ((permissions.AnalysisExists || !checkNew) && analysisType != AnalysisType.None
                                 && accessRead && accessReadOwnership);

            if (!result.AccessAdd)
            {
                if (analysisType == AnalysisType.None)
                {
                    result.AccessAddReasons.Add("PAGE_ANALYSIS_LIMITED_TYPE_REASON");
                }

                // accessAdd is false exactly when the analysis already exists, and that case is
                // reported with the role reason key.
                if (!accessAdd)
                {
                    result.AccessAddReasons.Add("PAGE_LIMITED_ACCESS_ROLE_REASON");
                }
            }
            
            if (!result.AccessRead)
            {
                if (analysisType == AnalysisType.None)
                {
                    result.AccessReadReasons.Add("PAGE_ANALYSIS_LIMITED_TYPE_REASON");
                }

                // Mirrors the checkNew condition in AccessRead, so the not-found reason appears
                // only when checkNew caused the denial.
                if (!permissions.AnalysisExists && checkNew)
                {
                    result.AccessReadReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON");
                }

                if (!accessRead)
                {
                    result.AccessReadReasons.Add("PAGE_LIMITED_ACCESS_ROLE_REASON");
                }

                if (!accessReadOwnership)
                {
                    result.AccessReadReasons.Add("PAGE_ANALYSIS_LIMITED_OWNERSHIP_REASON");
                }
            }
            
            if (!result.AccessEdit)
            {
                if (analysisType == AnalysisType.None)
                {
                    result.AccessEditReasons.Add("PAGE_ANALYSIS_LIMITED_TYPE_REASON");
                }

                if (!permissions.AnalysisExists && checkNew)
                {
                    result.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON");
                }

                if (!accessEdit)
                {
                    result.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_ROLE_REASON");
                }
                
                if (!notAssignedAsOwner)
                {
                    result.AccessEditReasons.Add("PAGE_ANALYSIS_LIMITED_OWNERSHIP_REASON");
                }

                if (!isNotLimitedByTrainingRules)
                {
                    result.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_TRAINING_RULES_REASON");
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the permission row for one analysis of one sample and evaluates it with checkNew
        /// true, so a missing analysis is reported as not found for reading.
        /// </summary>
        public async System.Threading.Tasks.Task<EntityAccessRightsModel> GetAnalysisPermissionsAsync(string sampleId,
            string analysisCode)
        {
            var permissions = (await _analysisQueries.GetAnalysisPermissionsAsync(sampleId, new[] { analysisCode }))
                .FirstOrDefault();

            // A row for a not-yet-existing analysis is topped up with the training flags for its
            // code, so the training-rule part of the edit decision has data to work with.
            if (!permissions.AnalysisExists)
            {
                var trainingRules = (await _analysesListQueries.GetAnalysesPersonnelTrainingRules(new[] { analysisCode }))
                    .FirstOrDefault();

                // With no training row, the flags stay as the permission query returned them.
                if (trainingRules != null)
                {
                    permissions.UserIsAnalystByMethod = trainingRules.UserIsAnalystByMethod;
                    permissions.UserIsAnalystByMethodPessimistic = trainingRules.UserIsAnalystByMethodPessimistic;
                    permissions.UserIsAnalystByStatus = trainingRules.UserIsAnalystByStatus;
                    permissions.UserIsAnalystByTest = trainingRules.UserIsAnalystByTest;
                    permissions.AnalystByMethodIsActive = trainingRules.AnalystByMethodIsActive;
                    permissions.AnalystByTestIsActive = trainingRules.AnalystByTestIsActive;
                }
            }

            return GetAccessRightsFromPermissions(permissions, true);
        }

        /// <summary>
        /// Evaluates only the training rules per code; read is granted whenever a rule row exists.
        /// Null or empty input gives an empty dictionary.
        /// </summary>
        public async System.Threading.Tasks.Task<Dictionary<string, EntityAccessRightsModel>> GetAnalysesPersonnelTrainingRulesAccessRightsAsync(
            IEnumerable<string> analysesCodes)
        {
            if (analysesCodes == null || !analysesCodes.Any())
            {
                return new Dictionary<string, EntityAccessRightsModel>();
            }

            // Removing duplicates keeps the later Dictionary.Add from throwing on a repeated key;
            // the comparison is exact and case-sensitive.
            analysesCodes = analysesCodes.Distinct();

            var accessRights = new Dictionary<string, EntityAccessRightsModel>();
            var trainingRules = await _analysesListQueries.GetAnalysesPersonnelTrainingRules(analysesCodes);

            foreach (var analysisCode in analysesCodes)
            {
                var rule = trainingRules.FirstOrDefault(x => x.AnalysisCode == analysisCode);

                if (rule != null)
                {
                    // Stricter than the training check in GetAccessRightsFromPermissions: an
                    // active test rule and an active method rule must each be satisfied. Example:
                    // method rules active, user neither pessimistic nor plain analyst by method →
                    // edit false, even without test rules.
                    var accessEntity = new EntityAccessRightsModel
                    {
                        AccessRead = true,
                        AccessEdit = rule.UserIsAnalystByStatus && 
                                                 (!rule.AnalystByTestIsActive || rule.UserIsAnalystByTest) &&
                                                 (!(rule.AnalystByMethodIsActive && !rule.UserIsAnalystByMethodPessimistic)
                                                 || rule.UserIsAnalystByMethod),
                    };

                    if (!accessEntity.AccessEdit)
                    {
                        accessEntity.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_TRAINING_RULES_REASON");
                    }
                    accessRights.Add(analysisCode, accessEntity);
                }
                else
                {
                    // A code with no training row is treated as an unknown object, so both read
                    // and edit are denied.
                    var accessEntity = new EntityAccessRightsModel
                    {
                        AccessEdit = false,
                        AccessRead = false
                    };
                    accessEntity.AccessReadReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON");
                    accessEntity.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON");
                    accessRights.Add(analysisCode, accessEntity);
                }
            }

            return accessRights;
        }

        /// <summary>
        /// One entry per requested id. sampleIds must be non-null and must not repeat, because each
        /// id is added once as a dictionary key.
        /// </summary>
        public async System.Threading.Tasks.Task<Dictionary<string, EntityAccessRightsModel>> GetSamplesPermissionsAsync(
            IEnumerable<string> sampleIds)
        {
            if (!sampleIds.Any())
            {
                return new Dictionary<string, EntityAccessRightsModel>();
            }

            // Fetched once for all ids, then matched in memory per id by exact equality.
            var permissions = await _sampleQueries.GetSamplesPermissionsAsync(sampleIds);
            var result = new Dictionary<string, EntityAccessRightsModel>();

            foreach (var sampleId in sampleIds)
            {
                var entity = permissions.FirstOrDefault(x => x.SampleId == sampleId);

                if (entity == null)
                {
                    // For a missing sample, the Clone of the first returned record (or a blank
                    // model) supplies the user-level role and ownership flags, and SampleExists is
                    // forced false. The not-found reason therefore appears next to any role or
                    // ownership reasons.
                    entity = permissions.FirstOrDefault()?.Clone() ?? new SamplePermissionsModel();
                    entity.SampleExists = false;
                }

                var roleEdit = entity.RoleSampleEdit;
                // The edit role also grants read.
                var roleRead = roleEdit || entity.RoleSampleRead;
                var notAssignedAsOwner = !entity.SampleOwnershipActive ||
                                         entity.UserIsSuperOwner ||
                                         entity.UserIsSampleOwner ||
                                         entity.UserIsSampleOptimisticOwner;
                // Being a read owner of the sample or of an analysis is enough for reading, but
                // not for editing.
                var userIsReadOwner = notAssignedAsOwner || entity.UserIsSampleReadOwner ||
                                              entity.UserIsAnalysisReadOwner;


                // Both rights need the sample to exist.
                var access = new EntityAccessRightsModel
                {
                    AccessEdit = entity.SampleExists && roleEdit && notAssignedAsOwner,
                    AccessRead = entity.SampleExists && roleRead && userIsReadOwner
                };

                if (!access.AccessRead)
                {
                    if (!entity.SampleExists)
                    {
                        access.AccessReadReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON");
                    }

                    if (!roleRead)
                    {
                        access.AccessReadReasons.Add("PAGE_LIMITED_ACCESS_ROLE_REASON");
                    }

                    if (!userIsReadOwner)
                    {
                        access.AccessReadReasons.Add("PAGE_SAMPLE_LIMITED_OWNERSHIP_REASON");
                    }
                }

                if (!access.AccessEdit)
                {
                    if (!entity.SampleExists)
                    {
                        access.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON");
                    }

                    if (!roleEdit)
                    {
                        access.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_ROLE_REASON");
                    }

                    if (!notAssignedAsOwner)
                    {
                        access.AccessEditReasons.Add("PAGE_SAMPLE_LIMITED_OWNERSHIP_REASON");
                    }
                }

                result.Add(sampleId, access);
            }

            return result;
        }

        /// <summary>
        /// The mapping from the sample permission row is left to AccessRightsConverter; false is
        /// its second argument.
        /// </summary>
        public async System.Threading.Tasks.Task<EntityAccessRightsModel> GetSamplePermissionsAsync(string sampleId)
        {
            return AccessRightsConverter.ToEntityAccessRightsModel(await _sampleQueries.GetSamplePermissionsAsync(sampleId), false);
        }

        /// <summary>
        /// Throws LogicValidationException when the analysis is not editable, and returns null when
        /// no condition row comes back.
        /// </summary>
        public async System.Threading.Tasks.Task<AnalysisOperationsPermissionsModel> GetAnalysisOperationPermissionsAsync(
            string sampleId, string analysisCode)
        {
            var permissions = (await _analysisQueries.GetAnalysisPermissionsAsync(sampleId, new[] { analysisCode }))
                .FirstOrDefault();

            if (!GetAccessRightsFromPermissions(permissions, true).AccessEdit)
            {
                throw new LogicValidationException("Operation is not allowed.");
            }

            var conditions = await _analysisQueries.OperationValidateCheckConditionsAsync(sampleId, analysisCode);

            if (conditions == null)
            {
                return null;
            }

            // Validation needs all of these: a non-zero status, AnalysisValDateIsCorrect false,
            // the validate privilege, an unlocked sample and a status that is not scratched.
            // Invalidate, reorder and scratch each depend on a single flag.
            var result = new AnalysisOperationsPermissionsModel
            {
                CanValidate = conditions.AnalysisStatusIsNotZero &&
                              !conditions.AnalysisValDateIsCorrect &&
                              conditions.AnalysisValidatePriv &&
                              conditions.SampleIsNotLocked &&
                              !conditions.AnalysisStatusIsScratched,
                CanInvalidate = conditions.AnalysisValDateIsCorrect,
                CanReorder = conditions.AnalysisStatusIsNotZero,
                CanScratch = !conditions.AnalysisStatusIsScratched,
                HasValidatePriv = conditions.AnalysisValidatePriv
            };

            return result;
        }

        /// <summary>
        /// Returns the raw permission rows, not evaluated rights. Callers run
        /// GetAccessRightsFromPermissions on them.
        /// </summary>
        public async System.Threading.Tasks.Task<IEnumerable<SamplesAnalysesPermissionsModel>> GetSamplesAnalysesAccessRights(
            IEnumerable<string> samples, IEnumerable<string> analyses)
        {
            var result = (await _accessRightQueries.GetSamplesAnalysesAccessRights(samples, analyses)).ToList();
            // Training rules are requested only for distinct, non-null codes of analyses that do
            // not exist yet.
            var personnelTrainingRules = await _analysesListQueries.GetAnalysesPersonnelTrainingRules(result
                .Where(x => !x.AnalysisExists && x.AnalysisCode != null).Select(x => x.AnalysisCode).Distinct());
            
            if (personnelTrainingRules.Any())
            {
                // Existing analyses keep the training flags from the access-right query. Only
                // missing ones are overwritten, as in GetAnalysisPermissionsAsync.
                foreach (var resultData in result.Where(x => !x.AnalysisExists))
                {
                    var trainingRules = personnelTrainingRules.FirstOrDefault(x => x.AnalysisCode == resultData.AnalysisCode);

                    if (trainingRules != null)
                    {
                        resultData.UserIsAnalystByMethod = trainingRules.UserIsAnalystByMethod;
                        resultData.UserIsAnalystByMethodPessimistic = trainingRules.UserIsAnalystByMethodPessimistic;
                        resultData.UserIsAnalystByStatus = trainingRules.UserIsAnalystByStatus;
                        resultData.UserIsAnalystByTest = trainingRules.UserIsAnalystByTest;
                        resultData.AnalystByMethodIsActive = trainingRules.AnalystByMethodIsActive;
                        resultData.AnalystByTestIsActive = trainingRules.AnalystByTestIsActive;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Throws ArgumentException on null or empty input, and returns only the rejected samples
        /// with a message each. Operations other than Reorder and Delete reject nothing.
        /// </summary>
        [Obsolete("Use CheckSetSampleStateOperationAvailability instead")]
        public async System.Threading.Tasks.Task<IEnumerable<RejectedOperationModel>> CheckSamplesOperationAvailability(
            IEnumerable<string> sampleIds, SampleOperations operation)
        {
            if (sampleIds == null || !sampleIds.Any())
            {
                throw new ArgumentException("Samples list can't be empty.");
            }

            var result = new List<RejectedOperationModel>();
            var privileges = await _privilegeLogic.GetPrivilegesForCurrentUser();

            switch (operation)
            {
                case SampleOperations.Reorder:

                    // Rejects every sample at once when a privilege list is returned and none of
                    // its entries named PSREORDER has Value true.
                    if (privileges != null && !privileges.Any(x =>
                            x.Name == Privilege.PSREORDER.ToString() && x.Value))
                    {
                        result.AddRange(sampleIds.Select(x =>
                            new RejectedOperationModel(x, "User doesn't have PSREORDER privilege.")));
                        break;
                    }

                    // One query per sample; a null result means the sample is not visible to the
                    // user.
                    foreach (var sampleId in sampleIds)
                    {
                        var sampleIfo = await _sampleQueries.GetSampleValuesForSpecifiedFields(sampleId,
                            new[] { SampleField.Paused }, true);

                        if (sampleIfo == null)
                        {
                            result.Add(new RejectedOperationModel(sampleId,
                                "Sample is not accessible due to access rights lack."));
                            continue;
                        }

                        // The boxed value must be unboxed to its exact stored type: int on Oracle,
                        // short otherwise. Unboxing to the other type would throw
                        // InvalidCastException.
                        int? interval = _applicationContext.ConnectionInfo.IsOracle
                            ? (int?)sampleIfo[SampleMapping.Map[SampleField.Paused].QueryAlias]
                            : (short?)sampleIfo[SampleMapping.Map[SampleField.Paused].QueryAlias];

                        // Any non-zero Paused value blocks reordering; null or zero allows it.
                        if (interval.HasValue && interval != 0)
                        {
                            result.Add(new RejectedOperationModel(sampleId,
                                "Paused scheduled sample can't be reordered."));
                        }
                    }

                    break;
                case SampleOperations.Delete:

                    // Deleting needs both read and edit rights on each sample.
                    var rightsCheckingResult = await GetSamplesPermissionsAsync(sampleIds);
                    result.AddRange(rightsCheckingResult.Where(x => !x.Value.AccessRead || !x.Value.AccessEdit)
                        .Select(x => new RejectedOperationModel(x.Key,
                            "Sample is not accessible due to access rights lack.")));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Runs in two stages. First, items are rejected for missing rows or access rights and
        /// removed from availableItems. Then only the remaining items go to the condition query and
        /// the operation-specific flag. A null model or an operation title that does not parse
        /// throws; no items returns an empty sequence.
        /// </summary>
        public async System.Threading.Tasks.Task<IEnumerable<RejectedBulkAnalysesOperationModel>> CheckAnalysesOperationAvailability(
            BulkAnalysesOperationModel model)
        {
            if (model == null || !EnumUtils.TryGetByTitle<AnalysisOperations>(model.Operation, out var operation))
            {
                throw new LogicValidationException("Operation is not allowed.");
            }

            if (model.Items == null || !model.Items.Any())
            {
                return Enumerable.Empty<RejectedBulkAnalysesOperationModel>();
            }

            var result = new List<RejectedBulkAnalysesOperationModel>();
            // Passes the distinct sample ids and analysis ids as two separate lists; each item is
            // then looked up in the returned rows.
            var accessRights = await GetSamplesAnalysesAccessRights(model.Items.Select(x => x.SampleId).Distinct(),
                model.Items.Select(x => x.AnalysisId).Distinct());
            var availableItems = model.Items.ToList();

            foreach (var sampleId in model.Items.Select(x => x.SampleId).Distinct())
            {
                // Sample ids and analysis codes are matched case-insensitively via ToLower here
                // and on the analysis lookup.
                var anlysesPermissions = accessRights.Where(x => x.SampleId?.ToLower() == sampleId.ToLower());

                // ToList snapshots the codes before RemoveAll changes availableItems; enumerating
                // the live Where over a list being modified would throw InvalidOperationException.
                foreach (var aCode in availableItems.Where(x => x.SampleId == sampleId).Select(x => x.AnalysisId)
                    .ToList())
                {
                    var rights = anlysesPermissions.FirstOrDefault(x => x.AnalysisCode?.ToLower() == aCode.ToLower());

                    if (rights == null)
                    {
                        result.Add(new RejectedBulkAnalysesOperationModel
                        {
                            SampleId = sampleId,
                            AnalysisId = aCode,
                            Message = "Object not found."
                        });
                        availableItems.RemoveAll(x => x.SampleId == sampleId && x.AnalysisId == aCode);
                    }
                    else
                    {
                        // checkNew false, so a missing analysis is not denied read only for not
                        // existing. Edit is still judged through the enter role and training
                        // rules.
                        var accessRightModel = GetAccessRightsFromPermissions(rights, false);
                        if (!accessRightModel.AccessEdit || !accessRightModel.AccessRead)
                        {
                            result.Add(new RejectedBulkAnalysesOperationModel
                            {
                                SampleId = sampleId,
                                AnalysisId = aCode,
                                Message = "Analysis is not accessible due to access rights lack or doesn't exist"
                            });
                            availableItems.RemoveAll(x => x.SampleId == sampleId && x.AnalysisId == aCode);
                        }
                    }
                }
            }
            // Only items that passed the access checks reach this query; each returned row is
            // judged on its own SampleId and AnalysisCode.
            var conditionsCheckResult = await _analysisQueries.OperationValidateCheckConditionsMultipleAsync(availableItems.Select(x => (x.SampleId, x.AnalysisId)));
            foreach (var conditions in conditionsCheckResult)
            {
                // Assigning an analyst or an instrument needs the privilege plus one of three
                // things: a method reference, the by-method rule disabled, or pessimistic mode
                // disabled. Example: privilege held, empty method reference, analyst-by-method and
                // pessimistic both enabled → CanAssignAnalyst false.
                var can = new AnalysisOperationsPermissionsModel
                {
                    CanValidate = conditions.AnalysisStatusIsNotZero &&
                                  !conditions.AnalysisValDateIsCorrect &&
                                  conditions.AnalysisValidatePriv &&
                                  conditions.SampleIsNotLocked &&
                                  !conditions.AnalysisStatusIsScratched,
                    CanInvalidate = conditions.AnalysisValDateIsCorrect,
                    CanReorder = conditions.AnalysisStatusIsNotZero,
                    CanScratch = !conditions.AnalysisStatusIsScratched,
                    HasValidatePriv = conditions.AnalysisValidatePriv,
                    CanAssignAnalyst = conditions.AssignAnalystPriv && (!conditions.MethodReferenceIsEmpty || !conditions.AnalystByMethodEnabled || !conditions.MethodPessimisticEnabled),
                    CanAssignDueDate = conditions.AssignDueDatePriv,
                    CanAssignInstrument = conditions.AssignInstrumentPriv && (!conditions.MethodReferenceIsEmpty || !conditions.InstrumentByMethodEnabled || !conditions.MethodPessimisticEnabled)
                };
                // Starts false, so an operation with no case below is rejected, as is a null flag
                // (via ?? false).
                var validCheckDone = false;

                switch (operation)
                {
                    case AnalysisOperations.Invalidate:
                        validCheckDone = can.CanInvalidate ?? false;
                        break;
                    case AnalysisOperations.Validate:
                        validCheckDone = can.CanValidate ?? false;
                        break;
                    case AnalysisOperations.Reorder:
                        validCheckDone = can.CanReorder ?? false;
                        break;
                    case AnalysisOperations.Scratch:
                        validCheckDone = can.CanScratch ?? false;
                        break;
                    case AnalysisOperations.AssignAnalyst:
                        validCheckDone = can.CanAssignAnalyst ?? false;
                        break;
                    case AnalysisOperations.AssignDueDate:
                        validCheckDone = can.CanAssignDueDate ?? false;
                        break;
                    case AnalysisOperations.AssignInstrument:
                        validCheckDone = can.CanAssignInstrument ?? false;
                        break;
                }

                if (!validCheckDone)
                {
                    result.Add(new RejectedBulkAnalysesOperationModel
                    {
                        SampleId = conditions.SampleId,
                        AnalysisId = conditions.AnalysisCode,
                        Message = "Operation is not allowed."
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Check samples availability for set sample state operation.
        /// </summary>
        /// <param name="sampleIds">Sample identifiers.</param>
        /// <param name="state">Sample state code from samp_sample.samp_state. Please pass me sample code, not name!</param>
        /// <returns>Model collection of rejected samples.</returns>
        public async System.Threading.Tasks.Task<IEnumerable<RejectedOperationModel>> CheckSetSampleStateOperationAvailability(
            IEnumerable<string> sampleIds, string state)
        {
            if (sampleIds == null || !sampleIds.Any())
            {
                throw new ArgumentException("Samples list can't be empty.");
            }

            var result = new List<RejectedOperationModel>();
            // The first field of each returned row is taken as the sample id; null is passed as
            // the field list.
            var availableSamples = (await _sampleQueries.GetSampleValuesForSpecifiedFields(sampleIds, null, false))
                .Select(s => (string)s.First().Value);
            // Except compares exactly and yields distinct ids, so a repeated missing id is
            // rejected once.
            var noAvailableSamples = sampleIds.Except(availableSamples);

            if (noAvailableSamples != null && noAvailableSamples.Any())
            {
                result.AddRange(
                    noAvailableSamples.Select(x => 
                        new RejectedOperationModel(x, "Sample is not accessible due to access rights lack or not exists.")));
            }

            foreach (var sampleId in availableSamples)
            {
                try
                {
                    // Asks the workflow engine which states this sample can move to next for the
                    // current user. A sample the engine cannot find raises
                    // CalroTecItemNotFoundException, which the catch below turns into a
                    // rejection carrying the engine's message, so one missing sample does not
                    // abort the whole batch.
                    var possibleWfStateTransitions = CalroTec.StateManager.GetNextStates(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle,
                        "Sample", new Dictionary<string, object> { { "SAMPNO", sampleId } }, _applicationContext.UserId);
                    // Only transitions whose TransMode equals "M" (case-insensitively) are
                    // considered; the rest are ignored.
                    var stateTransitions = possibleWfStateTransitions.Where(x => x.TransMode.Equals("M", StringComparison.InvariantCultureIgnoreCase)).ToArray();

                    // The checks run from most to least basic, and each rejection skips the later
                    // checks, so every sample gets at most one message.
                    if (!stateTransitions.Any(x => x.EndState.Equals(state, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        result.Add(new RejectedOperationModel(sampleId, "There is no such transition."));
                        continue;
                    }

                    // Rejects when any matching transition is disallowed, even if another matching
                    // transition is allowed.
                    if (stateTransitions.Any(x =>
                        x.EndState.Equals(state, StringComparison.InvariantCultureIgnoreCase) && !x.StateAllowed))
                    {
                        result.Add(new RejectedOperationModel(sampleId, "Transition is not allowed for current user."));
                        continue;
                    }

                    // An explicit false from AutoRulesCheck rejects; any other value lets the
                    // sample pass this check.
                    if (stateTransitions.Any(x =>
                        x.EndState.Equals(state, StringComparison.InvariantCultureIgnoreCase) && 
                        x.AutoRulesCheck == false))
                    {
                        result.Add(new RejectedOperationModel(sampleId, "Transition rule check failed."));
                        continue;
                    }

                    // Must run before the general signature-dialog check. Otherwise a dialog
                    // containing AUTHENTICATION would be reported as needing only a comment.
                    if (stateTransitions.Any(x => x.EndState.Equals(state, StringComparison.InvariantCultureIgnoreCase) && x.StateAllowed &&
                                                  !string.IsNullOrWhiteSpace(x.ManualESignDialog) && x.ManualESignDialog.ToUpper().Contains("AUTHENTICATION")))
                    {
                        result.Add(new RejectedOperationModel(sampleId, "ELECTRONIC_SIGNATURE_IS_REQUIRED"));
                        continue;
                    }

                    // Any other non-blank dialog on an allowed transition needs a signature
                    // comment; this is the last check, so no continue is needed.
                    if (stateTransitions.Any(x => x.EndState.Equals(state, StringComparison.InvariantCultureIgnoreCase) && x.StateAllowed &&
                                                  !string.IsNullOrWhiteSpace(x.ManualESignDialog)))
                    {
                        result.Add(new RejectedOperationModel(sampleId, "ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED"));
                    }
                }
                catch (CalroTec.Exceptions.CalroTecItemNotFoundException ex)
                {
                    result.Add(new RejectedOperationModel(sampleId, ex.Message));
                }
            }

            return result;
        }
    }
}
