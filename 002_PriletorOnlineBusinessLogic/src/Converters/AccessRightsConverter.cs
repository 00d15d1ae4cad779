/*
 * Turns a sample's permission flags into read, edit and add rights, each with a list of reason
 * keys for a denial. Role flags and ownership flags are combined separately and then gated on
 * whether the sample exists; skipCheckRoles bypasses only the role checks, not the ownership
 * checks.
 */
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class AccessRightsConverter
    {
        public static EntityAccessRightsModel ToEntityAccessRightsModel(this ISamplePermissionsModel permissions, bool skipCheckRoles = false)
        {
            if (permissions == null) return null;
            var permitAdd = skipCheckRoles || permissions.RoleSampleEnter;
            var permitEdit = skipCheckRoles || permissions.RoleSampleEdit;
            // Edit implies read at role level, so a user with RoleSampleEdit but without
            // RoleSampleRead still passes the role check for reading.
            var permitRead = permitEdit || skipCheckRoles || permissions.RoleSampleRead;
            // Ownership is only enforced when SampleOwnershipActive is set; when it is off, both
            // ownership checks pass for every user.
            var permitOwnershipEdit = !permissions.SampleOwnershipActive
                                      || permissions.UserIsSuperOwner
                                      || permissions.UserIsSampleOwner
                                      || permissions.UserIsSampleOptimisticOwner;

            var permitOwnershipRead = permitOwnershipEdit
                                      || permissions.UserIsSampleReadOwner
                                      || permissions.UserIsAnalysisReadOwner;

            var result = new EntityAccessRightsModel();
            result.AccessEdit = permissions.SampleExists && permitEdit && permitOwnershipEdit;
            result.AccessRead = permissions.SampleExists && permitRead && permitOwnershipRead;
            // Add needs the sample not to exist yet, so for an existing sample AccessAdd is false
            // whatever the roles.
            result.AccessAdd = !permissions.SampleExists && permitAdd;

            // Reasons are added independently, so one denial can carry several keys; a missing
            // sample with no read role gives two entries.
            if (!result.AccessRead)
            {
                if (!permissions.SampleExists) result.AccessReadReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON");
                if (!permitRead) result.AccessReadReasons.Add("PAGE_LIMITED_ACCESS_ROLE_REASON");
                if (!permitOwnershipRead) result.AccessReadReasons.Add("PAGE_SAMPLE_LIMITED_OWNERSHIP_REASON");
            }

            if (!result.AccessEdit)
            {
                if (!permissions.SampleExists) result.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON");
                if (!permitEdit) result.AccessEditReasons.Add("PAGE_LIMITED_ACCESS_ROLE_REASON");
                if (!permitOwnershipEdit) result.AccessEditReasons.Add("PAGE_SAMPLE_LIMITED_OWNERSHIP_REASON");
            }

            if (!result.AccessAdd)
            {
                if (permissions.SampleExists) result.AccessAddReasons.Add("PAGE_LIMITED_ACCESS_OBJECT_ALREADY_EXIST_REASON");
                if (!permitAdd) result.AccessAddReasons.Add("PAGE_LIMITED_ACCESS_ROLE_REASON");
            }

            return result;
        }
    }
}
