/*
 * Lists the fields of a collection group, each tagged with a Title matching its member name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Enums
{
    public enum CollectionGroupFields
    {
        [Title("Id")]
        Id,

        [Title("Name")]
        Name,

        [Title("Description")]
        Description,

        [Title("Owner")]
        Owner,

        [Title("CreatedUser")]
        CreatedUser,

        [Title("CreatedDate")]
        CreatedDate,

        [Title("UpdatedDate")]
        UpdatedDate,

        /// <summary>
        /// The three sample-count fields follow the dated fields, and inserting a member before
        /// them shifts their implicit integer values.
        /// </summary>
        [Title("PendingSamples")]
        PendingSamples,

        [Title("CollectedSamples")]
        CollectedSamples,

        [Title("NotCollectedSamples")]
        NotCollectedSamples,

        [Title("Status")]
        Status
    }
}
