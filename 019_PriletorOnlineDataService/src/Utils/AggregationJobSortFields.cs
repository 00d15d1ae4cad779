/*
 * Lists eleven job fields, each tagged with a TitleAttribute whose text equals the member's own
 * name. The values are implicit, so UserFriendlyName is 0 and ErrorMessage is 10.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Data.Service.Utils
{
    public enum AggregationJobSortFields
    {
        [TitleAttribute("UserFriendlyName")]
        UserFriendlyName,

        [TitleAttribute("Description")]
        Description,

        [TitleAttribute("DatabaseName")]
        DatabaseName,

        [TitleAttribute("LastUpdate")]
        LastUpdate,

        [TitleAttribute("JobStatusId")]
        JobStatusId,

        [TitleAttribute("StartJob")]
        StartJob,

        [TitleAttribute("EndJob")]
        EndJob,

        [TitleAttribute("Duration")]
        Duration,

        [TitleAttribute("NextStart")]
        NextStart,

        [TitleAttribute("RunInterval")]
        RunInterval,

        [TitleAttribute("ErrorMessage")]
        ErrorMessage,
    }
}
