/*
 * Records one member of a group: its number, id, member type and group id.
 */
namespace Priletor.Online.Models
{
    public class GroupMembersModel
    {
        public int MemberNumber { get; set; }
        public string MemberID { get; set; }
        public string MemberType { get; set; }
        public string GrpId { get; set; }
    }
}
