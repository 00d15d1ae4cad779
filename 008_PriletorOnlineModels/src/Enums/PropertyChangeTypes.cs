namespace Priletor.Online.Models.Enums
{
    /// <summary>
    /// Why a sample cannot be moved into a collection group; the number is sent with each error so
    /// the caller can tell the kinds apart.
    /// </summary>
    public enum PropertyChangeTypes
    {
        OtherCollectionGroup,

        SampleDoesNotExists,

        SampleIsAlreadyReviewed
    }
}
