/*
 * Two audit trail kinds; Attended is the default, value zero.
 */
namespace CalroTec.Utils.Enums
{
    public enum AuditTrailType
    {
        Attended,
        Silent
    }
}
