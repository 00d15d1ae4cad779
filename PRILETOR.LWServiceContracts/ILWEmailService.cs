using System.ServiceModel;
using PRILETOR.LWServiceDataContracts;

namespace PRILETOR.LWServiceContracts
{
    /// <summary>
    /// Contract of the platform's e-mail service (net.tcp, see LWServiceConnector.ConnectLWDataService).
    /// The service itself runs on the platform server.
    /// </summary>
    [ServiceContract(Namespace = "http://priletor.com")]
    public interface ILWEmailService
    {
        [OperationContract, FaultContract(typeof(LWError))]
        void ConnectToLWService(LWUser user);

        [OperationContract, FaultContract(typeof(LWError))]
        int SendEmail(LWMailMessage message);
    }
}
