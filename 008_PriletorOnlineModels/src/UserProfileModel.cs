using System.Collections.Generic;

namespace Priletor.Online.Models
{
    /// <summary>
    /// A user (USERHEAD row) with its extension and, when asked for, its roles. Id is the user
    /// number.
    /// </summary>
    public class UserProfileModel : BaseModel
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// "First Last", trimmed.
        /// </summary>
        public string Name { get; set; }

        public string Initials { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Name followed by the initials, as "Ann Lee - AL".
        /// </summary>
        public string FullName { get; set; }

        public string UserGroup { get; set; }

        public string Email { get; set; }

        public string CurrentState { get; set; }

        public string PasswordHash { get; set; }

        public UserExtensionModel UserExtension { get; set; }

        public IEnumerable<RoleModel> Roles { get; set; }
    }
}
