/*
 * Result entry source tables, each tagged with two strings: an upper-case table name and a short
 * lower-case one, with no short string repeated across members.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum ResultEntrySourceTables
    {
        /// <summary>
        /// Sample is 0 and NtText is 10, so the eleven members run 0 through 10 in this order.
        /// </summary>
        [Title("SAMPLE", "samp")]
        Sample,

        [Title("ANL_LIST", "anllst")]
        AnlList,

        [Title("BATSAMPS", "btsmps")]
        BatSamps,

        [Title("RESULT", "rlt")]
        Result,

        [Title("ANALYTES", "anlsts")]
        Analytes,

        [Title("SUSERFLDS", "suf")]
        SUserFields,

        [Title("ANALYSIS", "anl")]
        Analysis,

        [Title("RLSMPANL", "rsa")]
        RlSmpAnl,

        [Title("NTRLTS", "ntrlt")]
        NtRlts,

        [Title("LABOBJCOMMENTS", "loc")]
        LabObjComments,

        [Title("NTTEXT", "ntt")]
        NtText
    }
}
