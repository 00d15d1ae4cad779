using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    /// <summary>
    /// Titles are uppercase; matching on them may depend on case.
    /// </summary>
    public enum ResultDataType
    {
        [Title("STRING")]
        String,

        [Title("TEXT")]
        Text,

        [Title("DATE")]
        Date,

        [Title("INT")]
        Int,

        [Title("FLOAT")]
        Float,
        [Title("BOOLEAN")]
        Boolean,
        [Title("IMAGE")]
        Image,
        /// <summary>
        /// A column whose values have no result type of their own, such as numbers.
        /// </summary>
        [Title("UNKNOWN")]
        Unknown
    }
}
