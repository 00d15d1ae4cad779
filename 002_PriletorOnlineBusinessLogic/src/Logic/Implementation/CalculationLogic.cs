/*
 * Runs the external calculation engine for a set of result keys and reads stored calculation
 * definitions. Calculate sends the keys and the configured time zone offset to a proxy and reports
 * which samples were affected. The read methods load calculations through the queries and convert
 * them to models.
 */
using System.Collections.Generic;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.CalculationModels;
using Priletor.Online.Models.ResultModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.SIMCProxy;
// ReSharper disable SuggestBaseTypeForParameter

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class CalculationLogic : ICalculationLogic
    {
        private readonly IApplicationContext _applicationContext;
        private readonly ICalculationQueries _calculationQueries;
        private readonly IEventLogLogic _eventLogLogic;

        public CalculationLogic(IApplicationContext applicationContext, ICalculationQueries calculationQueries, IEventLogLogic eventLogLogic)
        {
            _applicationContext = applicationContext;
            _calculationQueries = calculationQueries;
            _eventLogLogic = eventLogLogic;
        }

        public IEnumerable<string> Calculate(IEnumerable<ResultKeyModel> resultKeyModels)
        {
            // Null or empty input returns an empty list without creating the proxy.
            if (resultKeyModels == null || !resultKeyModels.Any())
                return new string[0];
            try
            {
                // A new proxy is built on each call from the application context's connection
                // settings.
                var proxy = new CalculationsProxy(new SimcConnectionInfo(_applicationContext));
                var results = proxy.Calculate(resultKeyModels, _applicationContext.ConnectionInfo.TimeZoneInMinutes);
                // Several results for one sample collapse to a single sample id.
                return results.Select(x => x.SampleId).Distinct();
            }
            catch (Exception ex)
            {
                // Any engine error is logged as an event with the full exception text and then
                // swallowed. A failure therefore returns the same empty list as a run with no
                // results.
                _eventLogLogic.Add(_applicationContext.ConnectionInfo, "Calculation engine error.", EventType.CalculationEngine_Error, EventLevel.Error, ex.ToString());
            }

            return new string[0];
        }

        public async Task<IEnumerable<CalculationModel>> GetCalculationsBySampleAsync(string sampleId) =>
                CalculationConverter.ToCalculationModel(await _calculationQueries.GetCalculationsBySampleAsync(sampleId));

        /// <summary>
        /// Loads every calculation of the sample and keeps the first whose analysis code matches
        /// exactly, or the default value when none matches.
        /// </summary>
        public async Task<CalculationModel> GetCalculationsBySampleAndAnalysisAsync(string sampleId, string analysisCode) =>
            CalculationConverter.ToCalculationModel(await _calculationQueries.GetCalculationsBySampleAsync(sampleId))
                .FirstOrDefault(x => x.AnalysisCode == analysisCode);

        public async Task<IEnumerable<CalculationModel>> GetCalculationsByAnalysisCodesAsync(string[] analysisCodes) =>
                CalculationConverter.ToCalculationModel(await _calculationQueries.GetCalculationsByAnalysisCodesAsync(analysisCodes));
    }
}
