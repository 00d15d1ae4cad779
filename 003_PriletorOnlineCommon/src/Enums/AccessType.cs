/*
 * On/off access flag, with Disabled as 0 and Enabled as 1.
 */
namespace Priletor.Online.Common.Enums
{
    public enum AccessType
    {
        Disabled = 0,
        Enabled = 1,
    }
}
