/*
 * Lists the analysis fields that can be edited. Each carries two Title names, a camel-case key and
 * an upper-case column, and a FieldDescriptor giving nullability, type and, for strings, a maximum
 * length.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum AnalysisEditableField
    {
        [Title("comment", "COMMENTTEXT"), FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 1024)]
        Comment = 0,
        [Title("analyst", "ANALYST"), FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 12)]
        Analyst = 1,
        /// <summary>
        /// Price is the only field marked as not nullable and the only float; it has no Length.
        /// </summary>
        [Title("price", "APRICE"), FieldDescriptor(IsNulable = false, Type = FieldType.Float)]
        Price = 2,
        [Title("startDate", "ASDATE"), FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        StartDate = 3,
        [Title("endDate", "AEDATE"), FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        EndDate = 4,
        [Title("dueDate", "ADUEDATE"), FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        DueDate = 5,
        /// <summary>
        /// The assigned instrument allows 24 characters, twice the 12 allowed for analyst names.
        /// </summary>
        [Title("assignedInstrument", "ASSIGN_INST"), FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 24)]
        AssignedInstrument = 6,
        [Title("assignedAnalyst", "ASSIGN_ANL"), FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 12)]
        AssignedAnalyst = 7,
        /// <summary>
        /// A field name that is not editable; update scripts skip it.
        /// </summary>
        UNKNOWN = -1
    }
}
