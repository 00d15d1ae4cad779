/*
 * Two failure reasons. NotExist is 0 here but 1 in SampleMoveToCollectionBadStatus.
 */
namespace Priletor.Online.Common.Enums
{
    public enum SampleReviewBadStatus
    {
        NotExist,
        StatusError
    }
}
