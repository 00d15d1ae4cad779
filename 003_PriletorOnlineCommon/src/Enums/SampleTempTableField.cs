/*
 * Eleven field names numbered 0 to 10 in the order written, which is not alphabetical, with no
 * attributes.
 */
namespace Priletor.Online.Common.Enums
{
    public enum SampleTempTableField
    {
        SubTime,
        Analyses,
        Attachment,
        ColTime,
        Comments,
        Coordinates,
        MaillistRef,
        NumberOfLabels,
        Report,
        SpecFields,
        ReqDate
    }
}
