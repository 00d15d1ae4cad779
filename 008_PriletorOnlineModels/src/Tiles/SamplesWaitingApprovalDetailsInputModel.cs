/*
 * Adds only a user id to the sample page input.
 */
namespace Priletor.Online.Models.Tiles
{
    public class SamplesWaitingApprovalDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }
    }
}
