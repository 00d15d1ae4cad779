namespace Priletor.Online.Data.Service.LicenseManagerServiceReference {
    
    /// <summary>
    /// Client of the license service (020). Its endpoint is the client endpoint of contract
    /// LicenseManagerServiceReference.ILicenseManager in the configuration file.
    /// </summary>
    public partial class LicenseManagerClient : System.ServiceModel.ClientBase<ILicenseManager> {
        
        public long[] GetExpiredSessionsHsecs(string database) {
            return base.Channel.GetExpiredSessionsHsecs(database);
        }
        
        public void RemoveExpiredSessionsByHsecs(long[] hsecs) {
            base.Channel.RemoveExpiredSessionsByHsecs(hsecs);
        }
    }
}
