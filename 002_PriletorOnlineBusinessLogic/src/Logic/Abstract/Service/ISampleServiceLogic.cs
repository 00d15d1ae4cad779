/*
 * Declares a synchronous sample analysis update on a given connection; lastUpdateDate is optional
 * and defaults to null.
 */
using Priletor.Online.Common.DBConnection;
using System;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Service
{
    public interface ISampleServiceLogic
    {
        void UpdateSampleAnalysisDepts(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);
    }
}
