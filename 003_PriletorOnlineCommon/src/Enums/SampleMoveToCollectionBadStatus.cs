/*
 * Three failure reasons numbered 0 to 2. The explicit 0 on AlreadyInGroup matches its position.
 */
namespace Priletor.Online.Common.Enums
{
    public enum SampleMoveToCollectionBadStatus
    {
        AlreadyInGroup = 0,
        NotExist,
        StatusError
    }
}
