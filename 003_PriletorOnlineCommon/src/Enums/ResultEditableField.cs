/*
 * Describes each editable result field with two Title strings: a camel-case key and an upper-case
 * name that often differs from it (qualifier is QUALIFY, method is AREF). A FieldDescriptor adds
 * nullability, the value kind and, for most strings, a maximum length. Every member name here also
 * appears in ResultField.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum ResultEditableField
    {
        [Title("analyte", "ANALYTE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 100)]
        Analyte,
        /// <summary>
        /// The only string field with no Length set.
        /// </summary>
        [Title("result", "RESULT")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String)]
        Result,
        /// <summary>
        /// The upper-case name RESULT2 is not built from the camel-case key, so neither string can
        /// be derived from the other.
        /// </summary>
        [Title("secondaryResult", "RESULT2")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 40)]
        SecondaryResult,
        [Title("qualifier", "QUALIFY")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 14)]
        Qualifier,
        [Title("mdl", "MDL")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 8)]
        Mdl,
        [Title("pql", "PQL")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 16)]
        Pql,
        /// <summary>
        /// The only member here marked not nullable, and the only Float.
        /// </summary>
        [Title("dilutionFactor", "DILFACTOR")]
        [FieldDescriptor(IsNulable = false, Type = FieldType.Float)]
        DilutionFactor,
        [Title("unit", "RLTUNIT")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 16)]
        Unit,
        [Title("rawResult", "RAWRESULT")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 14)]
        RawResult,
        /// <summary>
        /// Same titles and descriptor as NarrativeResultEditableFields.Method.
        /// </summary>
        [Title("method", "AREF")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 50)]
        Method,
        [Title("startDate", "STARTDATE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        StartDate,
        [Title("endDate", "ENDDATE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        EndDate,
        /// <summary>
        /// ViolationType and ReplNum are the only Int fields, and the three Date fields set no
        /// Length.
        /// </summary>
        [Title("violationType", "VIOLTYPE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Int)]
        ViolationType,
        [Title("violationValue", "VIOLVALUE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 14)]
        ViolationValue,
        [Title("violationDate", "VIOLDATE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        ViolationDate,
        [Title("violationUser", "VIOLUSER")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 12)]
        ViolationUser,
        [Title("replNum", "REPLNUM")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Int)]
        ReplNum,
        [Title("resultPart", "RESULTPART")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 8)]
        ResultPart,
        [Title("analyst", "ANALYST")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 12)]
        Analyst
    }
}
