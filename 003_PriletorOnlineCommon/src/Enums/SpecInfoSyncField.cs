/*
 * Six fields, each with a Title string. Only FieldName sets its value (0), so the rest count up to
 * FormName at 5.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum SpecInfoSyncField
    {
        [Title("SIFLDNAME")]
        FieldName =0,
        [Title("FLDVALUE")]
        FieldValue,
        [Title("FLDPROMPT")]
        FieldPrompt,
        [Title("FIELDNUM")]
        FieldNumber,
        [Title("FORMNO")]
        FormNo,
        [Title("SIFORMNAME")]
        FormName
    }
}
