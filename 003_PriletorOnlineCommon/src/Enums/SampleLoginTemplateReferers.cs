/*
 * Three referers whose titles are the member names in lower case, hyphenated.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum SampleLoginTemplateReferers
    {
        [Title("sample-login")]
        SampleLogin,
        [Title("sample-edit")]
        SampleEdit,
        [Title("sample-review")]
        SampleReview
    }
}
