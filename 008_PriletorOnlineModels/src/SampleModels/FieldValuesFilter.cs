using System.Collections.Generic;

namespace Priletor.Online.Models.SampleModels
{
    /// <summary>
    /// NULL or multiple values
    /// </summary>
    public class FieldValuesFilter
    {
        /// <summary>
        /// Values may be null; IsNull covers the NULL case separately.
        /// </summary>
        public IEnumerable<string> Values { get; set; }

        public bool IsNull { get; set; }
    }
}
