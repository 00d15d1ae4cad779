/*
 * Pairs a group model with profile models built from a list of users that the caller supplies.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class GroupUserConverter
    {
        public static GroupUserModel ToModel(this Ogroup group, IEnumerable<Userhead> users)
        {
            if (group == null)
                return null;

            // Users are collected into a list at once, each through UserProfileConverter.ToModel
            // with no separate extension argument.
            return new GroupUserModel
            {
                Group = group.ToModel(),
                UserProfiles = users.Select(u => u.ToModel()).ToList()
            };
        }
    }
}
