/*
 * Due-date hold times in minutes, nullable when unset, extended with the analysis code, or with
 * the location code and due-date option, they apply to.
 */
namespace CalroTec.Models
{
    public class DueDateOptionModel
    {
        public int? ContractualHoldMinutes { get; set; }
        public int? RegulatoryHoldMinutes { get; set; }
    }

    public class AnalysisDueDateOptionModel : DueDateOptionModel
    {
        public string AnalysisCode { get; set; }
    }

    public class SampleDueDateOptionModel : DueDateOptionModel
    {
        public string LocationCode { get; set; }
        public Utils.Enums.DueDateOption? DueDateOption { get; set; }
    }
}
