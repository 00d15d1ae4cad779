/*
 * Marks a tile parameter type as carrying a settable integer user id.
 */
namespace Priletor.Online.Models.Tiles
{
    public interface ITileParamWithUserId
    {
        int UserId { get; set; }
    }
}
