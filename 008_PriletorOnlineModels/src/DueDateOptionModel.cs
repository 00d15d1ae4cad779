/*
 * Pairs a location code with a nullable DueDateOption and two nullable minute counts, so each
 * option can be left unset.
 */
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models
{
    public class DueDateOptionModel : IDueDateOptionModel
    {
        public string LocationCode { get; set; }

        public DueDateOption? DueDateOption { get; set; }

        public int? ContractualHoldMinutes { get; set; }

        public int? RegulatoryHoldMinutes { get; set; }
    }
}
