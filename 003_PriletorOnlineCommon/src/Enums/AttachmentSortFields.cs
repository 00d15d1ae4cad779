/*
 * Fields an attachment list can be sorted by, numbered 0 to 4 in declaration order.
 */
namespace Priletor.Online.Common.Enums
{
    public enum AttachmentSortFields
    {
        Reference,
        Description,
        AttachmentType,
        CreatedOn,
        CreatedBy
    }
}
