/*
 * Gives a fixed description of each ResultField: whether it may be null, and either a type or a
 * text flag with a maximum string length. Callers look a field up by its enum value. They then use
 * the record to decide how to read, check or store that field's value. The table sits in one
 * static field that is built once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldDescriptions
{
    /// <summary>
    /// Holds the shared lookup table and nothing else. It has no methods, so all checks and
    /// conversions belong to the callers.
    /// </summary>
    public static class ResultFieldDescription
    {
        /// <summary>
        /// The collection initializer calls Add for each entry, so a repeated key throws during
        /// type initialization and leaves the class unusable. A field with no entry makes the
        /// indexer throw KeyNotFoundException, while TryGetValue does not. Entries that give a
        /// Type, such as Hsec as a non-nullable Int or EndDate as a nullable Date, are not text.
        /// Ntresult is the only entry that sets IsText to false while giving a length,
        /// int.MaxValue. RltNum and ViolationType give neither a length nor a Type, so they keep
        /// the record's defaults. Sampno allows 7 characters, the same as in the sample table. The
        /// field is readonly, which stops it being replaced but does not stop its entries being
        /// changed.
        /// </summary>
        public static readonly Dictionary<ResultField, FieldDescriptionRecord> Description = new Dictionary<ResultField, FieldDescriptionRecord>()
        {
            { ResultField.Acode, new FieldDescriptionRecord(IsNullable: false, StringMaxLength: 24, IsText: true) },
            { ResultField.Analyst, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 12, IsText: true) },
            { ResultField.Analyte, new FieldDescriptionRecord(IsNullable: false, StringMaxLength: 100, IsText: true) },
            { ResultField.Checksumversion, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Int) },
            { ResultField.DilutionFactor, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Float) },
            { ResultField.EndDate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { ResultField.Hsec, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Int) },
            { ResultField.Mdl, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 8, IsText: true) },
            { ResultField.Method, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 50, IsText: true) },
            { ResultField.Ntresult, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: int.MaxValue, IsText: false) },
            { ResultField.Pql, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 16, IsText: true) },
            { ResultField.Qualifier, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 14, IsText: true) },
            { ResultField.RawMdl, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 16, IsText: true) },
            { ResultField.RawPql, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 16, IsText: true) },
            { ResultField.RawResult, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 14, IsText: true) },
            { ResultField.ReplNum, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Int) },
            { ResultField.Result, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 14, IsText: true) },
            { ResultField.Resultchecksum, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { ResultField.ResultModDate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { ResultField.ResultModUser, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 12, IsText: true) },
            { ResultField.ResultPart, new FieldDescriptionRecord(IsNullable: false, StringMaxLength: 8, IsText: true) },
            { ResultField.ResultSource, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 255, IsText: true) },
            { ResultField.RltNum, new FieldDescriptionRecord(IsNullable: true, IsText: true) },
            { ResultField.Sampno, new FieldDescriptionRecord(IsNullable: false, StringMaxLength: 7, IsText: true) },
            { ResultField.SecondaryResult, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 14, IsText: true) },
            { ResultField.StartDate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { ResultField.Unit, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 16, IsText: true) },
            { ResultField.ViolationDate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { ResultField.ViolationType, new FieldDescriptionRecord(IsNullable: true, IsText: true) },
            { ResultField.ViolationUser, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 12, IsText: true) },
            { ResultField.ViolationValue, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 14, IsText: true) }
        };
    };
}
