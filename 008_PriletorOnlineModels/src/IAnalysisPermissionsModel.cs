/*
 * Holds yes-or-no permission facts about one analysis of one sample: role grants, ownership state
 * and analyst checks, plus the sample id and the analysis code and name they apply to.
 */
namespace Priletor.Online.Models
{
    public interface IAnalysisPermissionsModel
    {
        string SampleId { get; set; }
        string AnalysisCode { get; set; }
        string AnalysisName { get; set; }

        /// <summary>
        /// RoleAnalysisRead, RoleAnalysisEdit, UserIsSuperOwner and UserIsAnalysisReadOwner also
        /// appear in ISamplePermissionsModel with the same type, so one property can serve both
        /// interfaces in a class that implements both.
        /// </summary>
        bool RoleAnalysisRead { get; set; }
        bool RoleAnalysisEdit { get; set; }
        bool RoleAnalysisEnter { get; set; }

        bool AnalysisExists { get; set; }
        bool AnalysisStatusIsZero { get; set; }
        bool AnalysisOwnershipActive { get; set; }
        bool AnalysisOwnershipPessimistic { get; set; }
        bool UserIsSuperOwner { get; set; }
        bool UserIsAnalysisOwner { get; set; }
        bool UserIsAnalysisReadOwner { get; set; }
        bool UserIsAnalysisOptimisticOwner { get; set; }

        bool AnalystByTestIsActive { get; set; }
        bool AnalystByMethodIsActive { get; set; }
        bool UserIsAnalystByTest { get; set; }
        bool UserIsAnalystByMethod { get; set; }
        bool UserIsAnalystByStatus { get; set; }

        bool UserIsAnalystByMethodPessimistic { get; set; }
    }
}
