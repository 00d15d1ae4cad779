namespace Priletor.Online.Models
{
    /// <summary>
    /// Represents available document type
    /// </summary>
    public class DocumentTypeModel : BaseModel
    {
        /// <summary>
        /// Adds only a name to the shared BaseModel id and audit fields.
        /// </summary>
        public string Name { get; set; }
    }
}
