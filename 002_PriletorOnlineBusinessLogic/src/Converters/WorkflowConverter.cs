/*
 * Extension methods that turn workflow state and state-transition models into their WF web models
 * by copying properties one to one. Each method returns null when given null, so callers can map a
 * value that may be missing without checking it first. Only the state mapping changes a value on
 * the way: Color goes through ToRgb, and a null color becomes an empty string instead of null.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.Workflow;
using CalroTec.Models;

namespace Priletor.Online.BusinessLogic.Converters
{
    /// <summary>
    /// The class is static because C# requires extension methods to live in a static class; that is
    /// what allows the call form state.ToWebModel().
    /// </summary>
    public static class WorkflowConverter
    {
        /// <summary>
        /// Copies seven state fields. Any field of StateModel not listed in the initializer below
        /// is dropped.
        /// </summary>
        public static WFStateModel ToWebModel(this StateModel model)
        {
            if (model == null)
            {
                return null;
            }
            else
            {
                return new WFStateModel
                {
                    Active = model.Active,
                    Color = model.Color?.ToRgb() ?? "",
                    ObjectType = model.ObjectType,
                    StateDescr = model.StateDescr,
                    StateName = model.StateName,
                    StateType = model.StateType,
                    SortOrder = model.SortOrder
                };
            }
        }

        public static WFStateTransitionModel ToWebModel(this StateTransitionModel model)
        {
            if (model == null)
            {
                return null;
            }
            else
            {
                // Sixteen properties are copied by name with no conversion. A property added to
                // either model is not carried across until it is listed here.
                return new WFStateTransitionModel
                {
                    ActionCode = model.ActionCode,
                    ActionLabel = model.ActionLabel,
                    AutoPriority = model.AutoPriority,
                    AutoRules = model.AutoRules,
                    AutoRulesCheck = model.AutoRulesCheck,
                    Comments = model.Comments,
                    EndState = model.EndState,
                    ManualESignDialog = model.ManualESignDialog,
                    ManualPrivs = model.ManualPrivs,
                    NotifyTarget = model.NotifyTarget,
                    NotifyType = model.NotifyType,
                    ObjectType = model.ObjectType,
                    StartState = model.StartState,
                    StateAllowed = model.StateAllowed,
                    TempRowOrder = model.TempRowOrder,
                    TransMode = model.TransMode
                };
            }
        }
    }
}
