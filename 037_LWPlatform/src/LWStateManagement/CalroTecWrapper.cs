/*
 * Exposes an object's workflow states and transitions through one long-lived instance. Each public
 * method forwards the stored connection string, database flag, object table and user to static
 * StateManager calls, then reshapes the results into name lists or name-to-description
 * dictionaries. The constructor stores the arguments and creates a SignDialogManager for
 * electronic signatures. It also reads an XML document of default sample states into three lists;
 * the sample-state getters replace those lists with hard-coded defaults when they are null or
 * empty. After a successful PerformAutomaticTransition or PerformManualTransition with
 * TransitionNotifier set, the state read before the call is compared with the state read
 * afterwards, and a notification is sent for the transition that links them.
 */
using CalroTec;
using CalroTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
namespace LWStateManagement
{
    /// <summary>
    /// Wrapper Class for LW Workflow Project. This class is instantiated once in the platform where all the calls from QApps/Client Extension is routed as an API
    /// </summary>
    public class CalroTecWrapper
    {
        /// <summary>
        /// Identify the data store and the user for every StateManager call; set once in the
        /// constructor and read-only afterwards.
        /// </summary>
        private readonly string connectionString;
        private readonly bool isOracle;
        private readonly string objectTable;
        private readonly int userId;

        /// <summary>
        /// Passed unchanged, with userId, to the StateManager transition calls; no method here
        /// reads them for its own logic.
        /// </summary>
        private readonly int hSec;
        private readonly int checkSumVersion;
        private readonly int timeZoneInMinutes;

        /// <summary>
        /// Returned by GetCurrentState when the store holds no state name, and used by
        /// GetSampleInitialStates as the start state of transitions for objects that have no state
        /// yet.
        /// </summary>
        private const string NullStringValue = "NULL";

        //For Persistent@External state
        private SignDialogManager signDialogManager;
        /// <summary>
        /// Filled from the default-states XML in the constructor. They stay null if that XML is
        /// empty or a lookup fails. The sample getters then store a hard-coded default into the
        /// field, so the default persists for the life of the instance.
        /// </summary>
        private List<string> preValidationStates;
        private List<string> postValidationStates;
        private List<string> pendingStates;
        /// <summary>
        /// Called only after a transition succeeds and the state actually changed; when null, no
        /// notification is attempted.
        /// </summary>
        public INotifier TransitionNotifier { get; set; }

        /// <summary>
        /// This variable should be in sync with signDialogManager.ShowSignDialogEveryTime
        /// </summary>
        internal bool ShowSignDialogEveryTime
        {
            get
            {
                // A missing manager counts as showing the dialog every time; SetSilentSign is what
                // turns the manager's flag off.
                return signDialogManager == null || signDialogManager.ShowSignDialogEveryTime;
            }
        }

        /// <summary>
        /// This variable should be in sync with signDialogManager.SignFields
        /// </summary>
        internal Dictionary<string, object> SignFields
        {
            get
            {
                // Returns a new empty dictionary when there is no manager, so this branch never
                // yields null; otherwise it yields whatever the manager's SignFields holds.
                return signDialogManager == null ? new Dictionary<string, object>() : signDialogManager.SignFields;
            }
        }

        /// <summary>
        /// Copies the arguments into fields, creates the sign dialog manager from the object table
        /// and connection string, and then reads the default sample states through
        /// CommonDataAccessClass. The three lists are filled only when that call returns a
        /// non-empty string; otherwise they remain null until a getter supplies defaults.
        /// </summary>
        public CalroTecWrapper(LWPlatform.CalroTecArgs args)
        {
            connectionString = args.ConnectionString;
            isOracle = args.IsOracle;
            objectTable = args.ObjectTable;
            userId = args.UserId;

            hSec = args.HSec;
            timeZoneInMinutes = args.TimeZoneInMinutes;
            checkSumVersion = args.CheckSumVersion;
            signDialogManager = new SignDialogManager(objectTable, connectionString);

            var DB = new LWPlatform.CommonDataAccessClass();
            string sampleStates = DB.GetDefaultStates();
            if (!string.IsNullOrEmpty(sampleStates))
            {
                // Each list comes from the StateConfig element whose Name matches the key without
                // regard to case; a failed lookup gives null for that list only, and the other
                // lists are still loaded.
                preValidationStates = LoadDefaultState(sampleStates, "SamplePreValidationStates");
                postValidationStates = LoadDefaultState(sampleStates, "SamplePostValidationStates");
                pendingStates = LoadDefaultState(sampleStates, "SampleAnalysisPendingStates");
            }
        }
        /// <summary>
        /// Parses xmlString, takes the first StateConfig element anywhere in it whose Name
        /// attribute equals stateConfig ignoring case, and collects the Name attribute of each of
        /// its child elements. For example, a StateConfig named SamplePostValidationStates with
        /// children named A and B yields [A, B].
        /// </summary>
        private List<string> LoadDefaultState(string xmlString, string stateConfig)
        {
            var validationStates = new List<string>();
            try
            {
                var xml = XElement.Parse(xmlString);
                if (xml != null)
                {
                    // If no StateConfig matches, FirstOrDefault gives null and calling Elements on
                    // it throws. A StateConfig or child element without a Name attribute also
                    // throws. Each of these cases ends in the catch and returns null.
                    var validationState = xml.Descendants("StateConfig").FirstOrDefault(c => c.Attribute("Name").Value.ToUpper() == stateConfig.ToUpper()).Elements();
                    foreach (XElement state in validationState)
                    {
                        validationStates.Add(state.Attribute("Name").Value);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged to the database rather than rethrown, so the constructor
                // simply stores null and the getters later fall back to their defaults.
                LWPlatform.LWErrorHandler.LogErrorToDB(ex.Message.ToString(), LWPlatform.Error.SECURITY_LEVEL.LOW.ToString(), LWPlatform.Error.LOG_TYPE.SERVER.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, this.ToString(), "GetCurrentState", connectionString);
                return null;
            }
            return validationStates;
        }

        /// <summary>
        /// Set the signing behavior
        /// </summary>
        /// <param name="signReason"></param>
        /// <param name="userId"></param>
        public void SetSilentSign(string signReason, int userId)
        {
            // Passes the reason and user to the manager and clears its every-time flag, which
            // ShowSignDialogEveryTime then reports as false.
            signDialogManager.SetSilentSign(signReason, userId);
            signDialogManager.ShowSignDialogEveryTime = false;
        }

        /// <summary>
        /// Signs silently as the user given to the constructor.
        /// </summary>
        public void SetSilentSign(string signReason)
        {
            SetSilentSign(signReason, userId);
        }

        /// <summary>
        /// Get the friendly name of the state
        /// </summary>
        /// <param name="stateName"></param>
        /// <returns></returns>
        public string GetStateFriendlyName(string stateName)
        {
            // Compares trimmed names without regard to case, so " SAMP_X " and "samp_x" find the
            // same state. Returns the first match's description, or null when none matches;
            // PerformManualTransition relies on that null to fall back to the raw state name.
            var state = StateManager.GetStates(connectionString, isOracle, objectTable)
                .Where(s => s.StateName.Trim().Equals(stateName.Trim(), StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault();
            if (state == null)
            {
                return null;
            }
            else
            {
                return state.StateDescr;
            }
        }

        /// <summary>
        /// Keeps states whose trimmed type equals PERSISTED ignoring case;
        /// GetPersistedStatesWithDescription compares the type exactly instead.
        /// </summary>
        public List<string> GetPersistedStates()
        {
            return StateManager.GetStates(connectionString, isOracle, objectTable)
                .Where(s => s.StateType.Trim().Equals("PERSISTED", StringComparison.InvariantCultureIgnoreCase))
                .Select(s => s.StateName)
                .ToList();
        }

        /// <summary>
        /// Same filter as GetPersistedStates, with the type TRANSIENT.
        /// </summary>
        public List<string> GetTransientStates()
        {
            return StateManager.GetStates(connectionString, isOracle, objectTable)
                .Where(s => s.StateType.Trim().Equals("TRANSIENT", StringComparison.InvariantCultureIgnoreCase))
                .Select(s => s.StateName)
                .ToList();
        }

        /// <summary>
        /// Get whether the transition needs fillup of the sign fields
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="endStateName"></param>
        /// <returns></returns>
        public string NeedESignDialog(Dictionary<string, object> keys, string endStateName)
        {
            // Reads the object's current state first, so the answer depends on the stored state of
            // the object identified by keys. PerformManualTransition treats any non-blank result
            // as the message to show in the sign dialog.
            return StateManager.NeedESignDialog(connectionString, isOracle, objectTable, GetCurrentState(keys), endStateName, userId);
        }

        /// <summary>
        /// Get the current state of the object
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public string GetCurrentState(Dictionary<string, object> keys)
        {
            try
            {
                var currentState = StateManager.GetCurrentState(connectionString, isOracle, objectTable, keys);
                // A missing state record or an empty name both give the literal "NULL".
                if (currentState == null || string.IsNullOrEmpty(currentState.StateName))
                {
                    return NullStringValue;
                }
                return currentState.StateName;
            }
            catch (Exception ex)
            {
                LWPlatform.LWErrorHandler.LogErrorToDB(ex.Message.ToString(), LWPlatform.Error.SECURITY_LEVEL.LOW.ToString(), LWPlatform.Error.LOG_TYPE.SERVER.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, this.ToString(), "GetCurrentState", connectionString);
                // A failing lookup gives an empty string instead of "NULL", so callers can tell an
                // error from a stateless object.
                return string.Empty;
            }
        }

        /// <summary>
        /// Perform Automatic transition based on the criterias
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public bool PerformAutomaticTransition(Dictionary<string, object> keys)
        {
            try
            {
                // The state before the transition is kept so that SendNotification can compare it
                // with the state afterwards.
                string fromState = GetCurrentState(keys);
                var response = StateManager.PerformAutomaticTransition(connectionString, isOracle, objectTable, keys, userId, hSec, checkSumVersion, timeZoneInMinutes);
                // Notifies only when StateManager reports success and a notifier is set.
                if (response && TransitionNotifier != null)
                {
                    SendNotification(keys, fromState);
                }
                return response;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while notifying, is logged and reported as
                // false, even if the transition itself already succeeded.
                LWPlatform.LWErrorHandler.LogErrorToDB(ex.Message.ToString(), LWPlatform.Error.SECURITY_LEVEL.LOW.ToString(), LWPlatform.Error.LOG_TYPE.SERVER.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, this.ToString(), "PerformAutomaticTransition", connectionString);
                return false;
            }
        }

        /// <summary>
        /// Get the NotifyType and NotifyTarget by from state and to state
        /// </summary>
        /// <param name="fromState"></param>
        /// <param name="toState"></param>
        /// <returns></returns>
        private StateTransitionModel GetStateTransition(string fromState, string toState)
        {
            // Fetches the transitions out of fromState for the current user and picks the first
            // one whose start and end both match, ignoring case; returns null if none matches.
            return StateManager.GetNextStates(connectionString, isOracle, objectTable, fromState, userId)
                .Where(t => t.StartState.Equals(fromState, StringComparison.InvariantCultureIgnoreCase) && t.EndState.Equals(toState, StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault();

        }
        /// <summary>
        /// Send notidication
        ///     There is a conditional problem with LW State Manager. It does not show up the transit type "AUT" in transition table, if the the state destination is not mentioned in the "CurrentState" in the extra state information table. 
        ///     If there are no transition in the transitionTable, it simply does not perform the transistion.
        ///     If there are transition, but all the destination are mentioned in the extra state, it does not perform the transition, because the transmode type is not "A".
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="fromState"></param>
        private void SendNotification(Dictionary<string, object> keys, string fromState)
        {
            // Reads the state again after the transition; an unchanged state means there is
            // nothing to notify.
            var latestState = GetCurrentState(keys);
            if (fromState == latestState)
            {
                return;
            }
            // Only a transition row that links the old and new states supplies NotifyType and
            // NotifyTarget, so without one no notification is sent.
            var stateTransition = GetStateTransition(fromState, latestState);
            if (stateTransition == null)
            {
                return;
            }
            TransitionNotifier.Notify(stateTransition.NotifyType, stateTransition.NotifyTarget);
        }

        /// <summary>
        /// Perform a manual transition
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="endStateName"></param>
        /// <returns></returns>
        public bool PerformManualTransition(Dictionary<string, object> keys, string endStateName)
        {
            try
            {
                // When no signature is required, signReason and signFields stay empty and are
                // still passed to StateManager.
                string signReason = string.Empty;
                var eSignDialogMessage = NeedESignDialog(keys, endStateName);
                bool proceedOnESignDialog = true;
                Dictionary<string, object> signFields = new Dictionary<string, object>();
                // A non-blank message means a signature is required. The dialog shows the friendly
                // names of both states and falls back to the raw names when no description exists.
                // For example, a stateless object with no "NULL" state row is shown as NULL.
                if (!string.IsNullOrWhiteSpace(eSignDialogMessage))
                {
                    string currentState = GetCurrentState(keys);
                    string currentStateFriendlyName = GetStateFriendlyName(currentState);
                    string nextStateFriendlyName = GetStateFriendlyName(endStateName);
                    if (string.IsNullOrEmpty(currentStateFriendlyName))
                    {
                        currentStateFriendlyName = currentState;
                    }
                    if (string.IsNullOrEmpty(nextStateFriendlyName))
                    {
                        nextStateFriendlyName = endStateName;
                    }
                    // A false return from the dialog ends the method with false before
                    // StateManager is called.
                    proceedOnESignDialog = signDialogManager.ShowSignDialog(eSignDialogMessage, currentStateFriendlyName, nextStateFriendlyName, keys);
                    signFields = signDialogManager.SignFields;
                    // The sign reason comes from the fields the dialog collected. A missing key
                    // leaves signReason empty, and a null value sets it to null.
                    if (signFields != null && signFields.ContainsKey(SignDialogManager.SignReasonField))
                    {
                        signReason = signFields[SignDialogManager.SignReasonField]?.ToString();
                    }
                }
                if (!proceedOnESignDialog)
                {
                    return false;
                }

                // Read after the dialog so that the notification compares against the state
                // immediately before the transition.
                var fromState = GetCurrentState(keys);
                var response = StateManager.PerformManualTransition(connectionString, isOracle, objectTable, keys, signFields, endStateName, userId, hSec, checkSumVersion, timeZoneInMinutes, signReason);
                if (response && TransitionNotifier != null)
                {
                    SendNotification(keys, fromState);
                }
                return response;
            }
            catch (Exception ex)
            {
                LWPlatform.LWErrorHandler.LogErrorToDB(ex.Message.ToString(), LWPlatform.Error.SECURITY_LEVEL.LOW.ToString(), LWPlatform.Error.LOG_TYPE.SERVER.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, this.ToString(), "PerformManualTransition", connectionString);
                return false;
            }
        }

        /// <summary>
        /// Perform an manual transition through an action code
        /// </summary>
        /// <param name="ActionCode"></param>
        /// <returns>true if the manual transition successed, false if failure</returns>
        public bool PerformManualTransitionByActionCode(Dictionary<string, object> keys, string ActionCode)
        {
            try
            {
                string currentState = GetCurrentState(keys);
                // Tries each manual transition out of the current state that carries this action
                // code, highest AutoPriority first, and stops at the first success. Each attempt
                // runs through PerformManualTransition, so a sign dialog may appear for each one.
                // For example, with matches at priorities 5 and 2, the priority-5 target is tried
                // first and the priority-2 target only if that attempt returns false.
                foreach (StateTransitionModel transition in StateManager.GetAllManualTransitions(connectionString, isOracle, objectTable, userId).Where(t => t.ActionCode.Equals(ActionCode, StringComparison.InvariantCultureIgnoreCase) && t.StartState.Equals(currentState, StringComparison.InvariantCultureIgnoreCase)).OrderByDescending(t => t.AutoPriority))
                {
                    if (PerformManualTransition(keys, transition.EndState))
                    {
                        return true;
                    }
                }
                // Reached when no transition matches or every attempt fails.
                return false;
            }
            catch (Exception ex)
            {
                LWPlatform.LWErrorHandler.LogErrorToDB(ex.Message.ToString(), LWPlatform.Error.SECURITY_LEVEL.LOW.ToString(), LWPlatform.Error.LOG_TYPE.SERVER.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, this.ToString(), "PerformManualTransition", connectionString);
                return false;
            }
        }

        /// <summary>
        /// Gets an integer value that indicates the color of the specified stateName. Only for states that exist in LW_STATE_TABLE_EXT.
        /// </summary>
        /// <param name="stateName"></param>
        /// <returns></returns>
        public int? GetStateColor(string stateName)
        {
            // Uses the same trimmed, case-insensitive lookup as GetStateFriendlyName; returns null
            // when no state matches.
            var state = StateManager.GetStates(connectionString, isOracle, objectTable)
                .Where(s => s.StateName.Trim().Equals(stateName.Trim(), StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault();
            if (state == null)
            {
                return null;
            }
            else
            {
                return state.Color;
            }
        }

        /// <summary>
        /// Get next states for a manual transition
        /// </summary>
        /// <returns></returns>
        public List<string> GetNextStatesForManualTransition(string startStateName)
        {
            // Returns the end states of manual transitions from the given start, ignoring case. An
            // end state reached by several transitions appears once per transition.
            return StateManager.GetAllManualTransitions(connectionString, isOracle, objectTable, userId)
               .Where(t => t.StartState.Equals(startStateName, StringComparison.InvariantCultureIgnoreCase))
               .Select(t => t.EndState)
               .ToList();
        }

        /// <summary>
        /// Get next states for the current state
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetNextStatesForManualTransition(Dictionary<string, object> keys)
        {
            // Unlike the string overload, this one resolves the current state from keys, skips end
            // states that are missing from the state list, and keeps only the first transition per
            // end state, mapping the name to its description.
            var nextStates = new Dictionary<string, string>();
            var currentState = StateManager.GetCurrentState(connectionString, isOracle, objectTable, keys);
            if (currentState == null)
            {
                // An object with no state record yields an empty dictionary.
                return nextStates;
            }
            var allStates = StateManager.GetStates(connectionString, isOracle, objectTable);
            var transitions = StateManager.GetAllManualTransitions(connectionString, isOracle, objectTable, userId);
            foreach (var transition in transitions)
            {
                if (!transition.StartState.Equals(currentState.StateName, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                if (!allStates.Any(st => st.StateName.Equals(transition.EndState, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }
                // The key check is case-sensitive on the transition's EndState spelling, so two
                // spellings that differ only in case would both be added.
                if (nextStates.ContainsKey(transition.EndState))
                {
                    continue;
                }
                // The description comes from the first state whose name matches without regard to
                // case; the check above guarantees such a state exists.
                nextStates.Add(transition.EndState, allStates.First(st => st.StateName.Equals(transition.EndState, StringComparison.InvariantCultureIgnoreCase)).StateDescr);
            }
            return nextStates;
        }

        /// <summary>
        /// Get start states for a particular state
        /// </summary>
        /// <param name="nextStateName"></param>
        /// <returns></returns>
        public List<string> GetStartStatesForManualTransition(string nextStateName)
        {
            // The reverse of the string overload of GetNextStatesForManualTransition: start states
            // of the manual transitions that end in nextStateName, with one entry per transition.
            return StateManager.GetAllManualTransitions(connectionString, isOracle, objectTable, userId)
                .Where(t => t.EndState.Equals(nextStateName, StringComparison.InvariantCultureIgnoreCase))
                .Select(t => t.StartState)
                .ToList();
        }

        /// <summary>
        /// Gets the map between rules and states
        /// </summary>
        /// <returns></returns>
        public List<string> GetSupportedRules()
        {
            // Unlike the other queries, this call receives only the object table.
            return StateManager.GetSupportedRules(objectTable)
                .ToList();
        }

        /// <summary>
        /// Gets the list of all the states configured for the object/sample
        /// </summary>
        public List<string> GetStates()
        {
            // Names come in the order StateManager returns the states.
            return StateManager.GetStates(connectionString, isOracle, objectTable)
                .Select(st => st.StateName)
                .ToList();
        }


        /// <summary>
        /// Gets the list of all the initial state configured for the object/sample.
        /// </summary>
        public Dictionary<string, string> GetSampleInitialStates()
        {
            // A state counts as initial only if it is in this fixed list and is also the end of an
            // automatic (mode A) transition that starts from "NULL". For example, SAMP_COLLECTED
            // is returned only when a NULL to SAMP_COLLECTED transition with mode A exists and the
            // state list contains SAMP_COLLECTED.
            List<string> sampleInitialStates = new List<string>
            {
                "SAMP_NOT_READY",
                "SAMP_READY_TO_COLLECT",
                "SAMP_COLLECTED",
                "SAMP_IN_TRANSIT",
                "SAMP_ANALYSIS_PENDING"
            };
            // The transitions query is a LINQ Where, so it is filtered again for each state that
            // Any checks; the EndState comparison below is exact and case-sensitive.
            Dictionary<string, string> result = new Dictionary<string, string>();
            //Get initial states
            var transitions = StateManager.GetNextStates(connectionString, isOracle, objectTable, NullStringValue, null).Where(t => t.TransMode.Equals("A", StringComparison.InvariantCultureIgnoreCase));
            foreach (var state in StateManager.GetStates(connectionString, isOracle, objectTable))
            {
                // Skips repeated state names that Add would otherwise reject with an exception.
                if (result.ContainsKey(state.StateName))
                {
                    continue;
                }
                if (transitions.Any(t => t.EndState == state.StateName) && sampleInitialStates.Contains(state.StateName))
                {
                    result.Add(state.StateName, state.StateDescr);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the list of all the SamplePreValidationStates configured for the object/sample, that has exist in LW_STATE_TABLE_EXT.
        /// </summary>
        public List<string> GetSamplePreValidationStates()
        {
            // The two pre-validation getters share this field, and whichever first finds it empty
            // stores its own default. This one stores three names; if
            // GetSamplePreValidationStatesWithDescription ran first, its five-name default is used
            // here too.
            if (preValidationStates == null || preValidationStates.Count == 0)
            {
                preValidationStates = new List<string> { "SAMP_REPORT_QUEUE", "SAMP_INVOICE_QUEUE", "SAMP_COMPLETED" };
            }
            // The result keeps only configured names that also exist as states, in state-list
            // order and without repeats; Contains is exact and case-sensitive.
            List<string> states = new List<string>();
            foreach (var state in StateManager.GetStates(connectionString, isOracle, objectTable))
            {
                if (states.Contains(state.StateName))
                {
                    continue;
                }
                if (preValidationStates.Contains(state.StateName))
                {
                    states.Add(state.StateName);
                }
            }
            return states;
        }
        public Dictionary<string, string> GetSamplePreValidationStatesWithDescription()
        {
            // Stores a five-name default into the shared field; if GetSamplePreValidationStates
            // ran first, its three-name default stays in place instead.
            if (preValidationStates == null || preValidationStates.Count == 0)
            {
                preValidationStates = new List<string>
                {
                    "SAMP_REPORT_QUEUE",
                    "SAMP_INVOICE_QUEUE",
                    "SAMP_COMPLETED",
                    "SAMP_REPORT_REJECTED",
                    "SAMP_INVOICE_REJECTED"
                    };
            }
            // Keyed by state name with its description; the key check keeps Add from throwing on
            // repeated names.
            Dictionary<string, string> states = new Dictionary<string, string>();
            foreach (var state in StateManager.GetStates(connectionString, isOracle, objectTable))
            {
                if (states.Keys.Contains(state.StateName))
                {
                    continue;
                }
                if (preValidationStates.Contains(state.StateName))
                {
                    states.Add(state.StateName, state.StateDescr);
                }
            }
            return states;
        }

        /// <summary>
        /// Gets the list of all the SamplePostValidationStates configured for the object/sample, that has exist in LW_STATE_TABLE_EXT.
        /// </summary>
        public List<string> GetSamplePostValidationStates()
        {
            // Both post-validation getters share this one-name default, so their call order does
            // not matter.
            if (postValidationStates == null || postValidationStates.Count == 0)
            {
                postValidationStates = new List<string> { "SAMP_COMPLETED" };
            }
            List<string> states = new List<string>();
            foreach (var state in StateManager.GetStates(connectionString, isOracle, objectTable))
            {
                if (states.Contains(state.StateName))
                {
                    continue;
                }
                if (postValidationStates.Contains(state.StateName))
                {
                    states.Add(state.StateName);
                }
            }
            return states;
        }
        public Dictionary<string, string> GetSamplePostValidationStatesWithDescription()
        {
            if (postValidationStates == null || postValidationStates.Count == 0)
            {
                postValidationStates = new List<string> { "SAMP_COMPLETED" };
            }
            Dictionary<string, string> states = new Dictionary<string, string>();
            foreach (var state in StateManager.GetStates(connectionString, isOracle, objectTable))
            {
                if (states.Keys.Contains(state.StateName))
                {
                    continue;
                }
                if (postValidationStates.Contains(state.StateName))
                {
                    states.Add(state.StateName, state.StateDescr);
                }
            }
            return states;
        }

        /// <summary>
        /// Falls back to SAMP_ANALYSIS_PENDING when the configured list is missing or empty, then
        /// filters against the existing states like the other sample getters.
        /// </summary>
        public List<string> GetSampleAnalysisPendingStates()
        {
            if (pendingStates == null || pendingStates.Count == 0)
            {
                pendingStates = new List<string> { "SAMP_ANALYSIS_PENDING" };
            }
            List<string> states = new List<string>();
            foreach (var state in StateManager.GetStates(connectionString, isOracle, objectTable))
            {
                if (states.Contains(state.StateName))
                {
                    continue;
                }
                if (pendingStates.Contains(state.StateName))
                {
                    states.Add(state.StateName);
                }
            }
            return states;
        }
        public Dictionary<string, string> GetConditionalPersistedStateWithDescription(Dictionary<string, string> stateExclusionINIConfiguration)
        {
            // Maps each configuration key to the state it can hide; two keys hide the same state,
            // so either one can remove it.
            Dictionary<string, string> stateExclusionINIConfigurationDefaultValue = new Dictionary<string, string> {
                    { "USE_IN_TRANSIT","SAMP_IN_TRANSIT"},
                    { "USECOLLECTED","SAMP_COLLECTED"},
                    { "DISPLAY_IN_TRANSIT","SAMP_IN_TRANSIT"},
                 };
            Dictionary<string, string> persistedStates = GetPersistedStatesWithDescription();
            // An entry whose value is NO, FALSE or 0, in any case, removes the mapped state; any
            // other value, or a key not in the map, changes nothing. For example,
            // {"display_in_transit": "false"} becomes DISPLAY_IN_TRANSIT and FALSE, which removes
            // SAMP_IN_TRANSIT if it is persisted.
            if (stateExclusionINIConfiguration != null && stateExclusionINIConfiguration.Count() > 0)
            {
                foreach (var stateExclusion in stateExclusionINIConfiguration)
                {
                    var value = stateExclusion.Value.ToUpper();
                    if (value == "NO" || value == "FALSE" || value == "0")
                    {
                        // When no key matches, FirstOrDefault on a dictionary gives a default pair
                        // whose Value is null, which the null check below catches.
                        var stateName = stateExclusionINIConfigurationDefaultValue.FirstOrDefault(t => t.Key == stateExclusion.Key.ToUpper()).Value;
                        if (stateName != null && persistedStates.ContainsKey(stateName))
                        {
                            persistedStates.Remove(stateName);
                        }
                    }
                }
            }
            return persistedStates;
        }

        /// <summary>
        /// Applies the same exclusion rules as the persisted variant to GetSampleInitialStates,
        /// recognising only the USE_IN_TRANSIT and USECOLLECTED keys.
        /// </summary>
        public Dictionary<string, string> GetConditionalSampleInitialStates(Dictionary<string, string> stateExclusionINIConfiguration)
        {
            Dictionary<string, string> stateExclusionINIConfigurationDefaultValue = new Dictionary<string, string> {
                    { "USE_IN_TRANSIT","SAMP_IN_TRANSIT"},
                    { "USECOLLECTED","SAMP_COLLECTED"}
                 };
            Dictionary<string, string> sampleInitialStates = GetSampleInitialStates();
            if (stateExclusionINIConfiguration != null && stateExclusionINIConfiguration.Count() > 0)
            {
                foreach (var stateExclusion in stateExclusionINIConfiguration)
                {
                    var value = stateExclusion.Value.ToUpper();
                    if (value == "NO" || value == "FALSE" || value == "0")
                    {
                        var stateName = stateExclusionINIConfigurationDefaultValue.FirstOrDefault(t => t.Key == stateExclusion.Key.ToUpper()).Value;
                        if (stateName != null && sampleInitialStates.ContainsKey(stateName))
                        {
                            sampleInitialStates.Remove(stateName);
                        }
                    }
                }
            }
            return sampleInitialStates;
        }

        /// <summary>
        /// Gets all the states with its description
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetStatesWithDescription()
        {
            // Assumes state names are unique: a repeated name makes Dictionary.Add throw
            // ArgumentException, which is not caught here.
            var states = new Dictionary<string, string>();
            foreach (var state in StateManager.GetStates(connectionString, isOracle, objectTable))
            {
                states.Add(state.StateName, state.StateDescr);
            }
            return states;
        }

        /// <summary>
        /// Gets all the persisted states with its description
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetPersistedStatesWithDescription()
        {
            var states = new Dictionary<string, string>();
            // The StateType must equal "PERSISTED" exactly, with no trimming or case folding as
            // GetPersistedStates applies; names must be unique for Add to succeed.
            foreach (var state in StateManager.GetStates(connectionString, isOracle, objectTable).Where(st => st.StateType == "PERSISTED"))
            {
                states.Add(state.StateName, state.StateDescr);
            }
            return states;
        }

        public List<StateTransitionModel> GetAllTransitions(Dictionary<string, object> keys)
        {
            // Returns every transition StateManager lists for the object identified by keys,
            // passing null for the user argument and applying no further filtering.
            return StateManager.GetNextStates(connectionString, isOracle, objectTable, keys, null)
                .ToList();
        }

    }
}
