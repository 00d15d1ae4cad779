/*
 * Pairs each ResultField with the four names FieldMapRecord stores for it, given as webName,
 * mobileName, queryAlias and columnName. DetailsMap pairs two of those fields with one more name
 * each. Both tables are static dictionaries, built on first use of the class and shared by every
 * caller in the process with no locking, so a change made by one caller is seen by all. Nothing
 * here converts or looks up values; callers index the tables by ResultField.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Holds only static data and has no methods. In every entry of Map, mobileName and columnName
    /// are the same string, so renaming a column means changing both arguments. Five fields (Acode,
    /// Checksumversion, Hsec, Resultchecksum, Sampno) use the same "result_" string for webName and
    /// queryAlias; the rest use a different webName, for example Analyst has "analystInitials"
    /// against "result_analyst". Ntresult's queryAlias starts with "ntrlts_" rather than "result_",
    /// so the aliases do not all share one prefix. Method's names never repeat its key: it is
    /// "method" on the web side and AREF elsewhere.
    /// </summary>
    public static class ResultMapping
    {
        /// <summary>
        /// A duplicate key in this initializer throws while the class is first initialised, which
        /// makes every member of ResultMapping unusable, so add each field once. Ntresult and
        /// Result both use "result" as webName, so searching this table by webName to find the
        /// field cannot tell those two apart. Hsec maps to "hSec", the only column name here in
        /// mixed case, so keep its casing when copying it. ReplNum breaks the "result_" naming
        /// pattern for queryAlias and uses "hasReplicates" instead. Unlike SampleMapping.Map,
        /// this field is not readonly, so any caller can replace the whole table, and both the
        /// field and the dictionary can be changed at run time by shared code.
        /// </summary>
        public static Dictionary<ResultField, FieldMapRecord> Map = new Dictionary<ResultField, FieldMapRecord>
        {
            {
                ResultField.Acode, 
                new FieldMapRecord(
                    webName: "result_acode", 
                    mobileName: "ACODE", 
                    queryAlias: "result_acode",  
                    columnName: "ACODE")
            },
            {
                ResultField.Analyst,
                new FieldMapRecord(
                    webName: "analystInitials",
                    mobileName: "ANALYST",
                    queryAlias: "result_analyst",
                    columnName: "ANALYST")
            },
            {
                ResultField.Analyte,
                new FieldMapRecord(
                    webName: "componentName",
                    mobileName: "ANALYTE",
                    queryAlias: "result_analyte",
                    columnName: "ANALYTE")
            },
            {
                ResultField.Checksumversion,
                new FieldMapRecord(
                    webName: "result_checksumversion",
                    mobileName: "CHECKSUMVERSION",
                    queryAlias: "result_checksumversion",
                    columnName: "CHECKSUMVERSION")
            },
            {
                ResultField.DilutionFactor,
                new FieldMapRecord(
                    webName: "dilutionFactor",
                    mobileName: "DILFACTOR",
                    queryAlias: "result_dilfactor",
                    columnName: "DILFACTOR")
            },
            {
                ResultField.EndDate,
                new FieldMapRecord(
                    webName: "endDate",
                    mobileName: "ENDDATE",
                    queryAlias: "result_enddate",
                    columnName: "ENDDATE")
            },
            {
                ResultField.Hsec,
                new FieldMapRecord(
                    webName: "result_hsec",
                    mobileName: "hSec",
                    queryAlias: "result_hsec",
                    columnName: "hSec")
            },
            {
                ResultField.Mdl,
                new FieldMapRecord(
                    webName: "mdl",
                    mobileName: "MDL",
                    queryAlias: "result_mdl",
                    columnName: "MDL")
            },
            {
                ResultField.Method,
                new FieldMapRecord(
                    webName: "method",
                    mobileName: "AREF",
                    queryAlias: "result_aref",
                    columnName: "AREF")
            },
            {
                ResultField.Ntresult,
                new FieldMapRecord(
                    webName: "result",
                    mobileName: "NTRESULT",
                    queryAlias: "ntrlts_ntresult",
                    columnName: "NTRESULT")
            },
            {
                ResultField.Pql,
                new FieldMapRecord(
                    webName: "pql",
                    mobileName: "PQL",
                    queryAlias: "result_pql",
                    columnName: "PQL")
            },
            {
                ResultField.Qualifier,
                new FieldMapRecord(
                    webName: "qualifier",
                    mobileName: "QUALIFY",
                    queryAlias: "result_qualify",
                    columnName: "QUALIFY")
            },
            {
                ResultField.RawMdl,
                new FieldMapRecord(
                    webName: "rawMdl",
                    mobileName: "RAWMDL",
                    queryAlias: "result_rawmdl",
                    columnName: "RAWMDL")
            },
            {
                ResultField.RawPql,
                new FieldMapRecord(
                    webName: "rawPql",
                    mobileName: "RAWPQL",
                    queryAlias: "result_rawpql",
                    columnName: "RAWPQL")
            },
            {
                ResultField.RawResult,
                new FieldMapRecord(
                    webName: "rawResult",
                    mobileName: "RAWRESULT",
                    queryAlias: "result_rawresult",
                    columnName: "RAWRESULT")
            },
            {
                ResultField.ReplNum,
                new FieldMapRecord(
                    webName: "replNum",
                    mobileName: "REPLNUM",
                    queryAlias: "hasReplicates",
                    columnName: "REPLNUM")
            },
            {
                ResultField.Result,
                new FieldMapRecord(
                    webName: "result",
                    mobileName: "RESULT",
                    queryAlias: "result_result",
                    columnName: "RESULT")
            },
            {
                ResultField.Resultchecksum,
                new FieldMapRecord(
                    webName: "result_resultchecksum",
                    mobileName: "RESULTCHECKSUM",
                    queryAlias: "result_resultchecksum",
                    columnName: "RESULTCHECKSUM")
            },
            {
                ResultField.ResultModDate,
                new FieldMapRecord(
                    webName: "resultModDate",
                    mobileName: "RMODDATE",
                    queryAlias: "result_rmoddate",
                    columnName: "RMODDATE")
            },
            {
                ResultField.ResultModUser,
                new FieldMapRecord(
                    webName: "resultModUser",
                    mobileName: "RMODUSER",
                    queryAlias: "result_rmoduser",
                    columnName: "RMODUSER")
            },
            {
                ResultField.ResultPart,
                new FieldMapRecord(
                    webName: "resultPart",
                    mobileName: "RESULTPART",
                    queryAlias: "result_resultpart",
                    columnName: "RESULTPART")
            },
            {
                ResultField.ResultSource,
                new FieldMapRecord(
                    webName: "resultSource",
                    mobileName: "RLTSOURCE",
                    queryAlias: "result_rltsource",
                    columnName: "RLTSOURCE")
            },
            {
                ResultField.RltNum,
                new FieldMapRecord(
                    webName: "rltNum",
                    mobileName: "RLTNUM",
                    queryAlias: "result_rltnum",
                    columnName: "RLTNUM")
            },
            {
                ResultField.Sampno,
                new FieldMapRecord(
                    webName: "result_sampno",
                    mobileName: "SAMPNO",
                    queryAlias: "result_sampno",
                    columnName: "SAMPNO")
            },
            {
                ResultField.SecondaryResult,
                new FieldMapRecord(
                    webName: "secondaryResult",
                    mobileName: "RESULT2",
                    queryAlias: "result_result2",
                    columnName: "RESULT2")
            },
            {
                ResultField.StartDate,
                new FieldMapRecord(
                    webName: "startDate",
                    mobileName: "STARTDATE",
                    queryAlias: "result_startdate",
                    columnName: "STARTDATE")
            },
            {
                ResultField.Unit,
                new FieldMapRecord(
                    webName: "unit",
                    mobileName: "RLTUNIT",
                    queryAlias: "result_rltunit",
                    columnName: "RLTUNIT")
            },
            {
                ResultField.ViolationDate,
                new FieldMapRecord(
                    webName: "violationDate",
                    mobileName: "VIOLDATE",
                    queryAlias: "result_violdate",
                    columnName: "VIOLDATE")
            },
            {
                ResultField.ViolationType,
                new FieldMapRecord(
                    webName: "violationType",
                    mobileName: "VIOLTYPE",
                    queryAlias: "result_violtype",
                    columnName: "VIOLTYPE")
            },
            {
                ResultField.ViolationUser,
                new FieldMapRecord(
                    webName: "violationUser",
                    mobileName: "VIOLUSER",
                    queryAlias: "result_violuser",
                    columnName: "VIOLUSER")
            },
            {
                ResultField.ViolationValue,
                new FieldMapRecord(
                    webName: "violationValue",
                    mobileName: "VIOLVALUE",
                    queryAlias: "result_violvalue",
                    columnName: "VIOLVALUE")
            }
        };

        /// <summary>
        /// Maps two ResultField values to one further name each. Both keys are also in Map, but the
        /// strings match none of that field's Map names exactly: "analyte" against "componentName"
        /// and "result_analyte", and "analyst" against "analystInitials" and "result_analyst".
        /// Every other ResultField is absent, so the indexer throws KeyNotFoundException for it and
        /// TryGetValue returns false. Like Map, this is a public static field that is not readonly,
        /// so its contents can be changed at run time.
        /// </summary>
        public static Dictionary<ResultField, string> DetailsMap = new Dictionary<ResultField, string>
        {
            { ResultField.Analyte, "analyte" },
            { ResultField.Analyst, "analyst" },
        };
    }
}
