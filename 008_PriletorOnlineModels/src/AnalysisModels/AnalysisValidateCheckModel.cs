/*
 * Gathers boolean check results for one sample and analysis code: validate privilege, sample lock,
 * status, validation date, scratched state, assignment privileges and method-related settings.
 * Some flags are phrased negatively (IsNotLocked, IsNotZero), so each must be read literally by
 * its name.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisValidateCheckModel
    {
        public string SampleId { get; set; }
        public string AnalysisCode { get; set; }
        public bool AnalysisValidatePriv { get; set; }
        public bool SampleIsNotLocked { get; set; }
        public bool AnalysisStatusIsNotZero { get; set; }
        public bool AnalysisValDateIsCorrect { get; set; }
        public bool AnalysisStatusIsScratched { get; set; }
        public bool AssignInstrumentPriv { get; set; }
        public bool AssignAnalystPriv { get; set; }
        public bool AssignDueDatePriv { get; set; }
        public bool MethodReferenceIsEmpty { get; set; }
        public bool AnalystByMethodEnabled { get; set; }
        public bool InstrumentByMethodEnabled { get; set; }
        public bool MethodPessimisticEnabled { get; set; }


    }
}
