/*
 * Fields of a container head record, numbered implicitly from ContNo at 0 to Moddate at 16.
 */
namespace Priletor.Online.Common.Enums
{
    public enum ContainerHeadField
    {
        ContNo = 0,
        ObjId,
        ContCode,
        ContDesc,
        ContId,
        ContKit,
        ContVolume,
        ContLocation,
        ContDisposal,
        ContDisposalDate,
        ContDisposed,
        ContLocked,
        ContLotNum,
        ContMfgSeqnum,
        ContPreserve,
        ContLockedUser,
        Moddate
    }
}
