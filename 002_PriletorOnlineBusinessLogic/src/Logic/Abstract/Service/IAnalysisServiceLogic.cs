/*
 * Declares a synchronous analysis code update on a given connection; lastUpdateDate is optional
 * and defaults to null.
 */
using Priletor.Online.Common.DBConnection;
using System;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Service
{
    public interface IAnalysisServiceLogic
    {
        void UpdateAnalysisCodes(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);
    }
}
