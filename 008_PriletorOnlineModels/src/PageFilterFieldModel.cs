/*
 * Describes one filterable field by its id, name and type string.
 */
namespace Priletor.Online.Models
{
    public class PageFilterFieldModel
    {
        public string FieldId { get; set; }

        public string FieldName { get; set; }

        public string Type { get; set; }
    }
}
