/*
 * Carries, for one analysis code, whether analyst assignment by test or by method is active and
 * whether the user qualifies by test, method, status or pessimistic method.
 */
namespace Priletor.Online.Models
{
    public class AnalysisPersonnelTrainingRulesModel
    {
        public string AnalysisCode { get; set; }

        public bool AnalystByTestIsActive { get; set; }

        public bool AnalystByMethodIsActive { get; set; }

        public bool UserIsAnalystByTest { get; set; }

        public bool UserIsAnalystByMethod { get; set; }

        public bool UserIsAnalystByStatus { get; set; }

        public bool UserIsAnalystByMethodPessimistic { get; set; }
    }
}
