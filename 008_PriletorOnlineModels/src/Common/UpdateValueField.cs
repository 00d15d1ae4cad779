namespace Priletor.Online.Models.Common
{
    /// <summary>
    /// Wraps a single value so that an update can carry it as an object of its own.
    /// </summary>
    public class UpdateValueField<T>
    {
        /// <summary>
        /// Value to update.
        /// </summary>
        public T Value { get; set; }
    }
}
