/*
 * Holds yes-or-no permission facts about one sample: role grants for samples and analyses, whether
 * the sample exists, its ownership mode, and which owner roles the user holds.
 */
namespace Priletor.Online.Models
{
    public interface ISamplePermissionsModel
    {
        bool RoleSampleEnter { get; set; }
        bool RoleSampleRead { get; set; }
        bool RoleSampleEdit { get; set; }

        bool RoleAnalysisRead { get; set; }
        bool RoleAnalysisEdit { get; set; }

        bool SampleExists { get; set; }
        bool SampleOwnershipActive { get; set; }
        bool SampleOwnershipPessimistic { get; set; }
        bool UserIsSuperOwner { get; set; }
        bool UserIsSampleOwner { get; set; }
        bool UserIsSampleReadOwner { get; set; }
        bool UserIsSampleOptimisticOwner { get; set; }
        bool UserIsAnalysisReadOwner { get; set; }
    }
}
