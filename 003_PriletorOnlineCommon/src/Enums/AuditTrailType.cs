using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    /// <summary>
    /// Titles are the stored audit mode names.
    /// </summary>
    public enum AuditTrailType
    {
        [Title("Attended")]
        Attended,
        [Title("Interactive")]
        Interactive,
        [Title("Silent")]
        Silent
    }
}
