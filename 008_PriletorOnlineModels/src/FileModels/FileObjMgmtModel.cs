namespace Priletor.Online.Models.FileModels
{
    /// <summary>
    /// A file record in File Management, with its description, name, state, folder and owner
    /// fields.
    /// </summary>
    public class FileObjMgmtModel
    {
        /// <summary>
        /// File ID.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// File description.
        /// </summary>
        public string ObjectDesc { get; set; }

        /// <summary>
        /// File name.
        /// </summary>
        public string ObjectFileSpec { get; set; }

        /// <summary>
        /// File state.
        /// </summary>
        public string ObjectState { get; set; }

        /// <summary>
        /// This is separate from FileObjectType; both are carried and filtered on independently.
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// File object type.
        /// </summary>
        public string FileObjectType { get; set; }

        public string CurrentState { get; set; }

        /// <summary>
        /// The folder where file is located in File Management.
        /// </summary>
        public string SubFolder { get; set; }
        
        /// <summary>
        /// Owner of the file.
        /// </summary>
        public string FOwner { get; set; }

        /// <summary>
        /// These owner fields are carried as plain strings.
        /// </summary>
        public string FReadOwner { get; set; }

        public string ReadOwner { get; set; }

        public string FullOwner { get; set; }
    }
}
