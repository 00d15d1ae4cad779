/*
 * Declares synchronous workflow queries and a state change, each scoped by an entity string, with
 * records identified by a string-to-string key dictionary.
 */
using Priletor.Online.Models.Workflow;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IWorkflowLogic
    {
        IEnumerable<WFStateModel> GetStates(string entity);
        IEnumerable<WFStateTransitionModel> GetManualTransitionsForUser(string entity, int userNumber);
        /// <summary>
        /// manualOnly has no default, so every caller must pass it.
        /// </summary>
        IEnumerable<WFStateTransitionModel> GetNextStatesByKeys(
            string entity, Dictionary<string, string> keys, bool manualOnly);
        void MoveToState(string entity, Dictionary<string, string> keys, string nextState);
    }
}
