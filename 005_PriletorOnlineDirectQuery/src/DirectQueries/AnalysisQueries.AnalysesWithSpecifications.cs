/*
 * Reads analyses into JSON objects for a paged listing. It can optionally attach specification
 * results to each analysis. GetAnalysesTask first calls GetSpecTask to load the specification
 * definitions, whose derived FieldName values name the extra columns. It builds an inner query
 * over the analysis list and wraps it as a DISTINCT subquery that takes the filters, sort and
 * paging. It then groups the rows by code and moves each group's specification columns into a
 * "specifications" array. Last, it fixes Oracle key casing and converts flags and dates for the
 * client.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Filters;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.ResultModels;
using Newtonsoft.Json.Linq;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public partial class AnalysisQueries : IAnalysisQueries
    {
        public async Task<IEnumerable<JObject>> GetAnalysesTask(PageRequest<AnalysesFilter> request)
        {
            // A null request returns an empty sequence before any database work.
            if (request is null)
            {
                return Enumerable.Empty<JObject>();
            }

            // This one parameter set is shared by the inner and the outer builder, so every bound
            // value lives here.
            var dpParams = new DynamicParameters();
            dpParams.Add("Offset", request.Skip);
            dpParams.Add("Limit", request.Take);

            var qBuilder = new QBuilder(dpParams, IsOracle);

            // The definitions are loaded on every call, even without UseSpecifications, because
            // the grouping step below loops over them either way.
            var specifications = await GetSpecTask();

            // The alias "a" is relied on by the join conditions below and by the literal "a."
            // prefix in the Oracle hold time cast.
            var FirstSource = qBuilder.AddSource("ANL_LIST", "a");

            if (request.Filter?.UseSpecifications == true)
            {
                if (specifications?.Any() == true)
                {
                    // locCode is bound only in this branch, which is the only one that adds the
                    // specification text that uses it.
                    dpParams.Add("locCode", request.Filter.LocCode);

                    var spedDynExpression =
                        SqlSampleDynamicSpecificationResult(specifications, true) + WhereClauseDynamicSpecification;
                    // The specification text binds @locCode, which Oracle reads as :locCode.
                    spedDynExpression = IsOracle ? QueryUtils.ConvertToOracle(spedDynExpression) : spedDynExpression;

                    qBuilder.AddSource(QJoin.Inner, "ANALYTES", "antsT",
                        "a.ACODE = antsT.ACODE AND a.ANAME = antsT.ANLNAME");
                    qBuilder.AddSource(QJoin.Inner, "RESULT", "r", 
                        "r.ANALYTE = antsT.ANLNAME and r.ACODE = antsT.ACODE");

                    // The specification query joins as a derived table "RSO", matched on analyte
                    // name and analysis code.
                    var source = qBuilder.AddSource(QJoin.Inner, $"({spedDynExpression})", "RSO",
                        "RSO.ANALYTENAME = r.Analyte AND RSO.ANALYSISCODE = a.ACODE");

                    foreach (var t in specifications)
                    {
                        // Each definition's FieldName becomes a selected column, and those same
                        // names are looked up in the result rows later.
                        source.GetField(t.FieldName ?? "", null, false, false).Select();
                    }
                }
            }

            var resultFileds = _analysisFieldsMap.Keys.ToList();

            foreach (var f in resultFileds)
            {
                if (f == AnalysesFields.Invoicable)
                {
                    // The CASE inverts the stored flag: a stored 0 gives 1 and any other value
                    // gives 0, so a stored 0 ends up as true after the conversion further down.
                    qBuilder.AddSelect(
                        $"(CASE WHEN {_analysisFieldsMap[f]} = 0 THEN 1 ELSE 0 END) AS {AnalysesFields.Invoicable.GetTitle()}");
                }
                else if (f == AnalysesFields.Reportable)
                {
                    qBuilder.AddSelect(
                        $"(CASE WHEN {_analysisFieldsMap[f]} = 0 THEN 1 ELSE 0 END) AS {AnalysesFields.Reportable.GetTitle()}");
                }
                else
                {
                    // On Oracle the hold time column is cast to NUMBER(10,0) so it is read back as
                    // an integer.
                    if (IsOracle && f == AnalysesFields.HoldTime)
                    {
                        qBuilder.AddSelect($"CAST(a.{_analysisFieldsMap[f]} AS NUMBER(10,0)) AS {f.GetTitle()}");
                    }
                    else
                    {
                        FirstSource.GetField(_analysisFieldsMap[f], f.GetTitle(), false, false).Select();
                    }
                }
            }

            // This clause must go on the inner builder before its text is captured as the subquery
            // on the next lines.
            await AddAvailableAnalysesCodesClause(qBuilder, dpParams, request?.Filter?.Matrices, false, false);

            var subQuery = $"({qBuilder})";

            // The outer builder reuses dpParams, so the parameters already added still bind in the
            // final SQL.
            qBuilder = new QBuilder(dpParams, IsOracle);
            var src = qBuilder.AddSource(subQuery, "data");
            qBuilder.AddSelect("DISTINCT *");

            if (request?.Filter != null)
            {
                foreach (var (field, filterEntry) in request.Filter.GetFiltersForSpecifiedFields(resultFileds))
                {
                    qBuilder.GetFilter().AddFilterEntry(src.GetField(field.GetTitle(), null, false, false), filterEntry);
                }
            }

            // The sort column is resolved by matching the request's SortField against the enum
            // titles, and it is sorted by that title in the wrapped query.
            EnumUtils.TryGetByTitle(request.SortField, out AnalysesFields enumValue);
            var sortingField = src.GetField(enumValue.GetTitle(), null, false, false);
            if (request.SortOrder == SortOrder.Asc)
            {
                sortingField.Sort("ASC");
            }
            else
            {
                sortingField.Sort(SortOrder.Desc.GetTitle());
            }

            // With the specification joins an analysis spans one row per specification result, so
            // the total and the page are then taken over the grouped analyses below, not rows.
            var pageRows = request.Filter?.UseSpecifications != true || specifications?.Any() != true;

            if (request.IncludeTotal && pageRows)
            {
                qBuilder.WrapTotal();
            }

            if (pageRows)
            {
                qBuilder.WrapPaging();
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var query = qBuilder.ToString();

                // Rows are looked up case-insensitively by "code", so Oracle's upper-cased CODE
                // key also matches.
                var groupBy = "code";

                var rows = (await connection.QueryAsync(query, dpParams)).Select(x =>
                        (JObject) JToken.FromObject(x))
                    .GroupBy(j => j.GetValue(groupBy, StringComparison.OrdinalIgnoreCase)?.ToString())
                    .ToDictionary(x => x.Key, x =>
                    {
                        var list = x.ToList();
                        // Only the first row of a group is kept, and the other rows contribute
                        // just their specification values.
                        var baseRow = list.First();
                        var specs = new JArray();
                        // Without the specification joins, the specification columns are absent,
                        // so isEmpty stays true and no "specifications" property is attached.
                        var isEmpty = true;
                        foreach (var groupRow in list)
                        {
                            var curSpec = new JObject();
                            // Each row of the group yields one entry in "specifications", keyed by
                            // the camel-cased UiDescription and valued by that row's specification
                            // column, found in any case since Oracle returns it upper-cased; of
                            // specifications sharing a description, the later one's value stands.
                            foreach (var spec in specifications)
                            {
                                if (groupRow.GetValue(spec.FieldName, StringComparison.OrdinalIgnoreCase) != null && !String.IsNullOrEmpty(groupRow.GetValue(spec.FieldName, StringComparison.OrdinalIgnoreCase).ToString()))
                                {
                                    isEmpty = false;
                                }

                                curSpec[spec.UiDescription.FirstLetterToLower()] =
                                    groupRow.GetValue(spec.FieldName, StringComparison.OrdinalIgnoreCase);
                            }

                            specs.Add(curSpec);
                        }

                        if (!isEmpty)
                        {
                            baseRow["specifications"] = specs;
                        }

                        foreach (var spec in specifications)
                        {
                            // The raw specification columns are dropped from the top level once
                            // their values have been copied into the array.
                            baseRow.Property(spec.FieldName, StringComparison.OrdinalIgnoreCase)?.Remove();
                        }

                        return baseRow;
                    })
                    .Select(z => z.Value).ToList();

                if (IsOracle)
                {
                    foreach (var row in rows)
                    {
                        foreach (var analysisEnum in resultFileds.Select(x => x.GetTitle()))
                        {
                            // The title-cased key is added only when it is missing and the
                            // upper-cased form exists, and the upper-cased one is then removed.
                            if (!row.ContainsKey(analysisEnum) && row.ContainsKey(analysisEnum.ToUpperInvariant()))
                            {
                                row.Add(analysisEnum, row[analysisEnum.ToUpperInvariant()]);
                                row.Remove(analysisEnum.ToUpperInvariant());
                            }
                        }

                        if (request != null && request.IncludeTotal)
                        {
                            // Oracle returns the total column as TOTAL, and it is renamed here to
                            // the "Total" key used on other databases.
                            row.Add("Total", row["TOTAL"]);
                            row.Remove("TOTAL");
                        }
                    }
                }

                if (!pageRows)
                {
                    // In grouped mode the total is the number of grouped analyses, counted before
                    // the in-memory Skip/Take. For example, 45 groups with Skip 40 and Take 20
                    // return 5 rows, each with Total 45.
                    if (request.IncludeTotal)
                    {
                        rows.ForEach(row => row["Total"] = rows.Count);
                    }

                    rows = rows.Skip(request.Skip).Take(request.Take).ToList();
                }

                foreach (var row in rows)
                {
                    // analysisType is computed from the string value in the column that
                    // AnalysisMapping names for Acode.
                    row.Add("analysisType",
                        row[AnalysisMapping.Map[AnalysisField.Acode].WebName].ToString().ToAnalysisType().GetTitle());
                        
                    foreach (var analysisField in new[] {AnalysesFields.Invoicable, AnalysesFields.Reportable})
                    {
                        if (row.ContainsKey(analysisField.GetTitle()))
                        {
                            var value = row[analysisField.GetTitle()].ToString();
                            // Invoicable and Reportable arrive as the 0/1 produced by the CASE
                            // expressions and are turned into booleans; any value other than "0"
                            // counts as true.
                            row[analysisField.GetTitle()] = value == null ? (bool?) null : value != @"0";
                        }
                    }

                    var createdDate = row[AnalysesFields.ModDate.GetTitle()];
                    if (!(createdDate is null) && createdDate.Type != JTokenType.Null)
                    {
                        // The time zone offset is subtracted and the result is marked UTC. For
                        // example, with TimeZoneInMinutes 120, a stored 10:00 becomes 08:00 UTC.
                        row[AnalysesFields.ModDate.GetTitle()] = DateTime.SpecifyKind(
                            createdDate.ToObject<DateTime>()
                                .AddMinutes(-1 * _applicationContext.ConnectionInfo.TimeZoneInMinutes),
                            DateTimeKind.Utc);
                    }
                }

                return rows;
            }
        }

        public async Task<IEnumerable<SpecMasterModel>> GetSpecTask()
        {
            IEnumerable<SpecMasterModel> response = new List<SpecMasterModel>();
            // The PRIORITY order fixes the order of the specification columns. When two
            // definitions share a description, the one with the higher PRIORITY is written last.
            const string sql = "SELECT * FROM SPECMASTER ORDER BY PRIORITY";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo)) 
            {
                response = await connection.QueryAsync<SpecMasterModel>(sql);
            }

            foreach (var itm in response)
            {
                // Null is treated as empty. The text is split on spaces with empty pieces dropped,
                // each word goes through FirstLetterToUpper, the words are joined, and the result
                // goes through FirstLetterToLower. For example, "min value" splits into "min" and
                // "value" before the words are joined.
                itm.UiDescription = string.Concat((itm.UiDescription ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.FirstLetterToUpper())).FirstLetterToLower();
                // SpecName is normalized the same way, except that each word is lower-cased before
                // FirstLetterToUpper.
                itm.SpecName = string.Concat((itm.SpecName ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.ToLower().FirstLetterToUpper())).FirstLetterToLower();
                // FieldName is the normalized SpecName and UiDescription followed by ViolType's
                // text, and it must match the column names that the specification query returns.
                itm.FieldName = string.Concat(itm.SpecName, itm.UiDescription, itm.ViolType.ToString());
            }

            return response;
        }
    }
}
