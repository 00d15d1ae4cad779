/*
 * Sortable log batch columns whose member names differ from their Titles, such as Name mapping to
 * batchName.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.SampleModels
{
    public enum LogBatchSortFields
    {
        [Title("batchName")]
        Name,

        [Title("lastModified")]
        LastModifiedDate,

        [Title("samplesCount")]
        SamplesCount
    }
}
