/*
 * Exposes workflow states and transitions for samples and analyses by calling the workflow
 * library's StateManager with the current connection string, Oracle flag and user. The results are
 * mapped to web models through WorkflowConverter. GetNextStatesByKeys turns request keys into the
 * library's key columns and turns library exceptions into LogicValidationException. MoveToState
 * first looks up the requested manual transition through GetNextStatesByKeys, checks its
 * permission and rule flags, and only then asks the library to perform it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.Workflow;
using CalroTec;
using CalroTec.Exceptions;
using CalroTec.Models;
using Serilog;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class WorkflowLogic : IWorkflowLogic
    {
        private readonly IApplicationContext _applicationContext;

        public WorkflowLogic(IApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Lists the workflow states of an entity; a null or empty entity falls back to "Sample".
        /// Select is deferred, so each state is converted only when the caller enumerates.
        /// </summary>
        public IEnumerable<WFStateModel> GetStates(string entity)
        {
            if (string.IsNullOrEmpty(entity))
            {
                entity = "Sample";
            }

            return StateManager.GetStates(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle, entity)
                .Select(x => WorkflowConverter.ToWebModel(x));
        }

        /// <summary>
        /// Returns the manual transitions for the given user number rather than the context user,
        /// keeping only those whose StateAllowed flag is set.
        /// </summary>
        public IEnumerable<WFStateTransitionModel> GetManualTransitionsForUser(string entity, int userNumber)
        {
            if (string.IsNullOrEmpty(entity))
            {
                entity = "Sample";
            }

            return StateManager.GetAllManualTransitions(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle, entity, userNumber)
                .Where(x => x.StateAllowed)
                .Select(x => WorkflowConverter.ToWebModel(x));
        }

        /// <summary>
        /// Unlike the two methods above, an empty entity is rejected instead of defaulting. Entity
        /// names match case-insensitively, so "SAMPLE" and "Sample" both take the sample branch.
        /// </summary>
        public IEnumerable<WFStateTransitionModel> GetNextStatesByKeys(string entity, Dictionary<string, string> keys, bool manualOnly)
        {
            if (string.IsNullOrEmpty(entity))
            {
                throw new ArgumentOutOfRangeException("entity", "Entity must not be null.");
            }

            try
            {
                switch (entity.ToLower())
                {
                    case "sample":
                        // The sample branch needs the "sampleId" key, which is passed to the
                        // library as the SAMPNO column. A null dictionary fails the same way as a
                        // missing key.
                        if (keys == null || !keys.ContainsKey("sampleId"))
                        {
                            throw new ArgumentOutOfRangeException("keys", "Invalid entity keys.");
                        }

                        return StateManager.GetNextStates(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle,
                         "Sample", new Dictionary<string, object> { { "SAMPNO", keys["sampleId"] } }, _applicationContext.UserId)
                         .Where(x => !manualOnly || x.TransMode.Equals("M", StringComparison.InvariantCultureIgnoreCase))
                         .Select(x => WorkflowConverter.ToWebModel(x));
                    case "analysis":
                        // The analysis branch reads the "code" key and sends it as ACODE.
                        if (keys == null || !keys.ContainsKey("code"))
                        {
                            throw new ArgumentOutOfRangeException("keys", "Invalid entity keys.");
                        }

                        return StateManager.GetNextStates(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle,
                         "Analysis", new Dictionary<string, object> { { "ACODE", keys["code"] } }, _applicationContext.UserId)
                         .Where(x => !manualOnly || x.TransMode.Equals("M", StringComparison.InvariantCultureIgnoreCase))
                         .Select(x => WorkflowConverter.ToWebModel(x));
                    default:
                        throw new ArgumentOutOfRangeException("entity", "Entity is not supported.");
                }
            }
            catch (CalroTecItemNotFoundException ex)
            {
                Log.Verbose(ex.ToString());
                throw new LogicValidationException("Entity not found.");
            }
            catch (CalroTecException ex)
            {
                Log.Verbose(ex.ToString());
                throw new LogicValidationException(ex.Message);
            }
        }

        public void MoveToState(string entity, Dictionary<string, string> keys, string nextState)
        {
            if (string.IsNullOrEmpty(entity))
            {
                throw new ArgumentOutOfRangeException("entity", "Entity must not be null.");
            }

            // Only manual transitions are looked up, so an automatic transition to nextState
            // counts as missing. End states match case-insensitively. The lookup also rejects
            // unsupported entities and missing keys before anything is changed.
            var state = GetNextStatesByKeys(entity, keys, true).FirstOrDefault(x => x.EndState.Equals(nextState, StringComparison.InvariantCultureIgnoreCase));

            if (state == null)
            {
                throw new ArgumentOutOfRangeException("nextState", "There is no such transition.");
            }

            // The checks run in a fixed order: no such transition, then no privilege, then rule
            // failure. A caller sees only the first failing check.
            if (!state.StateAllowed)
            {
                throw new PermissionException(new ErrorMessage { Error = "no_privilege", Description = "Transition is not allowed for current user." });
            }

            if (state.AutoRulesCheck == false)
            {
                throw new LogicValidationException("Transition rule check failed.");
            }

            Dictionary<string, object> entityKeys = null;

            try
            {
                switch (entity.ToLower())
                {
                    case "sample":
                        // keys["sampleId"] is certain to exist here, because the lookup above has
                        // already checked it.
                        entityKeys = new Dictionary<string, object>() { { "SAMPNO", keys["sampleId"] } };

                        // UserId.Value requires the context to carry a user id. The lookup above
                        // accepted the id as it stood.
                        StateManager.PerformManualTransition(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle,
                            "Sample", entityKeys, null, nextState, _applicationContext.UserId.Value, _applicationContext.Hsec, _applicationContext.ConnectionInfo.ChecksumVersion,
                            _applicationContext.ConnectionInfo.TimeZoneInMinutes, string.Empty);
                        break;
                    case "analysis":
                        entityKeys = new Dictionary<string, object>() { { "ACODE", keys["code"] } };

                        StateManager.PerformManualTransition(_applicationContext.ConnectionInfo.RawConnectionString, _applicationContext.ConnectionInfo.IsOracle,
                            "Analysis", entityKeys, null, nextState, _applicationContext.UserId.Value, _applicationContext.Hsec, _applicationContext.ConnectionInfo.ChecksumVersion,
                            _applicationContext.ConnectionInfo.TimeZoneInMinutes, string.Empty);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("entity", "Entity is not supported.");
                }
            }
            catch (CalroTecItemNotFoundException ex)
            {
                Log.Verbose(ex.ToString());
                throw new LogicValidationException("Entity not found.");
            }
            catch (CalroTecException ex)
            {
                Log.Verbose(ex.ToString());
                throw new LogicValidationException(ex.Message);
            }
        }
    }
}
