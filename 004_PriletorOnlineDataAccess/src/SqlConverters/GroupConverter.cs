/*
 * Maps an Ogroup entity to a GroupRepoModel, either with name and description only or with a role
 * list that the caller supplies, each role mapped through RoleConverter; a null entity yields
 * null.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class GroupConverter
    {
        public static GroupRepoModel ToModel(this Ogroup entity)
        {
            if (entity == null)
                return null;

            return new GroupRepoModel
            {
                Name = entity.Groupname,
                Description = entity.Groupdescr
            };
        }

        /// <summary>
        /// Roles come from the argument rather than from the entity and are collected into a list
        /// at once, while each role's own Groups and Users stay deferred queries.
        /// </summary>
        public static GroupRepoModel ToModelWithRoles(this Ogroup entity, IEnumerable<Role> roles)
        {
            if (entity == null)
                return null;

            return new GroupRepoModel
            {
                Name = entity.Groupname,
                Description = entity.Groupdescr,
                Roles = roles.Select(r => r.ToModel()).ToList()
            };

        }
    }
}
