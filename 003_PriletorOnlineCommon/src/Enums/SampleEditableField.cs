/*
 * Describes each editable sample field by a camel-case key and an upper-case name, plus a
 * FieldDescriptor giving nullability, the value kind and, on every string, a maximum length. Keys
 * mostly mirror the member names. The upper-case names often differ from them, as in collected
 * being COLDATE and comment being COMMENTTEXT.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum SampleEditableField
    {
        [Title("loginUser", "LOGUSER")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 12)]
        LoginUser,
        [Title("sampleCollector", "SAMPCOL")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 24)]
        SampleCollector,
        [Title("logBatch", "LOGBATCH")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 24)]
        LogBatch,
        /// <summary>
        /// Submitted, Collected and DueDate are the three Date fields, and none of them sets a
        /// Length.
        /// </summary>
        [Title("submitted", "SUBDATE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        Submitted,
        [Title("collected", "COLDATE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        Collected,
        /// <summary>
        /// One of three keys with a sample_ prefix, the others being sample_pricelist and
        /// sample_initialstate, so a key can't always be built from the member name.
        /// </summary>
        [Title("sample_locdescr", "LOCDESCR")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 60)]
        SampleLocDescr,
        [Title("psStatus", "PSSTATUS")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 20)]
        PsStatus,
        [Title("locationCode", "LOCCODE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 24)]
        LocationCode,
        [Title("dueDate", "DUEDATE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Date)]
        DueDate,
        [Title("poNumber", "PONUMBER")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 24)]
        PONumber,
        [Title("project", "PROJECT")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 24)]
        Project,
        [Title("sample_pricelist", "PRICELIST")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 24)]
        PriceList,
        /// <summary>
        /// DCopy, DoVal, DoInv and DoSpec are the only Bool fields. These four names, along with
        /// PriceList and Project, also appear in LocationFields.
        /// </summary>
        [Title("dCopy", "DCOPY")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Bool)]
        DCopy,
        [Title("doVal", "DOVAL")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Bool)]
        DoVal,
        [Title("doInv", "DOINV")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Bool)]
        DoInv,
        [Title("doSpec", "DOSPEC")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Bool)]
        DoSpec,
        /// <summary>
        /// At 1024, the longest string limit in this enum.
        /// </summary>
        [Title("comment", "COMMENTTEXT")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 1024)]
        Comment,
        /// <summary>
        /// The four coordinate fields are the only Float fields, and all are nullable.
        /// </summary>
        [Title("latitudeExpected", "LATITUDEEXPECTED")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Float)]
        LatitudeExpected,
        [Title("latitudeReal", "LATITUDEREAL")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Float)]
        LatitudeReal,
        [Title("longitudeExpected", "LONGITUDEEXPECTED")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Float)]
        LongitudeExpected,
        [Title("longitudeReal", "LONGITUDEREAL")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Float)]
        LongitudeReal,
        [Title("sample_initialstate", "INITIALSTATE")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 50)]
        InitialState,
        /// <summary>
        /// Spriority and SampleDepartment are the only members marked not nullable. Spriority's key
        /// is all lower-case, and it is one of two Int fields along with NumberOfLabels.
        /// </summary>
        [Title("spriority", "SPRIORITY")]
        [FieldDescriptor(IsNulable = false, Type = FieldType.Int)]
        Spriority,
        [Title("sampleDepartment", "DEPARTMENT")]
        [FieldDescriptor(IsNulable = false, Type = FieldType.String, Length = 24)]
        SampleDepartment,
        [Title("numberOfLabels", "NUMBEROFLABELS")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.Int)]
        NumberOfLabels,
        /// <summary>
        /// The comma after Customer is a permitted trailing comma, so a new member can go below it
        /// without editing this line.
        /// </summary>
        [Title("customer", "CUSTOMER")]
        [FieldDescriptor(IsNulable = true, Type = FieldType.String, Length = 50)]
        Customer,
    }
}
