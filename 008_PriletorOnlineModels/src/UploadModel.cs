namespace Priletor.Online.Models
{
    /// <summary>
    /// An uploaded file (CIM_Uploads row) with its type and, where it is linked as a document, the
    /// document type.
    /// </summary>
    public class UploadModel : BaseModel
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string Extension { get; set; }

        public long? Length { get; set; }

        public int UploadTypeId { get; set; }

        public UploadTypeModel UploadType { get; set; }

        public DocumentTypeModel DocumentType { get; set; }
    }

    /// <summary>
    /// A kind of upload with the file extensions it accepts.
    /// </summary>
    public class UploadTypeModel : BaseModel
    {
        public string Name { get; set; }

        public string[] Extensions { get; set; }
    }
}
