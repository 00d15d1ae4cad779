/*
 * Holds an optional DueDateOption with optional contractual and regulatory hold times in minutes.
 */
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models
{
    public interface IDueDateOptionModel
    {
        DueDateOption? DueDateOption { get; set; }

        int? ContractualHoldMinutes { get; set; }

        int? RegulatoryHoldMinutes { get; set; }
    }
}
