namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// Carries only the user whose departments are listed.
    /// </summary>
    public class UserDepartmentsInputModel
    {
        /// <summary>
        /// Current user LABNAME
        /// </summary>
        public int UserId { get; set; }
    }
}
