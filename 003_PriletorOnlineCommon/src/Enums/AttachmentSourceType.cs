/*
 * Sources of an attachment record, each tagged with an upper-case Title name such as
 * LABOBJOBJECTS.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum AttachmentSourceType
    {
        [Title("LABOBJOBJECTS")]
        LabObjects,
        [Title("DOCREFERENCE")]
        DocReference,
        [Title("PRELOGINREFERENCE")]
        PreLoginReference
    }
}
