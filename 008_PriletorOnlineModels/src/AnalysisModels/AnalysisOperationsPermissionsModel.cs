/*
 * Per-analysis permission flags; each is a nullable bool, so every flag has three states: true,
 * false or null.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisOperationsPermissionsModel
    {
        public bool? HasValidatePriv { get; set; }
        public bool? CanValidate { get; set; }
        public bool? CanInvalidate { get; set; }
        public bool? CanReorder { get; set; }
        public bool? CanScratch { get; set; }
        public bool? CanAssignInstrument { get; set; }
        public bool? CanAssignAnalyst { get; set; }
        public bool? CanAssignDueDate { get; set; }
    }
}
