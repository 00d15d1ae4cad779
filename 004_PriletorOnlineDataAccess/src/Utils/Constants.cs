/*
 * Holds shared data-access constants: a resource type code, two list limits of 150, a fixed user
 * id of -1, and a list of excluded column names.
 */
using System;
namespace Priletor.Online.DataAccess.Utils
{
    public static class Constants
    {
        public const string UserResourceType_UserGroup = "OGRPMEMB";
        public const Int32 LastViewedObjectsLimit = 150;
        public const Int32 TopViewedObjectsLimit = 150;
        public const Int32 OutOfBoxDashboardUserId = -1;

        public static readonly String[] ExplorerColumnsExcluded = { "hsec", "sample_hsec", "sample_rduedate",
            "suserflds_hsec", "suserflds_sampno" };
    }
}
