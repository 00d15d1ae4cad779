/*
 * Recomputes the contractual and regulatory due dates of one sample and of each of its analyses,
 * then writes them back with a modification stamp. RecalculateSampleDueDates loads the sample, its
 * location's due-date option, the holiday list and the weekend days, then picks a base date from
 * the sample's collection or submission date. CalcDueDate shifts that base by the contractual hold
 * and hands it to DueDateEngine for holiday and weekend handling. CalcRDueDate adds the regulatory
 * hold with no calendar adjustment. Every old and new value is handed to the audit trail manager
 * before the rows are saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CalroTec.DataAccess;
using CalroTec.Models;
using CalroTec.Constants;
using CalroTec.Exceptions;
using Dapper;
using CalroTec.Utils;
using CalroTec.Utils.Enums;
using CalroTec.Utils.Mappings;
using Serilog;

namespace CalroTec.Logic
{
    class DateCalculationManager
    {
        /// <summary>
        /// Built once in the constructor; every query object in RecalculateSampleDueDates is
        /// created from it.
        /// </summary>
        private readonly ConnectionInfo _connectionInfo;

        /// <summary>
        /// Used only to pick the database-specific current-time expression for the modification
        /// date columns.
        /// </summary>
        private readonly bool _isOracle;

        private readonly string _userName;

        /// <summary>
        /// Receives old/new pairs for the sample fields and hands out the per-analysis logs through
        /// GetLog.
        /// </summary>
        private readonly AuditTrailManager _atSampleLog;

        public DateCalculationManager(string connectionString, bool isOracle, string userName, AuditTrailManager auditTrailManager)
        {
            _connectionInfo = new ConnectionInfo(connectionString, isOracle);
            _isOracle = isOracle;
            _userName = userName;
            _atSampleLog = auditTrailManager;
        }

        public void RecalculateSampleDueDates(string sampno)
        {
            SampleQueries samQuery = new SampleQueries(_connectionInfo);
            var sample = samQuery.GetSampleBySampno(sampno);
            // A missing sample is an error, while a missing location option below only logs a
            // warning and returns with nothing saved.
            if (sample == null)
                throw new CalroTecItemNotFoundException("Sample not found.");

            LocListQueries locListQuery = new LocListQueries(_connectionInfo);
            var locDueDateoption = locListQuery.GetDueDateOptionByLocationCodes(sample.LocCode);

            if (locDueDateoption == null)
            {
                Log.Warning("Location not found");
                return;
            }
            HolidaysQueries holidaysQueries = new HolidaysQueries(_connectionInfo);
            var holidays = holidaysQueries.GetHolidays();
            WorkingDayTimeQueries workingDayQuery = new WorkingDayTimeQueries(_connectionInfo);
            var workingdaysOff = workingDayQuery.GetWeekends();
            DateTime? baseDate = null;

            WFEntityColumnModelComparer comparer = new WFEntityColumnModelComparer();
            // Collects the sample column values that are written in the single SaveSampleChanges
            // call at the end; keys are compared with WFEntityColumnModelComparer.
            var dictToSave = new Dictionary<WFEntityColumnModel, object>(comparer);

            //Calculate sample Dates
            switch (locDueDateoption.DueDateOption)
            {
                case DueDateOption.Collected:
                    baseDate = GetSampleColDate(sample);
                    break;
                case DueDateOption.Submitted:
                    baseDate = GetSampleSubDate(sample);
                    break;
                // Any other option returns before any analysis or sample row is written.
                default:
                    Log.Warning($"Wrong Due Date option = {locDueDateoption.DueDateOption}");
                    return;
            }

            // A null base date, meaning no usable collection or submission date, yields a null due
            // date, which is still audited and written.
            var dueDate = CalcDueDate(baseDate, locDueDateoption, holidays, workingdaysOff);

            dictToSave[WFEntityMappings.MapSampleFields[SampleFields.DueDate]] = dueDate;

            _atSampleLog.AddBoth(
                AuditTrailProperties.SamplePropertyNames[SampleFields.DueDate],
                sample.DueDate,
                dueDate);

            var rDueDate = CalcRDueDate(baseDate, locDueDateoption);

            //rdue date
            dictToSave[WFEntityMappings.MapSampleFields[SampleFields.RDueDate]] = rDueDate;

            _atSampleLog.AddBoth(
                AuditTrailProperties.SamplePropertyNames[SampleFields.RDueDate],
                sample.RDueDate,
                rDueDate);


            //Calculate analyses dates
            AnalysisQueries anlQuery = new AnalysisQueries(_connectionInfo);
            var analyses = anlQuery.GetAnalysesBySampno(sampno);
            if (analyses != null && analyses.Any())
            {
                var acodes = analyses.Select(a => a.ACode);
                AnlListQueries anlListQueries = new AnlListQueries(_connectionInfo);
                var anlDueDateOption = anlListQueries.GetAnalysesDueDateOption(acodes);

                foreach (var analysis in analyses)
                {
                    // An analysis with no configured option gets an empty option carrying only its
                    // code, so its holds fall back to the model's defaults, and a null hold counts
                    // as 0 minutes.
                    var analysisDueDateOption = anlDueDateOption.FirstOrDefault(o => o.AnalysisCode == analysis.ACode);
                    if(analysisDueDateOption == null)
                    {
                        analysisDueDateOption = new AnalysisDueDateOptionModel();
                        analysisDueDateOption.AnalysisCode = analysis.ACode;
                    }

                    var analysisDictToSave = new Dictionary<WFEntityColumnModel, object>(comparer);

                    var analysisLog = _atSampleLog.GetLog(WFEntityType.SampleAnalysis, $"{sampno}|{analysis.ACode}", false);
                    // Analyses reuse the sample's base date; only the hold minutes come from the
                    // analysis option.
                    var analysisDueDate = CalcDueDate(baseDate, analysisDueDateOption, holidays, workingdaysOff);

                    analysisDictToSave[new WFEntityColumnModel { Name = "ADUEDATE", DbType = DbType.DateTime }] = analysisDueDate;
                    analysisLog.AddBoth(
                        $"AH_{analysis.ACode}_ADUD",
                        analysis.ADueDate,
                        analysisDueDate);

                    var analysisRDueDate = CalcRDueDate(baseDate, analysisDueDateOption);

                    analysisDictToSave[new WFEntityColumnModel { Name = "RADUEDATE", DbType = DbType.DateTime }] = analysisRDueDate;
                    analysisLog.AddBoth(
                        "Analysis Regulatory Due Date",
                        analysis.RADueDate,
                        analysisRDueDate);

                    analysisDictToSave[new WFEntityColumnModel { Name = "AMODDATE", DbType = DbType.DateTime }] = SqlExpressionValue.GetNow(_isOracle);
                    analysisDictToSave[new WFEntityColumnModel { Name = "AMODUSER", DbType = DbType.String }] = _userName;

                    // Each analysis row is saved separately inside the loop, before the sample row
                    // below.
                    anlQuery.SaveAnalysisChanges(sampno, analysis.ACode, analysisDictToSave);
                }
            }


            // The sample's modification stamp is set last, alongside both due dates gathered
            // above.
            dictToSave[WFEntityMappings.MapSampleFields[SampleFields.ModDate]] = SqlExpressionValue.GetNow(_isOracle);
            dictToSave[WFEntityMappings.MapSampleFields[SampleFields.ModUser]] = _userName;
            samQuery.SaveSampleChanges(sampno, dictToSave);
        }

        private DateTime? GetSampleColDate(SampleModel sample)
        {
            // Dates at or before WorkflowDates.LegacyDefaultDate count as unset, so such a sample
            // gets null due dates.
            if (sample.ColDate != null && sample.ColDate > WorkflowDates.LegacyDefaultDate)
                return sample.ColDate.Value;

            return null;
        }

        private DateTime? GetSampleSubDate(SampleModel sample)
        {
            if (sample.SubDate != null && sample.SubDate > WorkflowDates.LegacyDefaultDate)
                return sample.SubDate.Value;

            return null;
        }

        /// <summary>
        /// Example: base Monday 10:00 with ContractualHoldMinutes 2880 gives the candidate
        /// Wednesday 10:00, which DueDateEngine receives together with the base, the holidays and
        /// the weekend days.
        /// </summary>
        private DateTime? CalcDueDate(DateTime? baseDate, DueDateOptionModel option,
            IEnumerable<DateTime> holidays, IEnumerable<DayOfWeek> weekends)
        {
            if (baseDate.HasValue)
            {
                var dueDateToCheck = baseDate.Value.AddMinutes(option.ContractualHoldMinutes ?? 0);
                var dueDate = DueDateEngine.CalculateDateWithHolidaysDelay(baseDate.Value, dueDateToCheck,
                    holidays, weekends);
                return dueDate;
            }
            else
                return null;
        }

        /// <summary>
        /// Plain addition with no holiday or weekend handling: base 08:00 with
        /// RegulatoryHoldMinutes 1440 gives 08:00 the next day, and a null hold returns the base
        /// unchanged.
        /// </summary>
        private DateTime? CalcRDueDate(DateTime? baseDate, DueDateOptionModel option)
        {
            if (baseDate.HasValue)
            {
                var regulatoryHoldMinutes = option.RegulatoryHoldMinutes ?? 0;
                return baseDate.Value.AddMinutes(regulatoryHoldMinutes);
            }
            else
                return null;
        }
    }

}
