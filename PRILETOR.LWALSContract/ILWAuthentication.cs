/*
 * Declares the WCF operations a client calls through a proxy to list databases and languages, read
 * registry and exception settings, and check a user's credentials. Every operation names LWError
 * as its fault contract, so a failure the service reports that way reaches the client as a
 * FaultException<LWError> rather than as a general communication fault.
 */
using System.Collections.Generic;
using System.ServiceModel;
using PRILETOR.LWServiceDataContracts;

namespace PRILETOR.LWALSContract
{
    /// <summary>
    /// Contract of the platform's authentication service (net.tcp, see LWPlatform.ConnectPlatformService).
    /// The service itself runs on the platform server.
    /// </summary>
    [ServiceContract(Namespace = "http://priletor.com")]
    public interface ILWAuthentication
    {
        [OperationContract, FaultContract(typeof(LWError))]
        void AddWorkStationToList(string workStationName);

        /// <summary>
        /// The user goes out in the request, and the service's copy comes back into the caller's
        /// variable through ref, so fields such as UserID are read from it after the call, as the
        /// example program does.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        bool AuthenticateDomainUser(ref LWUser user);

        [OperationContract, FaultContract(typeof(LWError))]
        bool AuthenticateDomainUserWithoutPassword(ref LWUser user);

        [OperationContract, FaultContract(typeof(LWError))]
        bool AuthenticateUser(ref LWUser user);

        [OperationContract, FaultContract(typeof(LWError))]
        bool AuthenticateUserWithoutPassword(ref LWUser user);

        /// <summary>
        /// The example program logs on to the first name in this array; an empty array leaves that
        /// database name null.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        string[] GetDatabaseList();

        [OperationContract, FaultContract(typeof(LWError))]
        string[] GetDatabaseListForUser(string userName);

        [OperationContract, FaultContract(typeof(LWError))]
        string GetHideLanguageFromLWRegistry();

        [OperationContract, FaultContract(typeof(LWError))]
        List<LWLanguage> GetLanguageList();

        [OperationContract, FaultContract(typeof(LWError))]
        string GetLastSelectedDatabaseName(string userName);

        /// <summary>
        /// Two values come back: the returned string, and languageID through ref, which the reply
        /// writes into the caller's variable.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        string GetLastSelectedLanguage(string userName, string databaseName, ref int languageID);

        [OperationContract, FaultContract(typeof(LWError))]
        LWRegistry GetRegistryDetail(string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        List<LWUserException> GetUserException(string userName);

        [OperationContract, FaultContract(typeof(LWError))]
        LWWorkstationException GetWorkstationException(string workStationID);

        [OperationContract, FaultContract(typeof(LWError))]
        List<LWWorkstationException> GetWorkstationExceptionList(string workStationID, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        bool IsUserExistInUserDomain(string userName);

        [OperationContract, FaultContract(typeof(LWError))]
        void SetSelectedDatabaseAndLanguage(string userName, string databaseName, int languageID);
    }
}
