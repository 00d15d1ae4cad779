/*
 * Flags enum: 1 and 2 are separate bits, so 3 means both licences. Each title pairs a code with a
 * readable label.
 */
using Priletor.Online.Common.Utils;
using System;

namespace Priletor.Online.Common.Enums
{
    [Flags]
    public enum LicenseType
    {
        [Title("WEB_DASHBOARD", "Web dashboard")]
        WebDashboard = 0x01,
        [Title("COLLECTION_APP", "Mobile Collection App")]
        CollectionApp = 0x02
    }
}
