using System.Data;
using System.ServiceModel;
using PRILETOR.LWServiceDataContracts;

namespace PRILETOR.LWALSContract
{
    /// <summary>
    /// Contract of the platform's licence service: the site and floating seats that sessions
    /// consume. The service itself runs on the platform server.
    /// </summary>
    [ServiceContract(Namespace = "http://priletor.com")]
    public interface ILWLicense
    {
        [OperationContract, FaultContract(typeof(LWError))]
        void AddSiteDetails(string workStationID, string databaseName, string sessionType, int userID, string site);

        [OperationContract, FaultContract(typeof(LWError))]
        void DeleteSiteSession(string workStationID, string databaseName, string sessionType, int userID, string site);

        [OperationContract, FaultContract(typeof(LWError))]
        DataTable GetSiteInfoTable();

        [OperationContract, FaultContract(typeof(LWError))]
        int GetSiteSessionAllocatedCount(string workStationID, string databaseName, string sessionType, string site);
    }
}
