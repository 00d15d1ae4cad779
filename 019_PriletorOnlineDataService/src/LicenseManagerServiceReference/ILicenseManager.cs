namespace Priletor.Online.Data.Service.LicenseManagerServiceReference {
    using System;
    using Priletor.Online.License.Service.Contracts;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://localhost:3215/", ConfigurationName="LicenseManagerServiceReference.ILicenseManager")]
    public interface ILicenseManager {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/CreateSession", ReplyAction="http://localhost:3215/ILicenseManager/CreateSessionResponse")]
        bool CreateSession(int userId, System.Nullable<System.Guid> token, string ip, string userAgent, string database, int licenseTypeId, long hSec);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/CreateSession", ReplyAction="http://localhost:3215/ILicenseManager/CreateSessionResponse")]
        System.Threading.Tasks.Task<bool> CreateSessionAsync(int userId, System.Nullable<System.Guid> token, string ip, string userAgent, string database, int licenseTypeId, long hSec);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/UpdateSession", ReplyAction="http://localhost:3215/ILicenseManager/UpdateSessionResponse")]
        bool UpdateSession(int userId, System.Guid token, string ip, string database, bool refreshSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/UpdateSession", ReplyAction="http://localhost:3215/ILicenseManager/UpdateSessionResponse")]
        System.Threading.Tasks.Task<bool> UpdateSessionAsync(int userId, System.Guid token, string ip, string database, bool refreshSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/GetLicenseInfo", ReplyAction="http://localhost:3215/ILicenseManager/GetLicenseInfoResponse")]
        LicenseInfoModel[] GetLicenseInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/GetLicenseInfo", ReplyAction="http://localhost:3215/ILicenseManager/GetLicenseInfoResponse")]
        System.Threading.Tasks.Task<LicenseInfoModel[]> GetLicenseInfoAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/GetSessions", ReplyAction="http://localhost:3215/ILicenseManager/GetSessionsResponse")]
        SessionModel[] GetSessions();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/GetSessions", ReplyAction="http://localhost:3215/ILicenseManager/GetSessionsResponse")]
        System.Threading.Tasks.Task<SessionModel[]> GetSessionsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/LogoutByToken", ReplyAction="http://localhost:3215/ILicenseManager/LogoutByTokenResponse")]
        void LogoutByToken(System.Guid token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/LogoutByToken", ReplyAction="http://localhost:3215/ILicenseManager/LogoutByTokenResponse")]
        System.Threading.Tasks.Task LogoutByTokenAsync(System.Guid token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/LogoutBySessionId", ReplyAction="http://localhost:3215/ILicenseManager/LogoutBySessionIdResponse")]
        void LogoutBySessionId(int id, System.Nullable<int> endedBy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/LogoutBySessionId", ReplyAction="http://localhost:3215/ILicenseManager/LogoutBySessionIdResponse")]
        System.Threading.Tasks.Task LogoutBySessionIdAsync(int id, System.Nullable<int> endedBy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/GetExpiredSessionsHsecs", ReplyAction="http://localhost:3215/ILicenseManager/GetExpiredSessionsHsecsResponse")]
        long[] GetExpiredSessionsHsecs(string database);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/GetExpiredSessionsHsecs", ReplyAction="http://localhost:3215/ILicenseManager/GetExpiredSessionsHsecsResponse")]
        System.Threading.Tasks.Task<long[]> GetExpiredSessionsHsecsAsync(string database);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/RemoveExpiredSessionsByHsecs", ReplyAction="http://localhost:3215/ILicenseManager/RemoveExpiredSessionsByHsecsResponse")]
        void RemoveExpiredSessionsByHsecs(long[] hsecs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost:3215/ILicenseManager/RemoveExpiredSessionsByHsecs", ReplyAction="http://localhost:3215/ILicenseManager/RemoveExpiredSessionsByHsecsResponse")]
        System.Threading.Tasks.Task RemoveExpiredSessionsByHsecsAsync(long[] hsecs);
    }
}
