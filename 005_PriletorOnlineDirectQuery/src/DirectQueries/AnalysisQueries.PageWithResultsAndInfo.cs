/*
 * Builds and runs the SQL for two analysis reads: a paged, filtered and sorted list of one
 * sample's analyses with their results, and a single analysis's info record. The paged read fills
 * the placeholders of the `sqlAnalyses` template with filter fragments and an ORDER BY clause,
 * then converts the text to Oracle syntax when `IsOracle` is set. It binds values through one
 * Dapper `DynamicParameters` and maps rows through `AnalysisConverter`. The info read assembles
 * its SELECT with `QBuilder` and returns the first row as a case-insensitive dictionary. Both open
 * their own connection from `_connectionFactory` and bind the current user's id as `@UserId`.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.Filters.SampleLogin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Запросы хранимых процедур сущности Анализы.
    /// </summary>
    public partial class AnalysisQueries : IAnalysisQueries
    {
        /// <summary>
        /// Only reorders the arguments into the order `GetWithResultAsync` expects.
        /// </summary>
        public Task<PageResponse<AnalysisModel>> GetPageBySampleId(string sampleId, int skip, int take, AnalysisFilter filter, string sortField, SortOrder sortOrder)
            => GetWithResultAsync(filter, sortField, sortOrder, sampleId, skip, take);

        /// <summary>
        /// Выполняет получение анализов с результатами.
        /// </summary>
        /// <param name="filter">Параметры фильтра.</param>
        /// <param name="sortOrder">Порядок сортировки.</param>
        /// <param name="sortField">Поле для сортировки.</param>
        /// <param name="sampleId">Id пробы.</param>
        /// <param name="skip">Количество записей, которые необходимо пропустить.</param>
        /// <param name="take">Количество записей, которые необходимо получить.</param>
        public async Task<PageResponse<AnalysisModel>> GetWithResultAsync(AnalysisFilter filter, string sortField, SortOrder sortOrder, string sampleId, int skip, int take)
        {
            // A null or unknown title falls back to `Anum`. `Anum` has no case in the switch
            // below, so it reaches the default branch, and ascending order yields "A.ANUM ASC ,
            // A.ANUM ASC".
            if (!EnumUtils.TryGetByTitle<AnalysisSortFields>(sortField, out AnalysisSortFields sortFieldEnum))
                sortFieldEnum = AnalysisSortFields.Anum;

            // The `using` block disposes the connection even if the query throws before the
            // explicit `Close`.
            using (var conn = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                conn.Open();

                // Each fragment begins with "AND " and ends with a space, so fragments can be
                // concatenated in any order and an empty builder adds nothing to the template.
                var filterBuilder = new StringBuilder();
                // Both result strings stay empty unless a Result filter is given, so their
                // placeholders are then replaced by nothing.
                var filterByResultString = String.Empty;
                var filterByNTResultString = String.Empty;

                // создаем динамическую коллекцию параметров запроса
                // используем ее потому, что иначе возникает ошибка от провайдера БД о некорректном значении параметров SP
                var parameters = new DynamicParameters();

                if (filter != null)
                {
                    if (!string.IsNullOrEmpty(filter.Code))
                    {
                        // `QueryUtils.Like` receives the shared parameter collection and returns
                        // the condition text, which is prefixed here with AND.
                        filterBuilder.Append("AND " + QueryUtils.Like(parameters, "@ACODE", "A.ACODE", filter.Code, IsOracle) + " ");
                    }

                    if (filter.Codes != null && filter.Codes.Any())
                    {
                        // A name not yet used in `parameters` is chosen. The whole list is bound
                        // as one value, which Dapper expands into an IN list for "IN @name".
                        var paramName = QueryUtils.GetVacantParamName(parameters, "aCodes", filter.Codes, IsOracle);
                        parameters.Add(paramName, filter.Codes);

                        filterBuilder.Append($"AND A.ACODE IN {paramName} ");
                    }

                    if (!string.IsNullOrEmpty(filter.Name))
                    {
                        filterBuilder.Append("AND " + QueryUtils.Like(parameters, "@ANAME", "AL.ANAME", filter.Name, IsOracle) + " ");
                    }

                    if (!string.IsNullOrEmpty(filter.RltSource))
                    {
                        filterBuilder.Append("AND " + QueryUtils.Like(parameters, "@RLTSOURCE", "A.RLTSOURCE", filter.RltSource, IsOracle) + " ");
                    }

                    // Lower and upper bounds are independent and inclusive, and either may be
                    // missing. For example, a From of 10 with no To adds only "A.APRICE >=
                    // @APRICEFROM" with the value 10.
                    if (filter.Price != null)
                    {
                        if (filter.Price.From.HasValue)
                        {
                            filterBuilder.Append("AND A.APRICE >= @APRICEFROM ");
                            parameters.Add("@APRICEFROM", filter.Price.From);
                        }

                        if (filter.Price.To.HasValue)
                        {
                            filterBuilder.Append("AND A.APRICE <= @APRICETO ");
                            parameters.Add("@APRICETO", filter.Price.To);
                        }
                    }

                    // Same independent, inclusive From/To pattern as price, applied to the start
                    // date column.
                    if (filter.StartDate != null)
                    {
                        if (filter.StartDate.From.HasValue)
                        {
                            filterBuilder.Append("AND A.ASDATE >= @AASDATEFROM ");
                            parameters.Add("@AASDATEFROM", filter.StartDate.From);
                        }

                        if (filter.StartDate.To.HasValue)
                        {
                            filterBuilder.Append("AND A.ASDATE <= @AASDATETO ");
                            parameters.Add("@AASDATETO", filter.StartDate.To);
                        }
                    }

                    // Same From/To pattern again, applied to the end date column.
                    if (filter.EndDate != null)
                    {
                        if (filter.EndDate.From.HasValue)
                        {
                            filterBuilder.Append("AND A.AEDATE >= @AAEDATEFROM ");
                            parameters.Add("@AAEDATEFROM", filter.EndDate.From);
                        }
                        if (filter.EndDate.To.HasValue)
                        {
                            filterBuilder.Append("AND A.AEDATE <= @AAEDATETO ");
                            parameters.Add("@AAEDATETO", filter.EndDate.To);
                        }
                    }

                    if (!string.IsNullOrEmpty(filter.Result))
                    {
                        // The same text is matched against ordinary results, limited to `REPLNUM`
                        // 0, and against the narrative result text. Oracle reads that text through
                        // `GETLONG`, while other databases compare only its first 255 characters.
                        filterByResultString = "WHERE " + QueryUtils.Like(parameters, "@RESULT", "R.RESULT", filter.Result, IsOracle) + " AND R.REPLNUM = 0 ";
                        filterByNTResultString = IsOracle
                            ? "WHERE " + QueryUtils.Like(parameters, "@NTRESULT", "GETLONG('NTRLTS', 'NTRESULT', ROWID)", filter.Result, IsOracle) + " "
                            : "WHERE " + QueryUtils.Like(parameters, "@NTRESULT", "SUBSTRING(NT.NTRESULT, 1, 255)", filter.Result, IsOracle) + " ";
                        // Keeps only analyses whose `RRES` row matched, so the result conditions
                        // above narrow the main list.
                        filterBuilder.Append("AND RRES.RACODE IS NOT NULL ");
                    }

                    if (!string.IsNullOrEmpty(filter.Analyst))
                    {
                        filterBuilder.Append("AND " + QueryUtils.Like(parameters, "@ANALYST", "A.ANALYST", filter.Analyst, IsOracle) + " ");
                    }

                    // Null leaves replicates unfiltered. True or false keeps rows with or without
                    // a matching `rRepl` row.
                    if (filter.HasReplicates.HasValue)
                    {
                        if (filter.HasReplicates.Value)
                        {
                            filterBuilder.Append("AND rRepl.SAMPNO IS NOT NULL ");
                        }
                        else
                        {
                            filterBuilder.Append("AND rRepl.SAMPNO IS NULL ");
                        }
                    }

                    if (filter.Status.HasValue)
                    {
                        filterBuilder.Append("AND A.ASTATUS = @ASTATUS ");
                        parameters.Add("@ASTATUS", filter.Status);
                    }
                }

                // Builds the ORDER BY text. The switch picks the primary column, and the block
                // after it appends the direction plus an `A.ANUM` tie-breaker in that same
                // direction.
                var orderSb = new StringBuilder();
                switch (sortFieldEnum)
                {
                    case AnalysisSortFields.Code:
                        orderSb.Append("A.ACODE");
                        break;

                    case AnalysisSortFields.Name:
                        orderSb.Append("AL.ANAME");
                        break;

                    case AnalysisSortFields.RltSource:
                        orderSb.Append("A.RLTSOURCE");
                        break;

                    case AnalysisSortFields.Price:
                        orderSb.Append("A.APRICE");
                        break;

                    case AnalysisSortFields.StartDate:
                        // Start dates earlier than `@MinValidDate` sort as NULL rather than by
                        // their stored value. The parameter is bound later, whatever the sort
                        // field.
                        orderSb.Append("CASE WHEN A.ASDATE < @MinValidDate THEN NULL ELSE A.ASDATE END");
                        break;

                    case AnalysisSortFields.EndDate:
                        orderSb.Append("CASE WHEN A.AEDATE < @MinValidDate THEN NULL ELSE A.AEDATE END");
                        break;

                    case AnalysisSortFields.Result:
                        if (sortOrder == SortOrder.Desc)
                        {
                            // Rows with no sort rank whose code starts with '$' rank as 2. The
                            // direction written here covers only the CASE, and the common suffix
                            // later applies it to `RRES.RRESULT` too. For example, Desc gives
                            // "CASE … END DESC , RRES.RRESULT DESC , A.ANUM DESC".
                            orderSb.Append("CASE WHEN RRES.RSORT IS NULL AND A.ACODE LIKE '$%' THEN 2 ELSE RRES.RSORT END DESC , RRES.RRESULT");
                        }
                        else
                        {
                            orderSb.Append("CASE WHEN RRES.RSORT IS NULL AND A.ACODE LIKE '$%' THEN 2 ELSE RRES.RSORT END ASC , RRES.RRESULT");
                        }
                        break;

                    case AnalysisSortFields.Analyst:
                        orderSb.Append("A.ANALYST");
                        break;

                    case AnalysisSortFields.Status:
                        orderSb.Append("A.ASTATUS");
                        break;

                    case AnalysisSortFields.HasReplicates:
                        orderSb.Append("rRepl.SAMPNO");
                        break;

                    default:
                        orderSb.Append("A.ANUM");
                        break;
                }
                // The direction attaches to the last column appended above. The `A.ANUM`
                // tie-breaker gives rows with equal keys a fixed order between pages.
                if (sortOrder == SortOrder.Desc)
                {
                    orderSb.Append(" DESC , A.ANUM DESC ");
                }
                else
                {
                    orderSb.Append(" ASC , A.ANUM ASC ");
                }

                // `<ntResultText>` gets the same per-database expression that the narrative filter
                // uses.
                var sql = sqlAnalyses.Replace("<filterString>", filterBuilder.ToString())
                    .Replace("<ntResultText>", IsOracle ? "GETLONG('NTRLTS', 'NTRESULT', ROWID)" : "SUBSTRING(NT.NTRESULT, 1, 255)")
                    .Replace("<filterByResultString>", filterByResultString)
                    .Replace("<filterByNTResultString>", filterByNTResultString)
                    .Replace("<orderByString>", orderSb.ToString());

                // Conversion runs after every placeholder is filled, so the injected fragments are
                // converted too.
                if (this.IsOracle)
                {
                    sql = QueryUtils.ConvertToOracle(sql);
                }

                // These are added after the filter parameters. `skip` and `take` become `@Offset`
                // and `@Limit` unchanged.
                parameters.Add("@MinValidDate", ConfigurationConstants.MinValidDate);
                parameters.Add("@SampleId", sampleId);
                parameters.Add("@UserId", _applicationContext.UserId);
                parameters.Add("@Offset", skip);
                parameters.Add("@Limit", take);

                // выполняем запрос
                var queryResult = (await conn.QueryAsync<AnalysisWithResultsModel>(sql, parameters)).ToList();

                // The flat query rows are handed to the converter, which builds the page items.
                var result = AnalysisConverter.ToAnalysisModel(queryResult);

                conn.Close();

                // The total is read from the first raw row's `Total` field. When the converted
                // list is empty, the total is reported as 0.
                return new PageResponse<AnalysisModel>(skip, take, false)
                {
                    TotalCount = result.Count > 0
                        ? queryResult[0].Total
                        : 0,
                    PageItems = result
                };
            }
        }

        /// <summary>
        /// Получить информацию об анализе.
        /// </summary>
        /// <param name="addFields">Коллекция дополнительных полей.</param>
        /// <param name="analysisId">Идентификатор анализа.</param>
        /// <param name="sampleId">Идентификатор пробы.</param>
        public async Task<IDictionary<string, object>> GetInfoAsync(IEnumerable<string> addFields, string analysisId, string sampleId)
        {
            // A null field list is treated as empty, so the loop and the `Contains` checks below
            // work unchanged.
            if (addFields == null)
            {
                addFields = new string[] { };
            }

            // создаем динамическую коллекцию параметров запроса
            // используем ее потому, что иначе возникает ошибка от провайдера БД о некорректном значении параметров SP 
            var parameters = new DynamicParameters();

            // The builder writes its own parameters into the same collection that later receives
            // `@UserId`.
            var qBuilder = new QBuilder(parameters, IsOracle);

            // Yields 1 when the `SYSMGR` option row holds -1, and 0 otherwise.
            qBuilder.AddSelect($"(SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ALLOW_RAW_RESULT_MANUAL_ENTRY') AS AllowRawResultManualEntry");

            var analysis = qBuilder.AddSource("ANALYSIS", "a");

            // Left join, so an analysis is still returned when it has no `ANL_LIST` entry.
            var analyslist = qBuilder.AddSource(QJoin.Left, "ANL_LIST", "al", "a.ACODE = al.ACODE");
            analyslist.GetField("REPALL").Select();
			analyslist.GetField("ADDCOMPS").Select();


            var sample = qBuilder.AddSource(QJoin.Left, "SAMPLE", "s", "a.SAMPNO = s.SAMPNO");
            sample.GetField("LOCCODE").Select();

            // если анализ типа "Nontarget analyte"
            if (analysisId.ToAnalysisType() == AnalysisType.Narrative)
            {
                // Narrative analyses look for rows in `NTRLTS` and others in `RESULT`. Grouping by
                // `SAMPNO` and `ACODE` gives at most one row per analysis, so the join cannot
                // duplicate it.
                qBuilder.AddSource(QJoin.Left, "(SELECT SAMPNO, ACODE FROM NTRLTS R GROUP BY SAMPNO, ACODE)", "r", "r.SAMPNO = a.SAMPNO AND r.ACODE = a.ACODE");
            }
            else
            {
                qBuilder.AddSource(QJoin.Left, "(SELECT SAMPNO, ACODE FROM RESULT R GROUP BY SAMPNO, ACODE)", "r", "r.SAMPNO = a.SAMPNO AND r.ACODE = a.ACODE");
            }

            // 1 when the grouped subquery found any result row for this analysis, 0 otherwise.
            qBuilder.AddSelect("CASE WHEN r.SAMPNO IS NULL THEN 0 ELSE 1 END AS ResultExists");

            // Titles that don't parse as an editable field are skipped without error.
            foreach (var nextAddField in addFields)
            {
                if (EnumUtils.TryGetByTitle<AnalysisEditableField>(nextAddField, out AnalysisEditableField addField))
                {
                    if (addField == AnalysisEditableField.Comment)
                    {
                        // Matches comments whose `OBJID` is `SAMPNO` + "_|_" + `ACODE`. The
                        // backslash escapes the underscores, which LIKE would otherwise treat as
                        // wildcards. For example, sample S1 and code A2 match only the literal
                        // "S1_|_A2".
                        var userComment = qBuilder.AddSource(QJoin.Left, "LABOBJCOMMENTS", "c", "c.OBJTYPE = 'SAMP_ANALYSIS' AND c.OBJID LIKE CONCAT(CONCAT(s.SAMPNO, '\\_|\\_'), a.ACODE) ESCAPE '\\'");
                        userComment.GetField(addField.GetTitle2(), $"\"{addField.GetTitle()}\"").Select();
                    }
                    else
                    {
                        // Reads the column named by the second title and aliases it with the first
                        // title.
                        analysis.GetField(addField.GetTitle2(), addField.GetTitle()).Select();
                    }
                }
            }

            // дата модификации
            analysis.GetField("AMODDATE").Select();
            // Each date is added only when the caller did not already request it, which avoids
            // selecting the same alias twice.
            if (!addFields.Contains(AnalysisEditableField.StartDate.GetTitle()))
            {
                analysis.GetField(AnalysisEditableField.StartDate.GetTitle2(), AnalysisEditableField.StartDate.GetTitle()).Select();
            }
            if (!addFields.Contains(AnalysisEditableField.EndDate.GetTitle()))
            {
                analysis.GetField(AnalysisEditableField.EndDate.GetTitle2(), AnalysisEditableField.EndDate.GetTitle()).Select();
            }
            if (!addFields.Contains(AnalysisEditableField.DueDate.GetTitle()))
            {
                analysis.GetField(AnalysisEditableField.DueDate.GetTitle2(), AnalysisEditableField.DueDate.GetTitle()).Select();
            }
            analysis.GetField("ASTATUS").Select();
            analysis.GetField("AVALUSER").Select();
            analysis.GetField("AVALDATE").Select();

            // Limits the read to one sample and analysis code, and adds the ownership condition
            // built around `@UserId`.
            qBuilder.GetFilter().AddEqual(analysis.GetField("SAMPNO"), sampleId);
            qBuilder.GetFilter().AddEqual(analysis.GetField("ACODE"), analysisId);
            qBuilder.GetFilter().AddExpression(OwnershipsQGen.GetAnlOwnSql("a", "@UserId"));

            parameters.Add("@UserId", _applicationContext.UserId);

            var sql = qBuilder.ToString();
            sql = IsOracle ? QueryUtils.ConvertToOracle(sql) : sql;

            using (var conn = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                conn.Open();
                // Rows come back as dynamic objects, and only the first is used.
                var objects = await conn.QueryAsync(sql, parameters);

                // The first row is normalized with the connection's time-zone offset in minutes,
                // and the null check below covers the case where no dictionary results.
                var result = ((IDictionary<string, object>)objects.FirstOrDefault()).Normalize(_applicationContext.ConnectionInfo.TimeZoneInMinutes);
                if (result == null)
                {
                    return null;
                }

                // Copies into a case-insensitive dictionary, so the date adjustments and callers
                // can find keys regardless of the alias case the database returns.
                result = new Dictionary<string, object>(result, StringComparer.InvariantCultureIgnoreCase);
                AlignDate(result, AnalysisEditableField.StartDate.GetTitle());
                AlignDate(result, AnalysisEditableField.EndDate.GetTitle());

                // On the early null return, the `using` block still disposes the connection.
                conn.Close();
                return result;
            }
        }
    }
}
