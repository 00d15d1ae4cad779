/*
 * Pairs the profile of one Userhead with group models built from a sequence of groups that the
 * caller supplies.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class UserGroupConverter
    {
        public static UserGroupModel ToModel(this Userhead userProfile, IEnumerable<Ogroup> groups)
        {
            if (userProfile == null)
                return null;

            // Groups stays a deferred Select and is null when groups is null.
            return new UserGroupModel
            {
                UserProfile = userProfile.ToModel(),
                Groups = groups?.Select(g => g.ToModel())
            };
        }
    }
}
