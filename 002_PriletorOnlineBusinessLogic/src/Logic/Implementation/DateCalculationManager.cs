/*
 * Fills in contractual and regulatory due dates on samples and their analyses, counting from the
 * collected or the submitted date as each sample's due-date option chooses. CalculateDueDates
 * loads holidays, weekend days and per-analysis hold options once, then walks each sample and its
 * analyses, writing only due-date fields that are not already present. Contractual dates pass
 * through CalculateDateWithHolidaysDelay, which pushes them past non-working days, while
 * regulatory dates are a plain addition of hold minutes. When a sample lacks the base-date field,
 * analyses with an origin are left alone and the rest fall back to the origin sample's base date,
 * if any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.SettingModels;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class DateCalculationManager<TMod, TSmp, TAnl, TRes, TSpec> : IDateCalculationManager<TMod, TSmp, TAnl, TRes, TSpec>
        where TMod : TotalModel<TSmp, TAnl, TRes, TSpec>
        where TSmp : TotalSampleModel<TAnl, TRes, TSpec>
        where TAnl : TotalAnalysisModel<TRes, TSpec>
        where TRes : TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
        private readonly IConfigurationLogic _configurationLogic;
        /// <summary>
        /// Used only to match a sample's analyses against its origin before the per-analysis dates
        /// are computed.
        /// </summary>
        private readonly IEnrichTotalSampleManager<TMod, TSmp, TAnl, TRes, TSpec> _enrichSampleManager;
        /// <summary>
        /// Supplies the per-analysis-code hold minutes (CHoldMins, RHoldMins) used for analysis due
        /// dates.
        /// </summary>
        private readonly IAnalysisQueries _analysisQueries;

        public DateCalculationManager(
            IConfigurationLogic configurationLogic,
            IEnrichTotalSampleManager<TMod, TSmp, TAnl, TRes, TSpec> enrichSampleManager,
            IAnalysisQueries analysisQueries)
        {
            _configurationLogic = configurationLogic;
            _enrichSampleManager = enrichSampleManager;
            _analysisQueries = analysisQueries;
        }

        /// <summary>
        /// Holidays and weekends are loaded once per call and shared by every sample. Samples whose
        /// option is neither Collected nor Submitted are left untouched.
        /// </summary>
        public async Task CalculateDueDates(IEnumerable<TSmp> samples)
        {
            var holidays = (await _configurationLogic.GetHolidays()).Select(h => h.HolidayDate);
            var weekends = await _configurationLogic.GetWeekends();
            // Codes are taken from both the sample's analyses and its origin's analyses, so one
            // query covers every analysis either side may need; null analysis lists add nothing.
            var accessions = samples.SelectMany(s => (s.Analyses?.Select(a => a.AnalysisCode) ?? new List<string>()).Union(s.Origin?.Analyses?.Select(a => (string)a.AnalysisFields[AnalysisMapping.Map[AnalysisField.Acode].QueryAlias]) ?? new List<string>())).Distinct();
            var optionCodes = await _analysisQueries.GetAnalysesDueDateOption(accessions);
            foreach (var sample in samples)
            {
                var sampleOptionModel = sample.DueDateOptionModel;

                // Both flags only choose the base field; both due dates are computed whichever one
                // is set.
                var calculateContractual = sampleOptionModel?.DueDateOption == DueDateOption.Collected;
                var calculateRegulatory = sampleOptionModel?.DueDateOption == DueDateOption.Submitted;

                if (!calculateContractual && !calculateRegulatory)
                    continue;

                var baseField = calculateContractual
                    ? SampleField.Collected
                    : SampleField.Submitted;
                // A missing key and a null value take different paths below: a missing key skips
                // sample-level dates and origin matching, and sends analyses to the origin's base
                // date.
                bool baseDateKeyPresent = sample.SampleFields.ContainsKey(SampleMapping.Map[baseField].QueryAlias);
                var baseDate = sample.SampleFields.TryGetValue<DateTime?>(SampleMapping.Map[baseField].QueryAlias);

                if (baseDateKeyPresent) // if region not allowed, value of field will be null
                {
                    if (baseDate != null)
                    {
                        // check for submitted values
                        if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.DueDate].QueryAlias))
                        {
                            // Existing due dates are never overwritten. Example: collected Friday
                            // 10:00 with 1440 hold minutes and Saturday/Sunday weekends gives
                            // Saturday 10:00, pushed to Monday 10:00.
                            var contractualDueDate = CalculateDateWithHolidaysDelay(baseDate.Value, baseDate.Value.AddMinutes(sample.DueDateOptionModel?.ContractualHoldMinutes ?? 0), holidays, weekends);
                            sample.SampleFields[SampleMapping.Map[SampleField.DueDate].QueryAlias] = contractualDueDate;
                        }
                        if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Rduedate].QueryAlias))
                        {
                            // The regulatory date ignores holidays and weekends, so Friday 10:00
                            // plus 1440 minutes stays Saturday 10:00.
                            var regulatoryDueDate = baseDate.Value.AddMinutes(sample.DueDateOptionModel?.RegulatoryHoldMinutes ?? 0);
                            sample.SampleFields[SampleMapping.Map[SampleField.Rduedate].QueryAlias] = regulatoryDueDate;
                        }
                    }
                    else
                    {
                        // region doesn't support LS values
                        if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.DueDate].QueryAlias))
                        {
                            // Writing null makes the key present, so a later pass over this sample
                            // also leaves it untouched.
                            sample.SampleFields[SampleMapping.Map[SampleField.DueDate].QueryAlias] = null;
                        }
                        if (!sample.SampleFields.ContainsKey(SampleMapping.Map[SampleField.Rduedate].QueryAlias))
                        {
                            sample.SampleFields[SampleMapping.Map[SampleField.Rduedate].QueryAlias] = null;
                        }
                    }
                }

                if (sample.Origin != null && baseDateKeyPresent)
                {
                    // Matching runs before the analysis loop, which reads each analysis's Origin.
                    await _enrichSampleManager.MatchEachOriginalAnalysis(sample);
                }

                // With no origin sample the lookup yields null; this value is used only when the
                // sample lacks the base-date key.
                var baseDateOrigin = TypeUtils.Cast<DateTime?>(sample.Origin?.SampleFields[SampleMapping.Map[baseField].QueryAlias]);
                var baseDateFinal = baseDateKeyPresent ? baseDate : baseDateOrigin;

                foreach (var analysis in sample.Analyses ?? Enumerable.Empty<TAnl>())
                {
                    // An analysis tied to an origin keeps its dates unless the sample carries its
                    // own base-date key.
                    bool dateCalculationNeeded = (analysis.Origin == null) || baseDateKeyPresent;
                    if (dateCalculationNeeded)
                    {
                        if (baseDateFinal.HasValue)
                        {
                            // A code with no option row gets zero hold minutes, so its due dates
                            // equal the base date, with the contractual one shifted only if that
                            // day is non-working.
                            var analysisOption = optionCodes?.FirstOrDefault(opt => opt.ACode == analysis.AnalysisCode);
                            // check for submitted values
                            if (!analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias))
                            {
                                var cDueDate = CalculateDateWithHolidaysDelay(baseDateFinal.Value, baseDateFinal.Value.AddMinutes(analysisOption?.CHoldMins ?? 0), holidays, weekends);
                                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias] = cDueDate;
                            }
                            if (!analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Raduedate].QueryAlias))
                            {
                                var rDueDate = baseDateFinal.Value.AddMinutes(analysisOption?.RHoldMins ?? 0);
                                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Raduedate].QueryAlias] = rDueDate;
                            }
                        }
                        else
                        {
                            // region doesn't support LS values
                            if (!analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias))
                            {
                                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Aduedate].QueryAlias] = null;
                            }
                            if (!analysis.AnalysisFields.ContainsKey(AnalysisMapping.Map[AnalysisField.Raduedate].QueryAlias))
                            {
                                analysis.AnalysisFields[AnalysisMapping.Map[AnalysisField.Raduedate].QueryAlias] = null;
                            }
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Returns dateTime moved forward one working day for every non-working day from baseDate's
        /// day through dateTime's day, keeping dateTime's time of day.
        /// </summary>
        private static DateTime CalculateDateWithHolidaysDelay(DateTime baseDate, DateTime dateTime, IEnumerable<DateTime> holidays, IEnumerable<DayOfWeek> weekends)
        {
            int delay = 0;

            // The do-while always checks baseDate's own day, even when dateTime is the same day;
            // with zero hold minutes on a Saturday, delay becomes 1 and the result is Monday at
            // the same time.
            do
            {
                if ((holidays.Any(x => x.Date == baseDate.Date) || weekends.Any(x => x == baseDate.DayOfWeek)))
                {
                    delay++;
                }

                baseDate = baseDate.AddDays(1);
            }
            while (baseDate.Date <= dateTime.Date);

            // Extension days are stepped one at a time and non-working ones don't reduce delay, so
            // when delay is positive the result lands on a working day.
            while (delay > 0)
            {
                dateTime = dateTime.AddDays(1);

                if (!(holidays.Any(x => x.Date == dateTime.Date) || weekends.Any(x => x == dateTime.DayOfWeek)))
                {
                    delay--;
                }
            }

            return dateTime;
        }
    }
}
