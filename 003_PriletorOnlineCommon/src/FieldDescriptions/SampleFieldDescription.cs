/*
 * Describes each SampleField in the same way as the result table: whether it is nullable, and
 * either a type (Int, Float, Date or Bool) or a text flag with a maximum length. Callers key into
 * the map by enum value. They then use the record to check or convert the sample field's value.
 * The table is built once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldDescriptions
{
    /// <summary>
    /// Only holds the table. It has no logic of its own, so any checks against these rules happen
    /// in the calling code.
    /// </summary>
    public static class SampleFieldDescription
    {
        /// <summary>
        /// Each entry is added through Add, so a repeated key throws during type initialization,
        /// and a missing one makes the indexer throw KeyNotFoundException. Seven entries are
        /// non-nullable: Billrate, Hsec, IsReviewed, Invno, Repcopies, Sampno and Disabled.
        /// Repcopies is marked text but gives no length, so it keeps the record's default. Sstatus
        /// allows a single character, and Sampno allows 7, matching the result table. Blank lines
        /// only group entries and have no effect on the map. Readonly stops the field being
        /// replaced, not its entries being edited.
        /// </summary>
        public static readonly Dictionary<SampleField, FieldDescriptionRecord> Description = new Dictionary<SampleField, FieldDescriptionRecord>()
        {
            { SampleField.Address, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 255, IsText: true) },
            { SampleField.Addressreal, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 255, IsText: true) },
            { SampleField.Billrate, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Float) },
            { SampleField.ColDueDate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Collected, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Comment, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 1024, IsText: true) },
            { SampleField.Comtmask, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.CurrentState, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 50, IsText: true) },
            { SampleField.DCopy, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Bool) },
            { SampleField.DoInv, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Bool) },
            { SampleField.Dospec, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Bool) },
            { SampleField.DoVal, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Bool) },
            { SampleField.DueDate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Expdate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Hsec, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Int) },
            { SampleField.IsReviewed, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Bool) },
            { SampleField.Invadd1, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Invadd2, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Invadd3, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Invadd4, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Invadd5, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Invdate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Invname, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.Invno, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Int) },
            { SampleField.LatitudeExpected, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Float) },
            { SampleField.LatitudeReal, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Float) },
            { SampleField.Loccode, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.Locdescr, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 60, IsText: true) },
            { SampleField.LogBatch, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.LoginUser, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 12, IsText: true) },
            { SampleField.LongitudeExpected, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Float) },
            { SampleField.LongitudeReal, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Float) },
            { SampleField.Moddate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Moduser, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 12, IsText: true) },
            { SampleField.Owner, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.PONumber, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.PriceList, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.Project, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.Rduedate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Repadd1, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Repadd2, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Repadd3, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Repadd4, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Repadd5, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 40, IsText: true) },
            { SampleField.Repcopies, new FieldDescriptionRecord(IsNullable: false, IsText: true) },
            { SampleField.Repdate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Repname, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.Report, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 255, IsText: true) },
            { SampleField.SampleCollector, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.Sampno, new FieldDescriptionRecord(IsNullable: false, StringMaxLength: 7, IsText: true) },
            { SampleField.Signdate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Signreason, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 1024, IsText: true) },
            { SampleField.Signuser, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Int) },
            { SampleField.Sreadowner, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.Sstatus, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 1, IsText: true) },
            { SampleField.Submitted, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Valdate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Valuser, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 12, IsText: true) },

            { SampleField.Anldonetime, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Coloktime, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Customer, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 50, IsText: true) },
            { SampleField.Disabled, new FieldDescriptionRecord(IsNullable: false, Type: FieldType.Bool) },
            { SampleField.Labreleasetime, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Numberoflabels, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Int) },
            { SampleField.Oktocollect, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Bool) },
            { SampleField.Originaltime, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Department, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
            { SampleField.Parentid, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 10, IsText: true) },
            { SampleField.Paused, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Bool) },
            { SampleField.SPriority, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Int) },
            { SampleField.Productoktime, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Reqtime, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Shiptime, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.Sparetime, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.PsStatus, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 20, IsText: true) },

            { SampleField.CompleteDate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.CreateDate, new FieldDescriptionRecord(IsNullable: true, Type: FieldType.Date) },
            { SampleField.InitialState, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 50, IsText: true) },
            { SampleField.Siform, new FieldDescriptionRecord(IsNullable: true, StringMaxLength: 24, IsText: true) },
        };
    };
}
