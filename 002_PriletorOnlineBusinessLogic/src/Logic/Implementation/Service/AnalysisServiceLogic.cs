/*
 * Exposes one operation that refreshes analysis codes over a given connection. It forwards the
 * update date and the optional last update date unchanged to the analysis queries, whose
 * UpdateAndCleanAnalysisCodes call does all the work.
 */
namespace Priletor.Online.BusinessLogic.Logic.Implementation.Service
{
    using Common.DBConnection;

    using DirectQuery.DirectQueries.Abstract;

    using System;
    using Abstract.Service;

    public class AnalysisServiceLogic : IAnalysisServiceLogic
    {
        private readonly IAnalysisQueries _analysisQueries;

        public AnalysisServiceLogic(IAnalysisQueries analysisQueries)
        {
            _analysisQueries = analysisQueries;
        }

        public void UpdateAnalysisCodes(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            _analysisQueries.UpdateAndCleanAnalysisCodes(connectionInfo, updateDate, lastUpdateDate);
        }
    }
}
