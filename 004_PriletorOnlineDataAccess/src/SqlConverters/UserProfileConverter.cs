/*
 * Converts the Userhead user record to UserProfileModel in two shapes and writes name fields back.
 * ToModel fills the full profile, including the password hash and the modification date.
 * ToModelWithRoles fills a smaller set plus a role list that the caller supplies. Both build the
 * display names the same way and nest the user's extension through UserExtensionConverter.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.SqlConverters
{
    public static class UserProfileConverter
    {
        public static UserProfileModel ToModel(this Userhead entity, UserExtension userExtension = null)
        {
            if (entity == null)
                return null;

            // Trim drops the separator space when one part is missing: Firstname "Ann" with a null
            // Lastname gives "Ann".
            string name = $"{entity.Firstname} {entity.Lastname}".Trim();
            // For "Ann Lee" with Initials "AL" this gives "Ann Lee - AL"; null initials leave a
            // trailing " - ".
            string fullName = $"{name} - {entity.Initials}";

            return new UserProfileModel
            {
                Id = entity.Unumber,
                FirstName = entity.Firstname,
                LastName = entity.Lastname,
                Name = name,
                Initials = entity.Initials,
                Title = entity.Title,
                FullName = fullName,
                UserGroup = entity.Ugroup,
                Email = entity.EmailAddress,
                CurrentState = entity.CurrentState,
                PasswordHash = entity.EncryptPwd,
                UserExtension = entity.UserExtension.ToModel(),
                UpdatedOn = entity.Moddate
            };
        }

        /// <summary>
        /// Title, UserGroup, PasswordHash and UpdatedOn stay unset here, and Roles is null when
        /// userRoles is null.
        /// </summary>
        public static UserProfileModel ToModelWithRoles(this Userhead entity, IEnumerable<Role> userRoles)
        {
            if (entity == null)
                return null;

            string name = $"{entity.Firstname} {entity.Lastname}".Trim();
            string fullName = $"{name} - {entity.Initials}";

            return new UserProfileModel
            {
                Id = entity.Unumber,
                FirstName = entity.Firstname,
                LastName = entity.Lastname,
                Name = name,
                Initials = entity.Initials,
                FullName = fullName,
                CurrentState = entity.CurrentState,
                Email = entity.EmailAddress,
                UserExtension = entity.UserExtension.ToModel(),
                Roles = userRoles?.Select(ur => ur.ToModel()).ToList()
            };
        }

        /// <summary>
        /// Only the first name, last name and initials are written; no audit fields are touched.
        /// </summary>
        public static Userhead PopulateEntity(this UserProfileModel model, Userhead entity)
        {
            if (entity == null)
                return null;

            if (model != null)
            {
                entity.Firstname = model.FirstName;
                entity.Lastname = model.LastName;
                entity.Initials = model.Initials;
            }

            return entity;
        }
    }
}
