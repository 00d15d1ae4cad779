/*
 * Declares the WCF operations that add, look up, update and remove sessions, keyed by workstation
 * id and, in most operations, by database name as well, so one workstation can hold separate state
 * for each database. Application sessions are keyed in addition by application name, and some
 * operations also by process name and start time. Results come back as plain values, a DataSet or
 * a LWUser, and every operation names LWError as its fault contract, so a failure the service
 * reports that way reaches the client as a FaultException<LWError>.
 */
using System;
using System.Data;
using System.ServiceModel;
using PRILETOR.LWServiceDataContracts;

namespace PRILETOR.LWALSContract
{
    /// <summary>
    /// Contract of the platform's session service: workstation and application sessions, activity
    /// and time-out state, licence seats in use and the connection string of each database.
    /// Times are sent in UTC. The service itself runs on the platform server.
    /// </summary>
    [ServiceContract(Namespace = "http://priletor.com")]
    public interface ILWSession
    {
        [OperationContract, FaultContract(typeof(LWError))]
        void AddApplicationSession(string workStationID, string applicationName, string processName, DateTime startTime, int isLoggedIn, string databaseName);

        /// <summary>
        /// One call carries the whole session record: the user's id, initials and password, the
        /// language as both id and name, the session type and the site.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        void AddSession(string workStationID, DateTime startTime, DateTime lastActivityTime, int userID, string databaseName, string sessionType, string userInitials, string password, int languageID, string language, string site);

        [OperationContract, FaultContract(typeof(LWError))]
        void DeleteApplicationSession(string workStationID, string applicationName, string databaseName);

        /// <summary>
        /// Unlike DeleteApplicationSession, this one also takes a process name and a start time,
        /// and it returns a bool where the other returns nothing.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        bool DeleteApplicationSessionByProcess(string workStationID, string applicationName, string processName, DateTime startTime, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        void DeletePurgeSession(string workStationID, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        void DeleteSession(string workStationID, string databaseName, string sessionType);

        [OperationContract, FaultContract(typeof(LWError))]
        DateTime GetActiveNotifyTime(string workStationID, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        int GetActivityIdleTime(string workStationID, string databaseName);

        /// <summary>
        /// Keyed by database name alone, with no workstation id, unlike most operations here.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        string GetConnectionString(string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        int GetDiffBetweenActiveNotifyDateTimeAndCurrentDateTime(string workStationID, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        int GetNoOfApplicationInstanceRunning(string applicationName);

        [OperationContract, FaultContract(typeof(LWError))]
        int GetNoOfApplicationRunningOnWorkstation(string workStationID);

        /// <summary>
        /// The answer crosses the channel as a whole DataSet rather than as typed records.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        DataSet GetSessionProcessDataset(string workStationID, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        int GetTotalNoOfLicenseAllocated();

        [OperationContract, FaultContract(typeof(LWError))]
        bool IsAnyApplicationSessionRunningOnWorkstation(string workStationID);

        [OperationContract, FaultContract(typeof(LWError))]
        bool IsApplicationSessionAllreadyStarted(string workStationID, string applicationName, string databaseName);

        /// <summary>
        /// The same check as the operation above, narrowed by the start time it is given.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        bool IsApplicationSessionAllreadyStarted_StartTime(string workStationID, string applicationName, DateTime startTime, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        bool IsSessionPurge(string workStationID, string databaseName);

        /// <summary>
        /// The user comes back only through the out parameter, and WCF sends nothing for it in the
        /// request, so any value the caller held before is not seen by the service.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        bool IsSessionRunning(string workStationID, out LWUser user);

        [OperationContract, FaultContract(typeof(LWError))]
        bool IsSystemTimeOut(string workStationID, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        bool IsWorkstationSessionRunning(string workStationID);

        /// <summary>
        /// The caller supplies the notify time here, while UpdateLastActivityTime takes no time at
        /// all.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        void UpdateActiveNotifyTime(string workStationID, DateTime notifyTime, string databaseName);

        [OperationContract, FaultContract(typeof(LWError))]
        void UpdateLastActivityTime(string workStationID, string databaseName);

        /// <summary>
        /// Keyed by workstation and session type, with no database name, unlike DeleteSession,
        /// which takes all three.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        void UpdateSession(string workStationID, DateTime lastActivityTime, string sessionType);

        /// <summary>
        /// Sets the flag that IsSystemTimeOut reads, under the same workstation and database pair.
        /// </summary>
        [OperationContract, FaultContract(typeof(LWError))]
        void UpdateSystemTimeOut(string workStationID, string databaseName, bool isSystemTimeOut);
    }
}
