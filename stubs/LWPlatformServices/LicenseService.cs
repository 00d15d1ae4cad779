using System.Data;
using System.ServiceModel;
using PRILETOR.LWALSContract;

namespace LWPlatformServices
{
    /// <summary>
    /// Licence: always refuses. No site seat is ever given, no workstation has a site, and every
    /// site's seats count as taken.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class LicenseService : ILWLicense
    {
        public void AddSiteDetails(string workStationID, string databaseName, string sessionType, int userID, string site)
        {
        }

        public void DeleteSiteSession(string workStationID, string databaseName, string sessionType, int userID, string site)
        {
        }

        public DataTable GetSiteInfoTable()
        {
            var table = new DataTable("SiteInfo");
            foreach (var column in new[] { "WorkStationID", "DatabaseName", "SessionType", "UserID", "Site" })
            {
                table.Columns.Add(column);
            }
            return table;
        }

        public int GetSiteSessionAllocatedCount(string workStationID, string databaseName, string sessionType, string site)
        {
            return int.MaxValue;
        }
    }
}
