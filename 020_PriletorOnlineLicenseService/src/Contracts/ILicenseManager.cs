/*
 * Declares the WCF service contract for license sessions, where clients create, refresh and end
 * sessions, read license usage and list sessions; the hsec values from GetExpiredSessionsHsecs
 * match the type RemoveExpiredSessionsByHsecs takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace Priletor.Online.License.Service.Contracts
{
    [ServiceContract(Namespace = "http://localhost:3215/")]
    public interface ILicenseManager
    {
        /// <summary>
        /// The FaultContract lets FileNotFoundException reach WCF clients as a typed fault instead
        /// of a generic one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FileNotFoundException))]
        bool CreateSession(int userId, Guid? token, string ip, string userAgent, string database, int licenseTypeId, long hSec);

        [OperationContract]
        bool UpdateSession(int userId, Guid token, string ip, string database, bool refreshSession);

        [OperationContract]
        IEnumerable<LicenseInfoModel> GetLicenseInfo();

        [OperationContract]
        IEnumerable<SessionModel> GetSessions();

        [OperationContract]
        void LogoutByToken(Guid token);

        [OperationContract]
        SessionModel LogoutBySessionId(int id, int? endedBy);

        [OperationContract]
        IEnumerable<long> GetExpiredSessionsHsecs(string database);

        [OperationContract]
        void RemoveExpiredSessionsByHsecs(IEnumerable<long> hsecs);
    }
}
