/*
 * Maps explorer table members to Title strings holding upper-case table names; the last two use a
 * CIM_ prefix and mixed case.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum ExplorerTable
    {
        /// <summary>
        /// The member name BatchSamps does not spell its Title BATSAMPS; UserFields and SUSERFLDS
        /// differ in the same way.
        /// </summary>
        [Title("BATSAMPS")]
        BatchSamps,

        [Title("BATHEAD")]
        BatHead,

        [Title("SAMPLE")]
        Sample,

        [Title("SUSERFLDS")]
        UserFields,

        [Title("ANALYSIS")]
        Analysis,

        [Title("BATCHES")]
        Batches,

        [Title("RESULT")]
        Result,

        [Title("NTRLTS")]
        Ntrlts,

        [Title("REPLICATEGRAPHCONFIG")]
        ReplicateGraphConfig,

        [Title("LABOBJCOMMENTS")]
        LabObjComments,
                  
        [Title("CIM_CollectionGroups")]
        CollectionGroups,

        [Title("CIM_CollectionGroupSamples")]
        CollectionGroupSamples
    }
}
