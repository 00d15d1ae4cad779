/*
 * Passes a request to update sample analysis departments straight through to the sample query
 * layer, forwarding the connection and both dates unchanged.
 */
using System;
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Service
{
    public class SampleServiceLogic : ISampleServiceLogic
    {
        private readonly ISampleQueries _sampleQueries;

        public SampleServiceLogic(ISampleQueries sampleQueries)
        {
            _sampleQueries = sampleQueries;
        }

        /// <summary>
        /// When omitted, lastUpdateDate is forwarded as null; how null is handled is up to the
        /// query implementation.
        /// </summary>
        public void UpdateSampleAnalysisDepts(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            _sampleQueries.UpdateSampleAnalysisDepts(connectionInfo, updateDate, lastUpdateDate);
        }
    }
}
