using System.Collections.Generic;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Static lookup that ties each ResultField to its names in service messages and database
    /// columns. Every ResultField read through Map must have an entry here, because the indexer
    /// throws KeyNotFoundException for a missing key.
    /// </summary>
    public static class ResultMapping
    {
        /// <summary>
        /// A duplicate key in this initializer throws while the class is first initialised, which
        /// makes every member of ResultMapping unusable, so add each field once. Ntresult and
        /// Result both use "result" as lwResult, so searching this table by lwResult to find the
        /// field cannot tell those two apart. Hsec maps to "hSec", the only column name here in
        /// mixed case, so keep its casing when copying it. ReplNum breaks the "result_" naming
        /// pattern for lwApponitment and uses "hasReplicates" instead. Unlike SampleMapping.Map,
        /// this field is not readonly, so any caller can replace the whole table, and both the
        /// field and the dictionary can be changed at run time by shared code.
        /// </summary>
        public static Dictionary<ResultField, FieldMapRecord> Map = new Dictionary<ResultField, FieldMapRecord>
        {
            {
                ResultField.Acode, 
                new FieldMapRecord(
                    lwResult: "result_acode", 
                    result: "ACODE", 
                    lwApponitment: "result_acode",  
                    appointment: "ACODE")
            },
            {
                ResultField.Analyst,
                new FieldMapRecord(
                    lwResult: "analystInitials",
                    result: "ANALYST",
                    lwApponitment: "result_analyst",
                    appointment: "ANALYST")
            },
            {
                ResultField.Analyte,
                new FieldMapRecord(
                    lwResult: "componentName",
                    result: "ANALYTE",
                    lwApponitment: "result_analyte",
                    appointment: "ANALYTE")
            },
            {
                ResultField.Checksumversion,
                new FieldMapRecord(
                    lwResult: "result_checksumversion",
                    result: "CHECKSUMVERSION",
                    lwApponitment: "result_checksumversion",
                    appointment: "CHECKSUMVERSION")
            },
            {
                ResultField.DilutionFactor,
                new FieldMapRecord(
                    lwResult: "dilutionFactor",
                    result: "DILFACTOR",
                    lwApponitment: "result_dilfactor",
                    appointment: "DILFACTOR")
            },
            {
                ResultField.EndDate,
                new FieldMapRecord(
                    lwResult: "endDate",
                    result: "ENDDATE",
                    lwApponitment: "result_enddate",
                    appointment: "ENDDATE")
            },
            {
                ResultField.Hsec,
                new FieldMapRecord(
                    lwResult: "result_hsec",
                    result: "hSec",
                    lwApponitment: "result_hsec",
                    appointment: "hSec")
            },
            {
                ResultField.Mdl,
                new FieldMapRecord(
                    lwResult: "mdl",
                    result: "MDL",
                    lwApponitment: "result_mdl",
                    appointment: "MDL")
            },
            {
                ResultField.Method,
                new FieldMapRecord(
                    lwResult: "method",
                    result: "AREF",
                    lwApponitment: "result_aref",
                    appointment: "AREF")
            },
            {
                ResultField.Ntresult,
                new FieldMapRecord(
                    lwResult: "result",
                    result: "NTRESULT",
                    lwApponitment: "ntrlts_ntresult",
                    appointment: "NTRESULT")
            },
            {
                ResultField.Pql,
                new FieldMapRecord(
                    lwResult: "pql",
                    result: "PQL",
                    lwApponitment: "result_pql",
                    appointment: "PQL")
            },
            {
                ResultField.Qualifier,
                new FieldMapRecord(
                    lwResult: "qualifier",
                    result: "QUALIFY",
                    lwApponitment: "result_qualify",
                    appointment: "QUALIFY")
            },
            {
                ResultField.RawMdl,
                new FieldMapRecord(
                    lwResult: "rawMdl",
                    result: "RAWMDL",
                    lwApponitment: "result_rawmdl",
                    appointment: "RAWMDL")
            },
            {
                ResultField.RawPql,
                new FieldMapRecord(
                    lwResult: "rawPql",
                    result: "RAWPQL",
                    lwApponitment: "result_rawpql",
                    appointment: "RAWPQL")
            },
            {
                ResultField.RawResult,
                new FieldMapRecord(
                    lwResult: "rawResult",
                    result: "RAWRESULT",
                    lwApponitment: "result_rawresult",
                    appointment: "RAWRESULT")
            },
            {
                ResultField.ReplNum,
                new FieldMapRecord(
                    lwResult: "replNum",
                    result: "REPLNUM",
                    lwApponitment: "hasReplicates",
                    appointment: "REPLNUM")
            },
            {
                ResultField.Result,
                new FieldMapRecord(
                    lwResult: "result",
                    result: "RESULT",
                    lwApponitment: "result_result",
                    appointment: "RESULT")
            },
            {
                ResultField.Resultchecksum,
                new FieldMapRecord(
                    lwResult: "result_resultchecksum",
                    result: "RESULTCHECKSUM",
                    lwApponitment: "result_resultchecksum",
                    appointment: "RESULTCHECKSUM")
            },
            {
                ResultField.ResultModDate,
                new FieldMapRecord(
                    lwResult: "resultModDate",
                    result: "RMODDATE",
                    lwApponitment: "result_rmoddate",
                    appointment: "RMODDATE")
            },
            {
                ResultField.ResultModUser,
                new FieldMapRecord(
                    lwResult: "resultModUser",
                    result: "RMODUSER",
                    lwApponitment: "result_rmoduser",
                    appointment: "RMODUSER")
            },
            {
                ResultField.ResultPart,
                new FieldMapRecord(
                    lwResult: "resultPart",
                    result: "RESULTPART",
                    lwApponitment: "result_resultpart",
                    appointment: "RESULTPART")
            },
            {
                ResultField.ResultSource,
                new FieldMapRecord(
                    lwResult: "resultSource",
                    result: "RLTSOURCE",
                    lwApponitment: "result_rltsource",
                    appointment: "RLTSOURCE")
            },
            {
                ResultField.RltNum,
                new FieldMapRecord(
                    lwResult: "rltNum",
                    result: "RLTNUM",
                    lwApponitment: "result_rltnum",
                    appointment: "RLTNUM")
            },
            {
                ResultField.Sampno,
                new FieldMapRecord(
                    lwResult: "result_sampno",
                    result: "SAMPNO",
                    lwApponitment: "result_sampno",
                    appointment: "SAMPNO")
            },
            {
                ResultField.SecondaryResult,
                new FieldMapRecord(
                    lwResult: "secondaryResult",
                    result: "RESULT2",
                    lwApponitment: "result_result2",
                    appointment: "RESULT2")
            },
            {
                ResultField.StartDate,
                new FieldMapRecord(
                    lwResult: "startDate",
                    result: "STARTDATE",
                    lwApponitment: "result_startdate",
                    appointment: "STARTDATE")
            },
            {
                ResultField.Unit,
                new FieldMapRecord(
                    lwResult: "unit",
                    result: "RLTUNIT",
                    lwApponitment: "result_rltunit",
                    appointment: "RLTUNIT")
            },
            {
                ResultField.ViolationDate,
                new FieldMapRecord(
                    lwResult: "violationDate",
                    result: "VIOLDATE",
                    lwApponitment: "result_violdate",
                    appointment: "VIOLDATE")
            },
            {
                ResultField.ViolationType,
                new FieldMapRecord(
                    lwResult: "violationType",
                    result: "VIOLTYPE",
                    lwApponitment: "result_violtype",
                    appointment: "VIOLTYPE")
            },
            {
                ResultField.ViolationUser,
                new FieldMapRecord(
                    lwResult: "violationUser",
                    result: "VIOLUSER",
                    lwApponitment: "result_violuser",
                    appointment: "VIOLUSER")
            },
            {
                ResultField.ViolationValue,
                new FieldMapRecord(
                    lwResult: "violationValue",
                    result: "VIOLVALUE",
                    lwApponitment: "result_violvalue",
                    appointment: "VIOLVALUE")
            }
        };

        /// <summary>
        /// Gives a second name for only Analyte and Analyst. Use TryGetValue or ContainsKey for
        /// other fields, because the indexer throws for any key not listed here.
        /// </summary>
        public static Dictionary<ResultField, string> DetailsMap = new Dictionary<ResultField, string>
        {
            { ResultField.Analyte, "analyte" },
            { ResultField.Analyst, "analyst" },
        };
    }
}
