/*
 * Pairs a MappingFieldName string with a FriendlyFieldName string.
 */
namespace Priletor.Online.Models
{
    public interface ICustomField
    {
        string MappingFieldName { get; set; }
        string FriendlyFieldName { get; set; }
    }
}
