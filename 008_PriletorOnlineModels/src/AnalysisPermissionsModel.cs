/*
 * Holds, for one sample id and analysis code, flags for the user's analysis roles, the analysis's
 * existence and status, its ownership mode, the user's owner kinds and analyst assignment by test,
 * method or status. The class implements IAnalysisPermissionsModel and only stores these flags; it
 * derives nothing from them and combines none of them.
 */
namespace Priletor.Online.Models
{
    public class AnalysisPermissionsModel: IAnalysisPermissionsModel
    {
        public string SampleId { get; set; }
        public string AnalysisCode { get; set; }
        public string AnalysisName { get; set; }
        public bool RoleAnalysisRead { get; set; }
        public bool RoleAnalysisEdit { get; set; }
        public bool RoleAnalysisEnter { get; set; }
        public bool AnalysisExists { get; set; }
        public bool AnalysisStatusIsZero { get; set; }
        public bool AnalysisOwnershipActive { get; set; }
        public bool AnalysisOwnershipPessimistic { get; set; }
        public bool UserIsSuperOwner { get; set; }
        public bool UserIsAnalysisOwner { get; set; }
        public bool UserIsAnalysisReadOwner { get; set; }
        public bool UserIsAnalysisOptimisticOwner { get; set; }
        public bool AnalystByTestIsActive { get; set; }
        public bool AnalystByMethodIsActive { get; set; }
        public bool UserIsAnalystByTest { get; set; }
        public bool UserIsAnalystByMethod { get; set; }
        public bool UserIsAnalystByStatus { get; set; }
        public bool UserIsAnalystByMethodPessimistic { get; set; }
    }
}
