/*
 * Declares, for each AnalysisField, the rules a value of that field is held to: whether it may be
 * null, its FieldType, and for strings a maximum length and whether the character-set check
 * applies. The table is built once, when the class is first touched, and is then read through
 * Description. Nothing here validates a value; the code only states the rules. The named arguments
 * of each entry pick which FieldDescriptionRecord constructor it reaches, so an entry's argument
 * names decide its Type as much as its values do.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldDescriptions
{
    /// <summary>
    /// Holds only the static table and has no methods, so callers do any lookup, null check or
    /// length check against Description.
    /// </summary>
    public static class AnalysisFieldDescription
    {
        /// <summary>
        /// The field is readonly, but the dictionary it holds is not, so entries can still be added
        /// or replaced at run time. A repeated AnalysisField key throws during type initialisation
        /// and makes the class unusable. Reading an unlisted AnalysisField through the indexer
        /// throws KeyNotFoundException. Entries written with length and checkCharSet become String
        /// fields. Those with isSmallInt become Int with IsSmallInt set. Date entries leave Length
        /// null. No entry uses the min/max constructor, so IntRange stays null throughout. For
        /// example, Sampno gives IsNullable false, Type String, Length 7 and CheckCharSet true.
        /// </summary>
        public static readonly Dictionary<AnalysisField, FieldDescriptionRecord> Description = new Dictionary<AnalysisField, FieldDescriptionRecord>
        {
            { AnalysisField.Acode, new FieldDescriptionRecord(isNullable: false, length: 24, checkCharSet: true) },
            { AnalysisField.Adept, new FieldDescriptionRecord(isNullable: true, length: 24, checkCharSet: true) },
            { AnalysisField.Aduedate, new FieldDescriptionRecord(isNullable: true, type: FieldType.Date) },
            { AnalysisField.Amoddate, new FieldDescriptionRecord(isNullable: true, type: FieldType.Date) },
            { AnalysisField.Amoduser, new FieldDescriptionRecord(isNullable: true, length: 12, checkCharSet: true) },
            { AnalysisField.Analyst, new FieldDescriptionRecord(isNullable: true, length: 12, checkCharSet: true) },
            { AnalysisField.Anllimit, new FieldDescriptionRecord(isNullable: true, isSmallInt: true) },
            { AnalysisField.Anum, new FieldDescriptionRecord(isNullable: true, isSmallInt: true) },
            { AnalysisField.Aowner, new FieldDescriptionRecord(isNullable: true, length: 24, checkCharSet: true) },
            { AnalysisField.Apriceset, new FieldDescriptionRecord(isNullable: false, isSmallInt: true) },
            { AnalysisField.Areadowner, new FieldDescriptionRecord(isNullable: true, length: 24, checkCharSet: true) },
            { AnalysisField.AssignAnl, new FieldDescriptionRecord(isNullable: true, length: 12, checkCharSet: true) },
            { AnalysisField.AssignInst, new FieldDescriptionRecord(isNullable: true, length: 24, checkCharSet: true) },
            { AnalysisField.Astatus, new FieldDescriptionRecord(isNullable: true, isSmallInt: true) },
            { AnalysisField.Avaldate, new FieldDescriptionRecord(isNullable: true, type: FieldType.Date) },
            { AnalysisField.Avaluser, new FieldDescriptionRecord(isNullable: true, length: 12, checkCharSet: true) },
            { AnalysisField.Cacode, new FieldDescriptionRecord(isNullable: true, length: 24, checkCharSet: true) },
            { AnalysisField.Comment, new FieldDescriptionRecord(isNullable: true, length: 1024, checkCharSet: true) },
            { AnalysisField.EndDate, new FieldDescriptionRecord(isNullable: true, type: FieldType.Date) },
            { AnalysisField.Hsec, new FieldDescriptionRecord(isNullable: false, type: FieldType.Int) },
            { AnalysisField.Noofreplicates, new FieldDescriptionRecord(isNullable: false, type: FieldType.Int) },
            { AnalysisField.Price, new FieldDescriptionRecord(isNullable: false, type: FieldType.Float) },
            { AnalysisField.Qbatched, new FieldDescriptionRecord(isNullable: true, type: FieldType.Bool) },
            { AnalysisField.QualType, new FieldDescriptionRecord(isNullable: true, length: 255, checkCharSet: true) },
            { AnalysisField.Raduedate, new FieldDescriptionRecord(isNullable: true, type: FieldType.Date) },
            { AnalysisField.Replicatemethod, new FieldDescriptionRecord(isNullable: true, length: 20, checkCharSet: true) },
            { AnalysisField.Repselection, new FieldDescriptionRecord(isNullable: true, length: 15, checkCharSet: true) },
            { AnalysisField.ResultMethod, new FieldDescriptionRecord(isNullable: true, length: 50, checkCharSet: true) },
            { AnalysisField.Rlt2Type, new FieldDescriptionRecord(isNullable: true, length: 255, checkCharSet: true) },
            { AnalysisField.Rltsource, new FieldDescriptionRecord(isNullable: true, length: 255, checkCharSet: true) },
            { AnalysisField.RltType, new FieldDescriptionRecord(isNullable: true, length: 255, checkCharSet: true) },
            { AnalysisField.Sampno, new FieldDescriptionRecord(isNullable: false, length: 7, checkCharSet: true) },
            { AnalysisField.Sgacode, new FieldDescriptionRecord(isNullable: true, length: 24, checkCharSet: true) },
            { AnalysisField.Siform, new FieldDescriptionRecord(isNullable: true, length: 24, checkCharSet: true) },
            { AnalysisField.StartDate, new FieldDescriptionRecord(isNullable: true, type: FieldType.Date) },
            { AnalysisField.Instrument, new FieldDescriptionRecord(isNullable: true, length: 24, checkCharSet: true) },
            { AnalysisField.Prepdate, new FieldDescriptionRecord(isNullable: true, type: FieldType.Date) }
        };
    }
}
