namespace Priletor.Online.Models
{
    /// <summary>
    /// A user as shown beside the data they entered: initials, name, photo and state.
    /// </summary>
    public class UserModel
    {
        public int? Id { get; set; }

        public string Initials { get; set; }

        public string Name { get; set; }

        public string DefaultPhoto { get; set; }

        /// <summary>
        /// Link to the uploaded photo of the user.
        /// </summary>
        public string Path { get; set; }

        public string CurrentState { get; set; }
    }
}
