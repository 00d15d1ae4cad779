namespace Priletor.Online.Models
{
    /// <summary>
    /// Represnts basket
    /// </summary>
    public class PackageModel : BaseModel
    {
        /// <summary>
        /// Adds only a name to the shared BaseModel fields.
        /// </summary>
        public string Name { get; set; }
    }
}
