/*
 * Maps each analysis field enum value to a FieldMapRecord of four or five name strings, plus a
 * short second table of alternate names for six of those fields. Both tables are filled once, when
 * the class is first used, and are read by key. Most records repeat the same upper-case column
 * name as the second and fourth argument, such as "ACODE". The first and third arguments are
 * either camelCase names or "analysis_" names. The optional fifth argument sometimes uses a
 * different name: "ANLOWNER" and "ANLREADOWNER", which are column names in AnlListMapping.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Holds only static data: a column alias constant and two lookup tables keyed by
    /// AnalysisField.
    /// </summary>
    public static class AnalysisMapping
    {
        /// <summary>
        /// Alias the queries give the ANALYSIS table.
        /// </summary>
        public const string TablePrefix = "a";

        /// <summary>
        /// Looking up a field with no entry through the indexer throws KeyNotFoundException, so
        /// callers that may hold any AnalysisField should use TryGetValue or ContainsKey. The
        /// initializer calls Add for each pair, so a repeated key throws ArgumentException while
        /// the class initializes, surfacing as a TypeInitializationException. The field is readonly
        /// but the dictionary is not, so entries can still be added or changed at run time. Several
        /// keys do not match their column: ResultMethod reads AREF, StartDate reads ASDATE, EndDate
        /// reads AEDATE, Comment reads COMMENTTEXT, and Hsec uses the mixed-case "hSec". Renames
        /// must keep these pairings.
        /// </summary>
        public static readonly IDictionary<AnalysisField, FieldMapRecord> Map =
            new Dictionary<AnalysisField, FieldMapRecord>
            {
                {
                    AnalysisField.Acode,
                    new FieldMapRecord(
                        "code",
                        "ACODE",
                        "analysisCode",
                        "ACODE",
                        "ACODE")
                },
                {
                    AnalysisField.Adept,
                    new FieldMapRecord(
                        "analysisDepartment",
                        "ADEPT",
                        "analysisDepartment",
                        "ADEPT",
                        "ADEPT")
                },
                {
                    AnalysisField.Aduedate,
                    new FieldMapRecord(
                        "analysisDueDate",
                        "ADUEDATE",
                        "analysisDueDate",
                        "ADUEDATE")
                },
                {
                    AnalysisField.Amoddate,
                    new FieldMapRecord(
                        "modified", 
                        "AMODDATE",
                        "analysis_amoddate",
                        "AMODDATE")
                },
                {
                    AnalysisField.Amoduser,
                    new FieldMapRecord(
                        "modifiedUser",
                        "AMODUSER",
                        "analysis_amoduser",
                        "AMODUSER")
                },
                {
                    AnalysisField.Analyst,
                    new FieldMapRecord(
                        "analystInitials",
                        "ANALYST",
                        "analysis_analyst",
                        "ANALYST")
                },
                {
                    AnalysisField.Anllimit,
                    new FieldMapRecord(
                        "analysis_anllimit",
                        "ANLLIMIT",
                        "analysis_anllimit",
                        "ANLLIMIT")
                },
                {
                    AnalysisField.Anum,
                    new FieldMapRecord(
                        "analysis_anum",
                        "ANUM",
                        "analysis_anum",
                        "ANUM")
                },
                {
                    AnalysisField.Aowner,
                    new FieldMapRecord(
                        "analysis_aowner",
                        "AOWNER",
                        "analysis_aowner",
                        "AOWNER",
                        "ANLOWNER")
                },
                {
                    AnalysisField.Apriceset,
                    new FieldMapRecord(
                        "analysis_apriceset",
                        "APRICESET",
                        "analysis_apriceset",
                        "APRICESET")
                },
                {
                    AnalysisField.Areadowner,
                    new FieldMapRecord(
                        "analysis_areadowner",
                        "AREADOWNER",
                        "analysis_areadowner",
                        "AREADOWNER",
                        "ANLREADOWNER")
                },
                {
                    AnalysisField.AssignAnl,
                    new FieldMapRecord(
                        "analysis_assign_anl",
                        "ASSIGN_ANL",
                        "analysis_assign_anl",
                        "ASSIGN_ANL")
                },
                {
                    AnalysisField.AssignInst,
                    new FieldMapRecord(
                        "analysis_assign_inst",
                        "ASSIGN_INST",
                        "analysis_assign_inst",
                        "ASSIGN_INST")
                },
                {
                    AnalysisField.Astatus,
                    new FieldMapRecord(
                        "analysisStatus",
                        "ASTATUS",
                        "analysisStatus",
                        "ASTATUS")
                },
                {
                    AnalysisField.Avaldate,
                    new FieldMapRecord(
                        "analysis_avaldate",
                        "AVALDATE",
                        "analysis_avaldate",
                        "AVALDATE")
                },
                {
                    AnalysisField.Avaluser,
                    new FieldMapRecord(
                        "analysis_avaluser",
                        "AVALUSER",
                        "analysis_avaluser",
                        "AVALUSER")
                },
                {
                    AnalysisField.Cacode,
                    new FieldMapRecord(
                        "analysis_cacode",
                        "CACODE",
                        "analysis_cacode",
                        "CACODE")
                },
                {
                    AnalysisField.Comment,
                    new FieldMapRecord(
                        "comment",
                        "COMMENTTEXT",
                        "comment",
                        "COMMENTTEXT")
                },
                {
                    AnalysisField.EndDate,
                    new FieldMapRecord(
                        "endDate",
                        "AEDATE",
                        "analysis_aedate",
                        "AEDATE")
                },
                {
                    AnalysisField.Hsec,
                    new FieldMapRecord(
                        "analysis_hsec",
                        "hSec",
                        "analysis_hsec",
                        "hSec")
                },
                {
                    AnalysisField.Noofreplicates,
                    new FieldMapRecord(
                        "analysis_noofreplicates",
                        "NOOFREPLICATES",
                        "analysis_noofreplicates",
                        "NOOFREPLICATES",
                        "NOOFREPLICATES")
                },
                {
                    AnalysisField.Prepdate,
                    new FieldMapRecord(
                        "analysis_prepdate",
                        "PREPDATE",
                        "analysis_prepdate",
                        "PREPDATE")
                },
                {
                    AnalysisField.Price,
                    new FieldMapRecord(
                        "price",
                        "APRICE",
                        "analysis_aprice",
                        "APRICE",
                        "APRICE")
                },
                {
                    AnalysisField.Qbatched,
                    new FieldMapRecord(
                        "analysis_qbatched",
                        "QBATCHED",
                        "analysis_qbatched",
                        "QBATCHED")
                },
                {
                    AnalysisField.QualType,
                    new FieldMapRecord(
                        "analysis_qual_type",
                        "QUAL_TYPE",
                        "analysis_qual_type",
                        "QUAL_TYPE",
                        "QUAL_TYPE")
                },
                {
                    AnalysisField.Raduedate,
                    new FieldMapRecord(
                        "analysis_raduedate",
                        "RADUEDATE",
                        "analysis_raduedate",
                        "RADUEDATE")
                },
                {
                    AnalysisField.Replicatemethod,
                    new FieldMapRecord(
                        "analysis_replicatemethod",
                        "REPLICATEMETHOD",
                        "analysis_replicatemethod",
                        "REPLICATEMETHOD",
                        "REPLICATEMETHOD")
                },
                {
                    AnalysisField.Repselection,
                    new FieldMapRecord(
                        "analysis_repselection",
                        "REPSELECTION",
                        "analysis_repselection",
                        "REPSELECTION",
                        "REPSELECTION")
                },
                {
                    AnalysisField.ResultMethod,
                    new FieldMapRecord(
                        "analysis_aref",
                        "AREF",
                        "analysis_aref",
                        "AREF")
                },
                {
                    AnalysisField.Rlt2Type,
                    new FieldMapRecord(
                        "analysis_rlt2_type",
                        "RLT2_TYPE",
                        "analysis_rlt2_type",
                        "RLT2_TYPE",
                        "RLT2_TYPE")
                },
                {
                    AnalysisField.Rltsource,
                    new FieldMapRecord(
                        "analysis_rltsource",
                        "RLTSOURCE",
                        "analysis_rltsource",
                        "RLTSOURCE")
                },
                {
                    AnalysisField.RltType,
                    new FieldMapRecord(
                        "analysis_rlt_type",
                        "RLT_TYPE",
                        "analysis_rlt_type",
                        "RLT_TYPE",
                        "RLT_TYPE")
                },
                {
                    AnalysisField.Sampno,
                    new FieldMapRecord(
                        "analysis_sampno",
                        "SAMPNO",
                        "analysis_sampno",
                        "SAMPNO")
                },
                {
                    AnalysisField.Sgacode,
                    new FieldMapRecord(
                        "analysis_sgacode",
                        "SGACODE",
                        "analysis_sgacode",
                        "SGACODE")
                },
                {
                    AnalysisField.Siform,
                    new FieldMapRecord(
                        "analysis_siform",
                        "SIFORM",
                        "analysis_siform",
                        "SIFORM",
                        "SIFORM")
                },
                {
                    AnalysisField.StartDate,
                    new FieldMapRecord(
                        "startDate",
                        "ASDATE",
                        "analysis_asdate",
                        "ASDATE")
                },
                {
                    AnalysisField.Instrument,
                    new FieldMapRecord(
                        "analysis_instrument",
                        "INSTRUMENT",
                        "analysis_instrument",
                        "INSTRUMENT")
                },
            };

        /// <summary>
        /// Gives a second name for six fields that differs from every string in their Map record.
        /// For example, Noofreplicates is "replicatesNumber" here but "analysis_noofreplicates" in
        /// Map. Every key here also has a Map entry, yet Map holds fields this table lacks, so a
        /// lookup must check for the key first. The values "department" and
        /// "specialInformationForm" match the first arguments AnlListMapping gives its Adept and
        /// Siform records.
        /// </summary>
        public static readonly Dictionary<AnalysisField, string> DetailsMap = new Dictionary<AnalysisField, string>
        {
            { AnalysisField.Adept, "department" },
            { AnalysisField.Analyst, "analyst" },
            { AnalysisField.Noofreplicates, "replicatesNumber" },
            { AnalysisField.Replicatemethod, "replicatesMethod" },
            { AnalysisField.Repselection, "methodAppliedOnReplicates" },
            { AnalysisField.Siform, "specialInformationForm" }
        };
    }
}
