/*
 * Lists sortable analysis columns, each tagged with a Title equal to its member name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum AnalysisSortFields
    {
        [Title("Anum")]
        Anum,

        [Title("Code")]
        Code,

        [Title("Name")]
        Name,

        [Title("RltSource")]
        RltSource,

        [Title("Price")]
        Price,

        [Title("StartDate")]
        StartDate,

        [Title("EndDate")]
        EndDate,

        [Title("Result")]
        Result,

        [Title("Analyst")]
        Analyst,

        [Title("Status")]
        Status,

        /// <summary>
        /// This is the last member, so adding fields after it leaves the existing integer values
        /// unchanged.
        /// </summary>
        [Title("HasReplicates")]
        HasReplicates
    }
}
