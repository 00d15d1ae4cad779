namespace Priletor.Online.Common.Filters
{
    /// <summary>
    /// Values are implicit, so reordering changes the value stored for any filter that keeps the
    /// kind as a number.
    /// </summary>
    public enum FilterType
    {
        Like,
        Equal,
        Range,
        In,
        NotIn,
        Larger
    }
}
