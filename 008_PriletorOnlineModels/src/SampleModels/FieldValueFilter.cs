namespace Priletor.Online.Models.SampleModels
{
    /// <summary>
    /// NULL or exact value
    /// </summary>
    public class FieldValueFilter
    {
        /// <summary>
        /// When IsNull is true the filter is meant to match NULL rather than Value.
        /// </summary>
        public string Value { get; set; }

        public bool IsNull { get; set; }
    }
}
