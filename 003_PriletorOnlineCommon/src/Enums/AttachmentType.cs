/*
 * Two attachment kinds: Copy as 0 and Link as 1.
 */
namespace Priletor.Online.Common.Enums
{
    public enum AttachmentType
    {
        Copy,
        Link
    }
}
