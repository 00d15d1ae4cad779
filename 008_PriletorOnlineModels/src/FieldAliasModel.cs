/*
 * Links a field name to its original text and an alias.
 */
namespace Priletor.Online.Models
{
    public class FieldAliasModel
    {
        public string Original { get; set; }

        public string Alias { get; set; }

        public string FieldName { get; set; }
    }
}
