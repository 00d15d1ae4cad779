/*
 * Holds group search criteria: a name plus role lists split into checked and unchecked sets.
 */
using System.Collections.Generic;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Filters
{
    public class GroupFilter
    {
        public string Name { get; set; }

        public IEnumerable<RoleModel> CheckedRoles { get; set; }

        public IEnumerable<RoleModel> UncheckedRoles { get; set; }
    }
}
