/*
 * WCF service contract for aggregation jobs: returns a page of jobs for paging input, returns job
 * statuses as string-to-integer pairs, and force-starts a job in a named database.
 */
using Priletor.Online.Common.Utils;
using System.Collections.Generic;
using System.ServiceModel;

namespace Priletor.Online.Data.Service.Services.Contracts
{
    [ServiceContract(Namespace = "http://localhost:3219/")]
    public interface IAggregationManager
    {
        [OperationContract]
        PagingOut GetPageOfJobs(PagingIn request);

        [OperationContract]
        IDictionary<string, int> GetJobStatuses();

        [OperationContract]
        void ForceStart(int jobId, string databaseName);
    }
}
