/*
 * Reuses all of CustomField's XML attribute mappings for each MALILISTADDRUSERFIELD item of a
 * MailListAddress.
 */
namespace Priletor.Online.SIMC.Models
{
    public class MailListAddressUserField : CustomField
    {
    }
}
