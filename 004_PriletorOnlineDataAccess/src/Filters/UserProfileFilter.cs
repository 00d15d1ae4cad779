/*
 * Holds user profile search criteria: initials, name and full name, role lists split into checked
 * and unchecked sets, and a SkipRoles switch.
 */
using System.Collections.Generic;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Filters
{
    public class UserProfileFilter
    {
        public string Initials { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public IEnumerable<RoleModel> CheckedRoles { get; set; }

        public IEnumerable<RoleModel> UncheckedRoles { get; set; }

        public bool SkipRoles { get; set; }
    }
}
