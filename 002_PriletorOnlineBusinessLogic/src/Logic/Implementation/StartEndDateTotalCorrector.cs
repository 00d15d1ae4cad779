/*
 * Fills in missing start dates, end dates and analyst names on analyses and their results.
 * CorrectAnalysesStartEndDates first fixes each analysis's own fields, taking the new or existing
 * path by IsNew. It then pushes dates down to results: a multi-component analysis gets per-result
 * defaults, and any other type has its analysis dates copied onto every result. Presence is judged
 * by whether a key exists, so a key holding null counts as present.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using static Priletor.Online.Common.Utils.TypeUtils;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class StartEndDateTotalCorrector<TAnl, TRes, TSpec> : IStartEndDateCorrector<TAnl, TRes, TSpec>
        where TAnl : TotalAnalysisModel<TRes, TSpec>, new()
        where TRes : TotalResultModel<TSpec>, new()
        where TSpec : TotalSpecModel
    {
        protected readonly IApplicationContext _applicationContext;

        /// <summary>
        /// Read once when the instance is built, so every analysis and result handled by one
        /// instance gets the same timestamp; a long-lived instance keeps stamping its creation
        /// time.
        /// </summary>
        public DateTime DateTimeNow { get; } = DateTime.UtcNow;

        public StartEndDateTotalCorrector(IApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public virtual void CorrectAnalysesStartEndDates(IEnumerable<TAnl> analyses)
        {
            foreach (var analysis in analyses)
            {
                if (analysis.IsNew)
                {
                    FillStartAndEndDatesAndAnalystForNewAnalysis(analysis);
                }
                else
                {
                    FillStartAndEndDatesAndAnalystForExistingAnalysis(analysis);
                }

                // Runs after the analysis-level step because the copy to results reads start and
                // end fields that step may just have written.
                if (analysis.AnalysisType == AnalysisType.MultiComponent)
                {
                    FillStartAndEndDatesForMultiComponentResults(analysis);
                }
                else
                {
                    FillStartAndEndDatesForAnalysisResults(analysis);
                }
            }
        }

        #region Private methods

        private void FillStartAndEndDatesAndAnalystForNewAnalysis(TAnl analysis)
        {
            // A new analysis with no results gets neither analyst nor dates; this also keeps
            // First() below from being called on an empty sequence.
            if (!analysis.Results.Any())
            {
                return;
            }

            // The analyst defaults to the current user only when the field is absent and the first
            // result was not added automatically from a default.
            if (!analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias)
                && !analysis.Results.First().AutomaticallyAddedFromDefault)
            {
                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias] = _applicationContext.UserName;
            }

            bool analysisStartDateExists = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias);
            bool analysisEndDateExists = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias);

            var analysisStartDate = analysis.AnalysisFields.TryGetValue<DateTime?>(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias);
            var analysisEndDate = analysis.AnalysisFields.TryGetValue<DateTime?>(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias);

            // Only the missing side is filled, keeping start at or before both end and now: with
            // end yesterday, start becomes yesterday; with end tomorrow or null, start becomes
            // now. A past or null start gives end now, and a future start gives end equal to
            // start. Both keys present means no change.
            if (!analysisStartDateExists && analysisEndDateExists)
            {
                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias] = (analysisEndDate is null || analysisEndDate > DateTimeNow) ? DateTimeNow : analysisEndDate;
            }
            else if (analysisStartDateExists && !analysisEndDateExists)
            {
                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias] =
                    (analysisStartDate is null || analysisStartDate < DateTimeNow) ? DateTimeNow : analysisStartDate;
            }
            else if (!analysisStartDateExists && !analysisEndDateExists)
            {          
                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias] = DateTimeNow;
                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias] = DateTimeNow;
            }
        }

        private void FillStartAndEndDatesAndAnalystForExistingAnalysis(TAnl analysis)
        {
            bool analysisStartDateExists = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias);
            bool analysisEndDateExists = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias);
            bool analystExists = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias);
            var originAnalysisHasNoResults = !analysis.Origin.Results.Any();
            // A result counts as filled when any of its field values is non-null and not an empty
            // string, so 0 counts but "" does not; null Results, null results or null ResultFields
            // give false.
            var resultsFilled = (analysis.Results?.Any(x => x?.ResultFields?.Values.Any(v => v != null && (v.GetType() != typeof(string) || !string.IsNullOrEmpty((string)v))) ?? false)) ?? false;

            // Defaults apply only when the stored origin had no results and the edit now supplies
            // filled ones; any other existing analysis is left as is.
            if (originAnalysisHasNoResults && resultsFilled)
            {
                var analysisStartDate = !analysisStartDateExists ? null : Cast<DateTime?>(analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias]);
                var analysisEndDate = !analysisEndDateExists ? null : Cast<DateTime?>(analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias]);
                var originStartDate = Cast<DateTime?>(analysis.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias]);
                var originEndtDate = Cast<DateTime?>(analysis.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias]);

                if (!originStartDate.HasDate() && !analysisStartDateExists)
                {
                    if (!analysisEndDateExists || analysisEndDate.HasDate())
                    {
                        // Start is the earlier of now and the end, taking the edited end, else the
                        // origin end, else MaxValue so that now wins; e.g. now 10:00 and end 08:00
                        // give start 08:00. Rebuilding from ticks marks the value as UTC whatever
                        // its source kind.
                        var newStartDate = new DateTime(Math.Min(DateTimeNow.Ticks, (analysisEndDateExists ? analysisEndDate.Value : originEndtDate.HasDate() ? originEndtDate.Value : DateTime.MaxValue).Ticks), DateTimeKind.Utc);
                        analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias] = newStartDate;
                    }
                }


                if (!originEndtDate.HasDate() && !analysisEndDateExists)
                {
                    if (!analysisStartDateExists || analysisStartDate.HasDate())
                    {
                        // Mirror of the start rule: end is the later of now and the start, with
                        // MinValue as fallback. It uses the start read before the block above, so
                        // a start just filled in there does not feed this calculation.
                        var newEndDate = new DateTime(Math.Max(DateTimeNow.Ticks, (analysisStartDateExists ? analysisStartDate.Value : originStartDate.HasDate() ? originStartDate.Value : DateTime.MinValue).Ticks), DateTimeKind.Utc);
                        analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias] = newEndDate;
                    }
                }

                // The analyst becomes the current user only when the origin's analyst is null or
                // empty text and the edit does not supply the field.
                if (string.IsNullOrEmpty(analysis.Origin.AnalysisFields[AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias]?.ToString()) && !analystExists)
                {
                    analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Analyst].QueryAlias] = _applicationContext.UserName;
                }
            }
        }

        private void FillStartAndEndDatesForAnalysisResults(TAnl analysis)
        {
            bool analysisStartDateExists = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias);
            bool analysisEndDateExists = analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias);

            // If the edit touches neither date, results are untouched; otherwise the missing side
            // falls back to the origin's value, or null without an Origin, and both dates
            // overwrite those on every result.
            if (analysisStartDateExists || analysisEndDateExists)
            {
                var startDate = !analysisStartDateExists ? analysis.Origin?.AnalysisFields.TryGetValue<DateTime?>(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias) : analysis.AnalysisFields.TryGetValue<DateTime?>(AnalysisMapping.Map[AnalysisField.StartDate].QueryAlias);
                var endDate = !analysisEndDateExists ? analysis.Origin?.AnalysisFields.TryGetValue<DateTime?>(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias) : analysis.AnalysisFields.TryGetValue<DateTime?>(AnalysisMapping.Map[AnalysisField.EndDate].QueryAlias);

                foreach (var result in analysis.Results)
                {
                    result.ResultFields[ResultMapping.Map[ResultField.StartDate].QueryAlias] = startDate;
                    result.ResultFields[ResultMapping.Map[ResultField.EndDate].QueryAlias] = endDate;
                }
            }
        }

        private void FillStartAndEndDatesForMultiComponentResults(TAnl analysis)
        {
            foreach (var result in analysis.Results)
            {
                // Only results without an Origin receive defaults, by the same missing-side rules
                // as a new analysis; results with an Origin keep their dates as given.
                if (result.Origin == null)
                {
                    var resultStartDateExists = result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.StartDate].QueryAlias);
                    var resultEndDateExists = result.ResultFields.ContainsKey(ResultMapping.Map[ResultField.EndDate].QueryAlias);

                    var resultStartDate = result.ResultFields.TryGetValue<DateTime?>(ResultMapping.Map[ResultField.StartDate].QueryAlias);
                    var resultEndDate = result.ResultFields.TryGetValue<DateTime?>(ResultMapping.Map[ResultField.EndDate].QueryAlias);

                    if (!resultStartDateExists && resultEndDateExists)
                    {
                        result.ResultFields[ResultMapping.Map[ResultField.StartDate].QueryAlias] = (resultEndDate is null || resultEndDate > DateTimeNow) ? DateTimeNow : resultEndDate;
                    }
                    else if (resultStartDateExists && !resultEndDateExists)
                    {
                        result.ResultFields[ResultMapping.Map[ResultField.EndDate].QueryAlias] = (resultStartDate is null || resultStartDate < DateTimeNow) ? DateTimeNow : resultStartDate;
                    }
                    else if (!resultStartDateExists && !resultEndDateExists)
                    {
                        result.ResultFields[ResultMapping.Map[ResultField.StartDate].QueryAlias] = DateTimeNow;
                        result.ResultFields[ResultMapping.Map[ResultField.EndDate].QueryAlias] = DateTimeNow;
                    }
                }
            }
        }
        #endregion
    }
}
