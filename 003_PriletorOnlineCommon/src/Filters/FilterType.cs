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
        Larger,
        /// <summary>
        /// The field's date is earlier than the given value.
        /// </summary>
        DateLessThen,
        /// <summary>
        /// The field starts with the given text.
        /// </summary>
        StartContains
    }
}
