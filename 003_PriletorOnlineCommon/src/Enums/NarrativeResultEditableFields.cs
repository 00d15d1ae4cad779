/*
 * Two editable narrative-result fields. Each has a camel-case key, an upper-case name, and a
 * descriptor as a nullable string with a maximum length.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum NarrativeResultEditableFields
    {
        [Title("result", "NTRESULT")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 2000)]
        Result,
        [Title("method", "AREF")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 50)]
        Method
    }
}
