/*
 * Adds only a user id to the shared sample page input.
 */
namespace Priletor.Online.Models.Tiles
{
    public class DefaultDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }
    }
}
