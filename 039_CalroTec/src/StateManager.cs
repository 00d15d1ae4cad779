/*
 * Runs a per-entity workflow state machine stored in the database. It lists configured states and
 * transitions, reports the current and next states of one entity record, and moves a record to a
 * new state either on a user's request or through automatic transitions whose rule expressions
 * evaluate to true. The class holds no fields: each public call checks the entity name and key
 * dictionary, builds its own ConnectionInfo and StateManagerQueries, and reads the state list
 * fresh. Every state change goes through SetAndManageTransientState, which prepares extra column
 * values and audit entries, writes the state, saves the audit log and then tries an automatic
 * transition, so one call can walk a chain of states. ValidateRule turns rule names into
 * true/false tokens and ResolveRule reduces the resulting text.
 */
using CalroTec.Constants;
using CalroTec.DataAccess;
using CalroTec.Exceptions;
using CalroTec.Logic;
using CalroTec.Logic.Rules;
using CalroTec.Models;
using CalroTec.Utils;
using CalroTec.Utils.Enums;
using CalroTec.Utils.Mappings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CalroTec
{
    /// <summary>
    /// Has no fields, so calls share no state held here. All persistence goes through query objects
    /// built per call.
    /// </summary>
    public static class StateManager
    {
        /// <summary>
        /// Returns a fixed list of rule names for the resolved entity type and reads nothing from
        /// the database. Analysis, and any type without a case, gets an empty array. An unknown
        /// entity name throws in GetWFEntityByNameOrThrow before the switch is reached.
        /// </summary>
        public static IEnumerable<string> GetSupportedRules(string entity)
        {
            var entityType = GetWFEntityByNameOrThrow(entity);
            switch (entityType)
            {
                case WFEntityType.Sample:
                    return new[]
                    {
                        "SampLogedAtReady",
                        "SampLogedAtCollected",
                        "SampLogedAtInTransit",
                        "SampLogedAtPending",
                        "SampHasTest",
                        "SampHasNoPendingTest",
                        "SampAutoValidated",
                        "SampDoNotValidate",
                        "SampDoNotReport",
                        "SampDoNotInvoice",
                        "SampHasPendingTest",
                        "SampHasNotValidatedAnalysis",
                        "SampReportHasPassed",
                        "SampInvoiceHasPassed",
                        "ForceAnalysisVal",
                    };
                // QaQcBatch rules come in positive/negative pairs for each sample or analysis
                // state.
                case WFEntityType.QaQcBatch:
                    return new[]
                    {
                        "SampleInPendingState",
                        "SampleNotInPendingState",
                        "SampleInCompletedState",
                        "SampleNotInCompletedState",
                        "SampleInValidatedState",
                        "SampleNotInValidatedState",
                        "SampleInReportedState",
                        "SampleNotInReportedState",
                        "AnalysisInPendingState",
                        "AnalysisNotInPendingState",
                        "AnalysisInCompletedState",
                        "AnalysisNotInCompletedState"
                    };
                case WFEntityType.Analysis:
                    return new string[0];
                case WFEntityType.ReportTemplate:
                    return new[]
                    {
                        "ReportTemplateAutoApproved",
                    };

            }
            return new string[0];
        }

        /// <summary>
        /// Lists the configured states of the entity type. Only the entity name is checked here; no
        /// record keys are involved.
        /// </summary>
        public static IEnumerable<StateModel> GetStates(string connectionString, bool isOracle, string entity)
        {
            var entityType = GetWFEntityByNameOrThrow(entity);
            var connectionInfo = new ConnectionInfo(connectionString, isOracle);
            var stateManagerQueries = new StateManagerQueries(connectionInfo);

            return stateManagerQueries.GetStates(entityType);
        }

        /// <summary>
        /// userNumber is passed to the query unchanged, so how a null user is treated is left to
        /// StateManagerQueries.
        /// </summary>
        public static IEnumerable<StateTransitionModel> GetAllManualTransitions(string connectionString, bool isOracle, string entity, int? userNumber)
        {
            var entityType = GetWFEntityByNameOrThrow(entity);
            var connectionInfo = new ConnectionInfo(connectionString, isOracle);
            var stateManagerQueries = new StateManagerQueries(connectionInfo);

            return stateManagerQueries.GetAllManualTransitions(entityType, userNumber);
        }

        /// <summary>
        /// Reads the record's state name, then looks it up among the configured states while
        /// ignoring surrounding spaces and letter case, unlike the exact matches used elsewhere in
        /// this class. Returns null when the record has no state name or when the name matches no
        /// configured state. A missing record throws CalroTecItemNotFoundException.
        /// </summary>
        public static StateModel GetCurrentState(string connectionString, bool isOracle, string entity, IDictionary<string, object> keys)
        {
            WFEntityType entityType = GetWFEntityByNameOrThrow(entity);
            CheckKeysOrThrow(entityType, keys);

            var connectionInfo = new ConnectionInfo(connectionString, isOracle);
            var stateManagerQueries = new StateManagerQueries(connectionInfo);

            CheckEntityExistsOrThrow(stateManagerQueries, entityType, keys);

            var stateName = stateManagerQueries.GetCurrentState(entityType, keys);
            if (stateName == null) return null;

            // Example: a stored name "Ready " matches a configured "READY" here, because both
            // sides are trimmed and upper-cased.
            return stateManagerQueries.GetStates(entityType).FirstOrDefault(x => x.StateName.Trim().ToUpper() == stateName.Trim().ToUpper());
        }
        /// <summary>
        /// Tells the caller which e-signature dialog, if any, a manual move from curStateName to
        /// endStateName needs, working from state names alone without record keys. Throws when the
        /// end state is unknown, when no manual transition links the two states, or when none of
        /// those transitions is allowed for the user. Otherwise returns the dialog of the first
        /// manual transition, or an empty string.
        /// </summary>
        public static string NeedESignDialog(string connectionString, bool isOracle, string entity, string curStateName, string endStateName, int userNumber)
        {
            WFEntityType entityType = GetWFEntityByNameOrThrow(entity);

            var connectionInfo = new ConnectionInfo(connectionString, isOracle);
            var stateManagerQueries = new StateManagerQueries(connectionInfo);
            
            var states = stateManagerQueries.GetStates(entityType);
            
            // A current name that is unknown or null is replaced by a placeholder state named
            // NULL, so the query looks for transitions out of the initial state.
            var curState = states.FirstOrDefault(x => x.StateName == curStateName) ?? new StateModel { StateName = "NULL" };
            
            var endState = states.FirstOrDefault(x => x.StateName == endStateName);
            if (endState == null)
                throw new CalroTecException("Wrong end state.");

            // Only manual ("M") transitions count. The Where is lazy, so it is evaluated again
            // each time the sequence is enumerated below.
            var stateTransitions = stateManagerQueries.GetStateTransitions(entityType, curState, endState, userNumber).Where(x => x.TransMode == "M");

            if (!stateTransitions.Any()) throw new CalroTecException("There is no such transition.");
            if (!stateTransitions.Any(x => x.StateAllowed)) throw new CalroTecException("Transition is not allowed for user.");

            // The dialog comes from the first manual transition in query order, and that
            // transition is not required to be one of the allowed ones.
            if (stateTransitions.Any() && !string.IsNullOrEmpty(stateTransitions.First().ManualESignDialog))
                return stateTransitions.First().ManualESignDialog;

            return String.Empty;
        }
        /// <summary>
        /// Moves one record to endStateName on a user's request. Returns false without writing when
        /// the end state is unknown or when no allowed manual transition with passing rules exists.
        /// Returns true after the change, which also triggers any automatic transitions that follow
        /// it. Problems with keys, or a record that does not exist, throw instead.
        /// </summary>
        public static bool PerformManualTransition(string connectionString, bool isOracle, string entity, IDictionary<string, object> keys, IDictionary<string, object> fields, string endStateName, int userNumber, long hSec, int checkSumVersion, int timeZoneInMinutes, string userReason)
        {
            Log.Verbose($"[Manual transition] {entity} ({keys.PrintToString()}) to {endStateName}");

            var connectionInfo = new ConnectionInfo(connectionString, isOracle);
            var entityType = GetWFEntityByNameOrThrow(entity);
            CheckKeysOrThrow(entityType, keys);

            var stateManagerQueries = new StateManagerQueries(connectionInfo);
            CheckEntityExistsOrThrow(stateManagerQueries, entityType, keys);
            // The name may be null or may match no configured state; both cases are handled below.
            var curStateName = stateManagerQueries.GetCurrentState(entityType, keys);

            var states = stateManagerQueries.GetStates(entityType);

            var curState = states.FirstOrDefault(x => x.StateName == curStateName);
            var endState = states.FirstOrDefault(x => x.StateName == endStateName);

            // An unknown end state is a soft failure that returns false, whereas NeedESignDialog
            // throws for the same case.
            if (endState == null)
                return false;

            // A stored state name that matches no configured state, and is not literally NULL, is
            // first reset to the NULL state with its own audit log and automatic follow-ups. The
            // state is then read again, because those follow-ups may already have moved the
            // record.
            if (curState == null && curStateName != "NULL")
            {
                SetAndManageTransientState(connectionInfo, entityType, keys, fields, null, new StateModel { StateName = "NULL" },
                    userNumber, hSec, checkSumVersion, timeZoneInMinutes, null, null, null);
                curStateName = stateManagerQueries.GetCurrentState(entityType, keys);
                curState = states.FirstOrDefault(x => x.StateName == curStateName);
            }

            // Keeps transitions that are manual and allowed for the user. If curState is still
            // null at this point, it goes to the query as null.
            var stateTransitions = stateManagerQueries.GetStateTransitions(entityType, curState, endState, userNumber)
                .Where(x => x.TransMode == "M" && x.StateAllowed);
            // CheckAutoRules sets AutoRulesCheck only on transitions that carry rules. The next
            // filter keeps every transition whose value is not false, so transitions that were
            // never evaluated stay eligible.
            CheckAutoRules(connectionInfo, entityType, keys, stateTransitions);
            stateTransitions = stateTransitions.Where(x => x.AutoRulesCheck != false);
            
            if (!stateTransitions.Any())
                return false;
            
            // The audit reason depends only on the name of the target state.
            var silentReason = GetManualTransitionSilentReason(endState.StateName);

            // fields carries the e-signature data read by SignInternal. previousStates starts
            // empty, so the cycle guard counts only from this call onward.
            SetAndManageTransientState(connectionInfo, entityType, keys, fields, curState, endState, userNumber, hSec, checkSumVersion, timeZoneInMinutes, silentReason, userReason, null);

            return true;
        }

        /// <summary>
        /// Public entry point that starts a fresh automatic chain with no visited states.
        /// </summary>
        public static bool PerformAutomaticTransition(string connectionString, bool isOracle, string entity, IDictionary<string, object> keys, int userNumber, long hSec, int checkSumVersion, int timeZoneInMinutes)
        {
            var connectionInfo = new ConnectionInfo(connectionString, isOracle);
            return PerformAutomaticTransitionInternal(connectionInfo, entity, keys, userNumber, hSec, checkSumVersion, timeZoneInMinutes, null);
        }

        /// <summary>
        /// Fires at most one automatic transition from the record's current state, then continues
        /// recursively from the new state through SetAndManageTransientState. previousStates is a
        /// single list shared by the whole chain; it is how the cycle guard in
        /// SetAndManageTransientState sees earlier steps. Returns true when a transition or a reset
        /// was chosen, and false when no automatic transition applies.
        /// </summary>
        private static bool PerformAutomaticTransitionInternal(ConnectionInfo connectionInfo, string entity, IDictionary<string, object> keys, int userNumber, long hSec,
            int checkSumVersion, int timeZoneInMinutes, List<string> previousStates)
        {
            Log.Verbose($"[Automatic transition] {entity} ({keys.PrintToString()})");


            // Created on the first call of a chain, then passed down unchanged through each
            // recursive step.
            if (previousStates == null)
                previousStates = new List<string>();

            var entityType = GetWFEntityByNameOrThrow(entity);
            CheckKeysOrThrow(entityType, keys);

            var stateManagerQueries = new StateManagerQueries(connectionInfo);
            CheckEntityExistsOrThrow(stateManagerQueries, entityType, keys);
            var curStateName = stateManagerQueries.GetCurrentState(entityType, keys);

            var states = stateManagerQueries.GetStates(entityType);

            var curState = states.FirstOrDefault(x => x.StateName == curStateName);


            // An unrecognised stored state is reset to NULL and the method returns at once. The
            // recursive call inside SetAndManageTransientState then looks for automatic
            // transitions out of NULL.
            if (curState == null && curStateName != "NULL")
            {
                SetAndManageTransientState(connectionInfo, entityType, keys, null, null, new StateModel { StateName = "NULL" },
                    userNumber, hSec, checkSumVersion, timeZoneInMinutes, null, null, previousStates);
                return true;
            }

            // Automatic ("A") transitions are looked up with no end state and no user, so user
            // permissions do not restrict them.
            var stateTransitions = stateManagerQueries.GetStateTransitions(entityType, curState, null, null).Where(x => x.TransMode == "A");
            if (!stateTransitions.Any())
            {
                return false;
            }
            // The transition with the highest AutoPriority is tried first, and ToArray fixes that
            // order before any rule is evaluated against the database. Example: with priorities 5,
            // 3 and 1, if the rule of 5 is false and the rule of 3 is true, the 3 transition is
            // taken and 1 is never checked. A transition with an empty rule counts as true.
            foreach (var transition in stateTransitions.OrderByDescending(x => x.AutoPriority).ToArray())
            {
                if (ValidateRule(connectionInfo, entityType, keys, transition.AutoRules))
                {
                    Log.Verbose($"[Automatic rule] [{transition.AutoRules}] {entity} ({keys.PrintToString()})");
                    var endState = states.FirstOrDefault(x => x.StateName == transition.EndState);
                    // A transition whose end state is not in the configured list is skipped, and
                    // the next priority is tried.
                    if (endState == null)
                    {
                        continue;
                    }
                    
                    // The fixed reason marks the audit entry as automatic. Returning here leaves
                    // any further steps to the recursion.
                    SetAndManageTransientState(connectionInfo, entityType, keys, null, curState, endState, userNumber, hSec, checkSumVersion, timeZoneInMinutes, 
                        "Changed by automatic transition", null, previousStates);

                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Lists the transitions out of the record's current state and fills AutoRulesCheck on
        /// those that are allowed and carry rules, so a caller can see which rule checks currently
        /// pass. The rule results do not remove anything from the list.
        /// </summary>
        public static IEnumerable<StateTransitionModel> GetNextStates(string connectionString, bool isOracle, string entity, IDictionary<string, object> keys, int? userNumber = null)
        {
            var entityType = GetWFEntityByNameOrThrow(entity);
            CheckKeysOrThrow(entityType, keys);

            var connectionInfo = new ConnectionInfo(connectionString, isOracle);
            var stateManagerQueries = new StateManagerQueries(connectionInfo);
            CheckEntityExistsOrThrow(stateManagerQueries, entityType, keys);
            var curStateName = stateManagerQueries.GetCurrentState(entityType, keys);

            var stateTransitions = GetNextStates(stateManagerQueries, entityType, curStateName, userNumber);
            CheckAutoRules(connectionInfo, entityType, keys, stateTransitions);

            return stateTransitions;
        }

        /// <summary>
        /// Overload by state name: it takes no keys, runs no existence check and evaluates no
        /// rules, so AutoRulesCheck is left as the query returned it.
        /// </summary>
        public static IEnumerable<StateTransitionModel> GetNextStates(string connectionString, bool isOracle, string entity, string curStateName, int? userNumber = null)
        {
            var entityType = GetWFEntityByNameOrThrow(entity);

            var connectionInfo = new ConnectionInfo(connectionString, isOracle);
            var stateManagerQueries = new StateManagerQueries(connectionInfo);

            return GetNextStates(stateManagerQueries, entityType, curStateName, userNumber);
        }

        /// <summary>
        /// Chooses the reason text stored with a manual change. Only three sample states have their
        /// own text; every other target, including states of other entity types, gets the generic
        /// text.
        /// </summary>
        private static string GetManualTransitionSilentReason(string stateName)
        {
            switch (stateName)
            {
                case WorkflowSampleStates.SAMP_RECEIVED:
                    return "Sample received";
                case WorkflowSampleStates.SAMP_VALIDATED:
                    return "Sample validated";
                case WorkflowSampleStates.SAMP_DELETED:
                    return "Sample deleted";
                default:
                    return "Status changed manually";
            }
        }

        /// <summary>
        /// Builds the extra column values written together with the new state and records their old
        /// and new values in the audit log. Only Sample records get changes; any other type, or a
        /// null newState, returns an empty result. Some cases also write to the database directly,
        /// before the state update: deleting analyses, auto-validating analyses and inserting the
        /// sample log entry.
        /// </summary>
        private static AdditionalChangesModel PerformAndPrepareAdditionalChanges(WFEntityType entityType, IDictionary<string, object> keys, IDictionary<string, object> fields,
            StateModel currentState, StateModel newState, string userName, long hSec, ConnectionInfo connectionInfo, AuditTrailManager auditTrailLog)
        {
            var result = new AdditionalChangesModel();
            if (newState == null) return result;

            if (entityType == WFEntityType.Sample)
            {
                var sampleQueries = new SampleQueries(connectionInfo);
                // Sample keys must contain SAMPNO; if it is absent, the dictionary indexer throws
                // KeyNotFoundException.
                string sampNo = keys["SAMPNO"].ToString();
                SampleModel sampleModel = sampleQueries.GetSampleBySampno(sampNo);
                result.Entity = sampleModel;

                var serviceQueries = new ServiceQueries(connectionInfo);
                // Timestamps come from the database server clock, so every column stamped in one
                // change shares this single value.
                DateTime serverTime = serviceQueries.GetDatabaseServerTime();

                var sysmgrQueries = new SysMgrQueries(connectionInfo);
                DesktopAliasesModel desktopAliases = sysmgrQueries.GetDesktopAliases();

                // Pairs is filled with Dictionary.Add, which throws on a key already present.
                // Within one call, each column may therefore be added only once across
                // SignInternal, the state case below and the trailer.
                SignInternal(connectionInfo, fields, result.Pairs, auditTrailLog, sampleModel.SignUser);

                switch (newState.StateName)
                {
                    // Entering NULL stamps the creation date with a SQL "now" expression that the
                    // database evaluates, not with the serverTime value.
                    case WorkflowSampleStates.NULL:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.CreateDate], SqlExpressionValue.GetNow(connectionInfo.IsOracle));
                        break;
                    // Not ready withdraws collection permission by clearing ColOkTime and setting
                    // OkToCollect to 0.
                    case WorkflowSampleStates.SAMP_NOT_READY:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ColOkTime], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ColOkTime], sampleModel.ColOkTime, null);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.OkToCollect], 0);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.OkToCollect], sampleModel.OkToCollect.ToYesNo(), WorkflowStrings.NO);
                        break;
                    case WorkflowSampleStates.SAMP_READY_TO_COLLECT:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ColOkTime], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ColOkTime], sampleModel.ColOkTime, serverTime);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.OkToCollect], 1);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.OkToCollect], sampleModel.OkToCollect.ToYesNo(), WorkflowStrings.YES);
                        break;
                    case WorkflowSampleStates.SAMP_COLLECTED:
                        // SetAndManageTransientState reads this flag after the state update and
                        // recalculates due dates when it is set.
                        sampleModel.RecalculateDueDates = true;
                        // ColOkTime is stamped here only when the sample jumps straight from NULL,
                        // skipping the ready-to-collect step that would otherwise set it.
                        if (currentState != null && currentState.StateName == WorkflowSampleStates.NULL)
                        {
                            result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ColOkTime], serverTime);
                            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ColOkTime], sampleModel.ColOkTime, serverTime);
                        }

                        // Collection date and collector are filled only when no collection date
                        // exists yet, so an earlier value is kept.
                        if (sampleModel.ColDate == null)
                        {
                            result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ColDate], serverTime);
                            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ColDate], sampleModel.ColDate, serverTime);
                            result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.SampCol], userName);
                            auditTrailLog.AddBoth(AuditTrailUtils.GetPropertyName(SampleFields.SampCol, desktopAliases), sampleModel.SampCol, userName);
                        }
                        break;
                    case WorkflowSampleStates.SAMP_NOT_COLLECTED:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.SampCol], userName);
                        auditTrailLog.AddBoth(AuditTrailUtils.GetPropertyName(SampleFields.SampCol, desktopAliases), sampleModel.SampCol, userName);
                        break;
                    case WorkflowSampleStates.SAMP_IN_TRANSIT:
                        if (currentState != null && currentState.StateName == WorkflowSampleStates.NULL)
                        {
                            result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ColOkTime], serverTime);
                            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ColOkTime], sampleModel.ColOkTime, serverTime);
                        }
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ShipTime], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ShipTime], sampleModel.ShipTime, serverTime);
                        break;
                    case WorkflowSampleStates.SAMP_RECEIVED:
                        AddRecieveChanges(result.Pairs, auditTrailLog, sampleModel, serverTime, userName, desktopAliases);
                        // Receiving a sample that was marked not collected deletes all its
                        // analyses. They are read first so that each one can be audited as removed
                        // under its own sample|code log.
                        if (currentState != null && currentState.StateName == WorkflowSampleStates.SAMP_NOT_COLLECTED)
                        {
                            var analysisQueries = new AnalysisQueries(connectionInfo);
                            var analysesForSamp = analysisQueries.GetAnalysesBySampno(sampNo);
                            analysisQueries.DeleteAnalysesBySampno(sampNo);
                            foreach (var analysis in analysesForSamp)
                            {
                                AuditTrailLog analysisAuditTrail = auditTrailLog.GetLog(WFEntityType.SampleAnalysis, sampNo + "|" + analysis.ACode);
                                analysisAuditTrail.AddBoth("Analysis code", analysis.ACode, null);
                            }
                        }
                        break;
                    // Returning to analysis pending clears CompleteDate. The receive fields are
                    // added only if the sample was never reviewed, so a sample that reaches this
                    // state without passing through received still gets them once.
                    case WorkflowSampleStates.SAMP_ANALYSIS_PENDING:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.CompleteDate], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.CompleteDate], sampleModel.CompleteDate, null);
                        if (currentState != null && currentState.StateName == WorkflowSampleStates.NULL)
                        {
                            result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ColOkTime], serverTime);
                            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ColOkTime], sampleModel.ColOkTime, serverTime);
                        }
                        if (!sampleModel.IsReviewed) AddRecieveChanges(result.Pairs, auditTrailLog, sampleModel, serverTime, userName, desktopAliases);
                        break;
                    case WorkflowSampleStates.SAMP_ANALYSIS_COMPLETE:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.CompleteDate], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.CompleteDate], sampleModel.CompleteDate, null);
                        if (!sampleModel.IsReviewed) AddRecieveChanges(result.Pairs, auditTrailLog, sampleModel, serverTime, userName, desktopAliases);
                        break;
                    // The validate queue clears every report, invoice, validation and completion
                    // column, so the sample has to go through those steps again.
                    case WorkflowSampleStates.SAMP_VALIDATE_QUEUE:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.RepDate], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.RepDate], sampleModel.RepDate, null);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.RepName], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.RepName], sampleModel.RepName, null);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.InvDate], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.InvDate], sampleModel.InvDate, null);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.InvName], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.InvName], sampleModel.InvName, null);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ValDate], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ValDate], sampleModel.ValDate, null);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ValUser], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ValUser], sampleModel.ValUser, null);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.CompleteDate], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.CompleteDate], sampleModel.CompleteDate, null);
                        break;
                    case WorkflowSampleStates.SAMP_VALIDATED:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ValDate], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ValDate], sampleModel.ValDate, serverTime);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ValUser], userName);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ValUser], sampleModel.ValUser, userName);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.LabReleaseTime], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.LabReleaseTime], sampleModel.LabReleaseTime, serverTime);
                        // Analyses are auto-validated only when the ANALYSIS_AUTOVALIDATION
                        // setting is on; see AutoValidateAnalyses.
                        AutoValidateAnalyses(connectionInfo, auditTrailLog, sampleModel, serverTime, userName);
                        break;
                    case WorkflowSampleStates.SAMP_REPORT_QUEUE:
                        // currentState.StateName is read without a null check in this case and the
                        // two like it below, so a move into these states needs a known current
                        // state. When the sample comes directly from analysis complete, the
                        // validation fields are added here if it qualifies for auto-validation.
                        if (currentState.StateName == WorkflowSampleStates.SAMP_ANALYSIS_COMPLETE)
                            AddAutoValidateChanges(connectionInfo, result.Pairs, auditTrailLog, sampleModel, serverTime, userName);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.CompleteDate], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.CompleteDate], sampleModel.CompleteDate, null);
                        break;
                    case WorkflowSampleStates.SAMP_REPORTED:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.RepDate], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.RepDate], sampleModel.RepDate, serverTime);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.LabReleaseTime], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.LabReleaseTime], sampleModel.LabReleaseTime, serverTime);
                        // The report name is set to the fixed FORCED marker rather than to the
                        // user.
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.RepName], WorkflowStrings.FORCED);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.RepName], sampleModel.RepName, WorkflowStrings.FORCED);
                        break;
                    case WorkflowSampleStates.SAMP_REPORT_REJECTED:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.LabReleaseTime], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.LabReleaseTime], sampleModel.LabReleaseTime, serverTime);
                        break;
                    case WorkflowSampleStates.SAMP_INVOICE_QUEUE:
                        if (currentState.StateName == WorkflowSampleStates.SAMP_ANALYSIS_COMPLETE)
                            AddAutoValidateChanges(connectionInfo, result.Pairs, auditTrailLog, sampleModel, serverTime, userName);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.CompleteDate], null);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.CompleteDate], sampleModel.CompleteDate, null);
                        break;
                    case WorkflowSampleStates.SAMP_INVOICED:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ProductOkTime], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ProductOkTime], sampleModel.ProductOkTime, serverTime);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.InvDate], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.InvDate], sampleModel.InvDate, serverTime);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.InvName], WorkflowStrings.FORCED);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.InvName], sampleModel.InvName, WorkflowStrings.FORCED);
                        // LabReleaseTime is kept when it is already set, for example by an earlier
                        // validation or report.
                        if (sampleModel.LabReleaseTime == null)
                        {
                            result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.LabReleaseTime], serverTime);
                            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.LabReleaseTime], sampleModel.LabReleaseTime, serverTime);
                        }
                        break;
                    case WorkflowSampleStates.SAMP_INVOICE_REJECTED:
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ProductOkTime], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ProductOkTime], sampleModel.ProductOkTime, serverTime);
                        break;
                    case WorkflowSampleStates.SAMP_COMPLETED:
                        if (currentState.StateName == WorkflowSampleStates.SAMP_ANALYSIS_COMPLETE)
                            AddAutoValidateChanges(connectionInfo, result.Pairs, auditTrailLog, sampleModel, serverTime, userName);
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.CompleteDate], serverTime);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.CompleteDate], sampleModel.CompleteDate, serverTime);
                        break;
                    default:
                        break;
                }

                // The modification stamp, status codes and sample log entry are written for every
                // target except NULL.
                if (newState.StateName != WorkflowSampleStates.NULL)
                {
                    result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ModDate], serverTime);
                    result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.ModUser], userName);
                    result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.HSec], hSec);
                    // SStatus and PSStatus change only when the new state defines them; an empty
                    // value leaves the column untouched.
                    if (!string.IsNullOrEmpty(newState.SStatus))
                    {
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.SStatus], newState.SStatus);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.SStatus], sampleModel.SStatus, newState.SStatus);
                    }
                    if (!string.IsNullOrEmpty(newState.PSStatus))
                    {
                        result.Pairs.Add(WFEntityMappings.MapSampleFields[SampleFields.PSStatus], newState.PSStatus);
                        auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.PSStatus], sampleModel.PsStatus, newState.PSStatus);
                    }

                    var sampleLogQueries = new SampleLogQueries(connectionInfo);
                    // This log insert runs before UpdateState and through its own query object.
                    sampleLogQueries.InsertLogEntry(sampNo, newState.StateName);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds signature columns when fields holds a non-null eSignUserId; otherwise it adds
        /// nothing. SignReason is written whenever its key is present, even when the value is null.
        /// The signer change is audited by initials, looked up for both the sample's previous
        /// signer and the new one; a missing previous signer is audited as null.
        /// </summary>
        private static void SignInternal(ConnectionInfo connectionInfo, IDictionary<string, object> fields,
            Dictionary<WFEntityColumnModel, object> result, AuditTrailLog auditTrailLog, int? originSignUserId)
        {
            if (fields != null && fields.ContainsKey("eSignUserId") && fields["eSignUserId"] != null)
            {
                if (fields.ContainsKey("SIGNREASON"))
                {
                    result.Add(WFEntityMappings.MapSampleFields[SampleFields.SignReason], fields["SIGNREASON"]?.ToString());
                }

                result.Add(WFEntityMappings.MapSampleFields[SampleFields.SignDate], SqlExpressionValue.GetNow(connectionInfo.IsOracle));

                // Convert.ToInt32 accepts numeric values or numeric strings; any other value
                // throws here.
                int? signUser = fields["eSignUserId"] != null ? Convert.ToInt32(fields["eSignUserId"]) : (int?)null;
                result.Add(WFEntityMappings.MapSampleFields[SampleFields.SignUser], signUser);

                var origIntial = originSignUserId.HasValue ? GetUserNameByUserNumber(connectionInfo, originSignUserId.Value) : null;
                var newInitial = signUser.HasValue ? GetUserNameByUserNumber(connectionInfo, signUser.Value) : null;
                auditTrailLog.AddAttended(AuditTrailProperties.SamplePropertyNames[SampleFields.SignUser], origIntial, newInitial);
            }
        }

        /// <summary>
        /// A current name missing from the configured states, null included, is treated as the NULL
        /// placeholder. Transitions whose end state is not a configured state are dropped, so
        /// callers see only targets that exist.
        /// </summary>
        private static IEnumerable<StateTransitionModel> GetNextStates(StateManagerQueries stateManagerQueries, WFEntityType entityType, string curStateName, int? userNumber = null)
        {
            var states = stateManagerQueries.GetStates(entityType);
            var curState = states.FirstOrDefault(x => x.StateName == curStateName);

            IEnumerable<StateTransitionModel> stateTransitions = null;

            if (curState == null)
                stateTransitions = stateManagerQueries.GetStateTransitions(entityType, new StateModel { StateName = "NULL" }, null, userNumber);
            else
                stateTransitions = stateManagerQueries.GetStateTransitions(entityType, curState, null, userNumber);

            return stateTransitions.Where(x => states.Any(y => x.EndState == y.StateName));
        }

        /// <summary>
        /// Applies one state change, then tries an automatic transition from the new state. The
        /// order matters: additional changes, with their own direct writes, are prepared before
        /// UpdateState; the due-date recalculation runs after it; and the audit log is saved before
        /// the using block disposes it. The automatic step runs outside the using block, so each
        /// step in a chain gets its own audit log.
        /// </summary>
        private static void SetAndManageTransientState(ConnectionInfo connectionInfo,
            WFEntityType entityType, IDictionary<string, object> keys, IDictionary<string, object> fields,
            StateModel currentState, StateModel newState, int userNumber, long hSec, int checkSumVersion,
            int timeZoneInMinutes, string silentReason, string userReason, List<string> previousStates)
        {
            if (previousStates == null)
                previousStates = new List<string>();

            // Cycle guard: a state already entered twice in this chain is not entered again, and
            // the step ends without writing or auditing. Example: with previousStates [B, C, B]
            // and newState B, the count is 2, so the method returns here and a loop from B to C to
            // B stops. The comparison ignores case.
            if (previousStates.Count(x => x.Equals(newState.StateName, StringComparison.InvariantCultureIgnoreCase)) == 2)
                return;
            previousStates.Add(newState.StateName);

            Log.Verbose($"[Set state] {entityType} ({keys.PrintToString()}) current: {currentState?.StateName}, new: {newState?.StateName}");

            string userName = GetUserNameByUserNumber(connectionInfo, userNumber);
            // Tells the audit log whether the record is leaving the NULL state; a null
            // currentState counts as not NULL.
            var isOldStateNull = currentState?.StateName == "NULL";

            // The audit record is keyed by the key values joined with "|", in the dictionary's
            // enumeration order.
            using (var auditTrailLog = AuditTrailManager.Create(connectionInfo, userName, hSec, checkSumVersion,
                timeZoneInMinutes, entityType, string.Join("|", keys.Values), isOldStateNull, userReason, silentReason))
            {
                var stateManagerQueries = new StateManagerQueries(connectionInfo);
                // Pre-updating state
                var additionalChanges = PerformAndPrepareAdditionalChanges(
                    entityType, keys, fields, currentState, newState, userName, hSec, connectionInfo, auditTrailLog);

                // The new state and all prepared column values are written in a single UpdateState
                // call.
                stateManagerQueries.UpdateState(entityType, keys, newState, additionalChanges.Pairs);

                AuditStateChanges(entityType, currentState, newState, auditTrailLog);
                // Due dates are recalculated only for samples whose prepared changes set
                // RecalculateDueDates. The collected case and the receive helper set it.
                if (entityType == WFEntityType.Sample && additionalChanges != null && additionalChanges.Entity != null && ((SampleModel) additionalChanges.Entity).RecalculateDueDates)
                {
                    var dateCalculationManager = new DateCalculationManager(connectionInfo.ConnectionString, connectionInfo.IsOracle, userName, auditTrailLog);
                    dateCalculationManager.RecalculateSampleDueDates(keys["SAMPNO"].ToString());
                }
                // Post-updating state
                auditTrailLog.Save();

            }
            // Recursive automatic step that shares the previousStates list. The entity is passed
            // by its enum name, so GetWFEntityByNameOrThrow must find a mapping whose name equals
            // that name ignoring case. The result of the call is ignored.
            PerformAutomaticTransitionInternal(connectionInfo, entityType.ToString(), keys, userNumber, hSec, checkSumVersion, timeZoneInMinutes, previousStates);
        }

        /// <summary>
        /// Only samples audit the state column itself; other entity types record no state change
        /// here.
        /// </summary>
        private static void AuditStateChanges(WFEntityType entityType, StateModel oldState, StateModel newState, AuditTrailLog auditLog)
        {
            if (entityType == WFEntityType.Sample)
            {
                auditLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.CurrentState], oldState?.StateName, newState.StateName);
            }
        }

        /// <summary>
        /// Matches the name against WFEntityMappings ignoring case and returns the first matching
        /// entity type. An unknown name is logged and thrown as CalroTecException.
        /// </summary>
        private static WFEntityType GetWFEntityByNameOrThrow(string entity)
        {
            if (!WFEntityMappings.Map.Any(x => x.Value.Name.ToUpper().Equals(entity.ToUpper())))
            {
                Log.Warning($"{entity} entity is not supported.");
                throw new CalroTecException($"{entity} entity is not supported.");
            }

            return WFEntityMappings.Map.First(x => x.Value.Name.ToUpper() == entity.ToUpper()).Key;
        }

        /// <summary>
        /// Runs three checks in order: keys are present, the key count equals the mapping's key
        /// count, and every mapped key name appears in keys. Except uses default string equality,
        /// so key names must match case exactly. Example: a mapping with two key names, and keys
        /// holding one of them plus an unrelated name, passes the count check but fails the last
        /// one.
        /// </summary>
        private static void CheckKeysOrThrow(WFEntityType entityType, IDictionary<string, object> keys)
        {
            if (keys == null || keys.Count == 0)
            {
                Log.Warning($"Keys can not be null or empty. {entityType} ({keys.PrintToString()})");
                throw new CalroTecException("Keys can not be null or empty.");
            }

            if (WFEntityMappings.MapEntityKeys[entityType].Length != keys.Count)
            {
                Log.Warning($"Insufficient number of keys. {entityType} ({keys.PrintToString()})");
                throw new CalroTecException("Insufficient number of keys.");
            }

            if (WFEntityMappings.MapEntityKeys[entityType].Select(x => x.Name).Except(keys.Keys).Any())
            {
                Log.Warning($"Not all keys are valid. {entityType} ({keys.PrintToString()})");
                throw new CalroTecException("Not all keys are valid.");
            }
        }

        /// <summary>
        /// A record that does not exist throws CalroTecItemNotFoundException, not the
        /// CalroTecException used by the input checks.
        /// </summary>
        private static void CheckEntityExistsOrThrow(StateManagerQueries stateManagerQueries, WFEntityType entityType, IDictionary<string, object> keys)
        {
            if (!stateManagerQueries.CheckEntityExists(entityType, keys))
            {
                Log.Warning($"Item not found. {entityType} ({keys.PrintToString()})");
                throw new CalroTecItemNotFoundException("Item not found.");
            }
        }

        /// <summary>
        /// Evaluates a rule expression for one record, treating an empty or whitespace rule as
        /// true. Parentheses are padded with spaces, then the text is split on spaces and
        /// upper-cased, so operators are recognised in any case. Every other token is a rule name,
        /// checked through WFRules.CheckRule and replaced by "true" or "false". All names are
        /// evaluated, repeats included, before any logic is resolved.
        /// </summary>
        private static bool ValidateRule(ConnectionInfo connectionInfo, WFEntityType entityType, IDictionary<string, object> keys, string rule)
        {
            var result = true;

            if (string.IsNullOrWhiteSpace(rule))
                return result;

            var rulesMapper = new WFRules();

            var operators = new[] { "AND", "OR", "NOT", "(", ")" };

            var lexems = rule.Replace("(", " ( ").Replace(")", " ) ")
                .Split(' ').Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim().ToUpper()).ToArray();

            for (int i = 0; i < lexems.Length; i++)
            {
                if (operators.Contains(lexems[i]))
                {
                    if (lexems[i] == "AND") lexems[i] = " AND ";
                    if (lexems[i] == "OR") lexems[i] = " OR ";
                    if (lexems[i] == "NOT") lexems[i] = " NOT ";
                }
                else
                    lexems[i] = rulesMapper.CheckRule(connectionInfo, lexems[i], entityType, keys) ? "true" : "false";
            }

            // Example: "A and (b or not c)" gives the tokens A AND ( B OR NOT C ). With A true and
            // B and C false, they join to "true AND (false OR  NOT false)". ResolveRule reduces
            // this to "true AND (false OR true)", then "true AND true", then "true".
            return ResolveRule(string.Join("", lexems));
        }

        internal static bool ResolveRule(string rule)
        {
            // Rewrites the expression by plain text substitution until a pass changes nothing.
            // Example: "(true OR false) AND  NOT false" becomes "true AND true" in the first pass
            // and "true" in the second. Any text that cannot be reduced to exactly "true" or
            // "false" ends in an exception.
            for (string old = null; rule != old;)
            {
                old = rule;
                // Each pass applies the replacements in this fixed order: AND, then OR, then
                // parentheses, then NOT. A pattern created by a later replacement is handled in
                // the next pass.
                rule = rule.Replace("true AND false", "false");
                rule = rule.Replace("true AND true", "true");

                rule = rule.Replace("false AND true", "false");
                rule = rule.Replace("false AND false", "false");

                rule = rule.Replace("false OR false", "false");
                rule = rule.Replace("true OR false", "true");
                rule = rule.Replace("true OR true", "true");
                rule = rule.Replace("false OR true", "true");

                rule = rule.Replace("(false)", "false");
                rule = rule.Replace("(true)", "true");

                // NOT is matched together with its leading space because ValidateRule pads each
                // operator, so "A AND NOT B" reads "true AND  NOT false" and becomes "true AND true".
                rule = rule.Replace(" NOT false", "true");
                rule = rule.Replace(" NOT true", "false");
            }

            if (rule == "true") return true;
            if (rule == "false") return false;

            Log.Error("Failed to parse the rule: " + rule);
            throw new CalroTecException("Wrong source rule.");
        }

        /// <summary>
        /// Returns the user's initials, which serve as the user name in all stamped columns and
        /// audit entries.
        /// </summary>
        private static string GetUserNameByUserNumber(ConnectionInfo connectionInfo, int userNumber)
        {
            var userHeadQueries = new UserHeadQueries(connectionInfo);
            return userHeadQueries.GetInitialsByUserNumber(userNumber);
        }

        /// <summary>
        /// Marks the sample as reviewed, stamps the submission date, fills collection date and
        /// collector if they are still empty, and flags due-date recalculation. The reviewed flag
        /// is audited silently, with a fixed old value of 0.
        /// </summary>
        private static void AddRecieveChanges(Dictionary<WFEntityColumnModel, object> result, AuditTrailManager auditTrailLog, 
            SampleModel sample, DateTime serverTime, string userName, DesktopAliasesModel desktopAliases)
        {
            result.Add(WFEntityMappings.MapSampleFields[SampleFields.IsReviewed], 1);
            auditTrailLog.AddSilent(AuditTrailProperties.SamplePropertyNames[SampleFields.IsReviewed], 0, 1);
            result.Add(WFEntityMappings.MapSampleFields[SampleFields.SubDate], serverTime);
            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.SubDate], sample.SubDate, serverTime);
            if (sample.ColDate == null)
            {
                result.Add(WFEntityMappings.MapSampleFields[SampleFields.ColDate], serverTime);
                auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ColDate], sample.ColDate, serverTime);
                result.Add(WFEntityMappings.MapSampleFields[SampleFields.SampCol], userName);
                auditTrailLog.AddBoth(AuditTrailUtils.GetPropertyName(SampleFields.SampCol, desktopAliases), sample.SampCol, userName);
            }

            sample.RecalculateDueDates = true;
        }

        /// <summary>
        /// Adds validation date, validation user and release time only when the sample is
        /// auto-validated and not flagged do-not-validate; both rule checks run before the
        /// decision. Example: auto-validated true with do-not-validate false proceeds, and every
        /// other combination returns without changes.
        /// </summary>
        private static void AddAutoValidateChanges(ConnectionInfo connectionInfo,
            Dictionary<WFEntityColumnModel, object> result, AuditTrailManager auditTrailLog, SampleModel sample, DateTime serverTime, string userName)
        {
            var sampleRules = new SampleRules();

            var sampAutovalidated = sampleRules.SampAutoValidated(connectionInfo, sample.SampNo);
            var sampDoNotValidate = sampleRules.SampDoNotValidate(connectionInfo, sample.SampNo);

            if (!sampAutovalidated | sampDoNotValidate)
                return;

            result.Add(WFEntityMappings.MapSampleFields[SampleFields.ValDate], serverTime);
            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ValDate], sample.ValDate, serverTime);
            result.Add(WFEntityMappings.MapSampleFields[SampleFields.ValUser], userName);
            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.ValUser], sample.ValUser, userName);
            result.Add(WFEntityMappings.MapSampleFields[SampleFields.LabReleaseTime], serverTime);
            auditTrailLog.AddBoth(AuditTrailProperties.SamplePropertyNames[SampleFields.LabReleaseTime], sample.LabReleaseTime, serverTime);
            AutoValidateAnalyses(connectionInfo, auditTrailLog, sample, serverTime, userName);
        }

        /// <summary>
        /// Runs only when the ANALYSIS_AUTOVALIDATION system setting reads true, with false passed
        /// as its default. Each analysis not yet validated is saved at once with modification and
        /// validation date and user, separately from the sample's UpdateState, and is audited under
        /// its sample|code log. A fresh dictionary using WFEntityColumnModelComparer is built for
        /// each analysis, so each save carries only its own four columns.
        /// </summary>
        private static void AutoValidateAnalyses(ConnectionInfo connectionInfo, AuditTrailManager auditTrailLog, SampleModel sample, DateTime serverTime, string userName)
        {
            var sysmgrQueries = new SysMgrQueries(connectionInfo);
            var autoValidate = sysmgrQueries.GetBoolByName("ANALYSIS_AUTOVALIDATION", false);
            if (!autoValidate)
                return;

            var analysisQueries = new AnalysisQueries(connectionInfo);

            var notValidAnalyses = analysisQueries.GetNotValidAnalysesBySampno(sample.SampNo);
            foreach (var analysis in notValidAnalyses)
            {
                var aAuditLog = auditTrailLog.GetLog(WFEntityType.SampleAnalysis, sample.SampNo + "|" + analysis.ACode);

                var result = new Dictionary<WFEntityColumnModel, object>(new WFEntityColumnModelComparer());
                result[new WFEntityColumnModel { Name = "AMODDATE", DbType = DbType.DateTime }] = serverTime;
                result[new WFEntityColumnModel { Name = "AMODUSER", DbType = DbType.String }] = userName;
                result[new WFEntityColumnModel { Name = "AVALDATE", DbType = DbType.DateTime }] = serverTime;
                aAuditLog.AddBoth($"AH_{analysis.ACode}_AVDA", analysis.AValDate, serverTime);
                result[new WFEntityColumnModel { Name = "AVALUSER", DbType = DbType.String }] = userName;
                aAuditLog.AddBoth($"AH_{analysis.ACode}_AVUS", analysis.AValUser, userName);

                analysisQueries.SaveAnalysisChanges(sample.SampNo, analysis.ACode, result);
            }
        }

        /// <summary>
        /// Sets AutoRulesCheck on each transition that is allowed and has a rule; transitions that
        /// are not allowed or have no rule keep their existing value. Nothing is removed here,
        /// because callers filter afterwards. Null or empty input does nothing.
        /// </summary>
        private static void CheckAutoRules(ConnectionInfo connectionInfo, WFEntityType entityType,
            IDictionary<string, object> keys, IEnumerable<StateTransitionModel> stateTransitions)
        {
            if (stateTransitions == null || !stateTransitions.Any())
                return;

            foreach (var stateTransition in stateTransitions.Where(x => x.StateAllowed && !string.IsNullOrEmpty(x.AutoRules)))
            {
                stateTransition.AutoRulesCheck = ValidateRule(connectionInfo, entityType, keys, stateTransition.AutoRules);
            }
        }
    }
}
