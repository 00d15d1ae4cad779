/*
 * Holds sample-level permission flags for one sample id: role rights to enter, read and edit
 * samples and to read or edit analyses, sample existence, ownership mode and the user's owner
 * kinds.
 */
namespace Priletor.Online.Models
{
    public class SamplePermissionsModel: ISamplePermissionsModel
    {
        public string SampleId { get; set; }
        public bool RoleSampleEnter { get; set; }
        public bool RoleSampleRead { get; set; }
        public bool RoleSampleEdit { get; set; }
        public bool RoleAnalysisRead { get; set; }
        public bool RoleAnalysisEdit { get; set; }
        public bool SampleExists { get; set; }
        public bool SampleOwnershipActive { get; set; }
        public bool SampleOwnershipPessimistic { get; set; }
        public bool UserIsSuperOwner { get; set; }
        public bool UserIsSampleOwner { get; set; }
        public bool UserIsSampleReadOwner { get; set; }
        public bool UserIsSampleOptimisticOwner { get; set; }
        public bool UserIsAnalysisReadOwner { get; set; }

        /// <summary>
        /// The model's fields are one string and bools, so the copy is fully separate; changing the
        /// copy's flags leaves the original untouched.
        /// </summary>
        public SamplePermissionsModel Clone()
        {
            return (SamplePermissionsModel)this.MemberwiseClone();
        }
    }
}
