namespace Priletor.Online.Models
{
    /// <summary>
    /// Web settings of a user, keyed by the user number: the default photo or an uploaded one.
    /// </summary>
    public class UserExtensionModel : BaseModel
    {
        public string DefaultPhoto { get; set; }

        public int? UploadId { get; set; }

        public UploadModel Upload { get; set; }
    }
}
