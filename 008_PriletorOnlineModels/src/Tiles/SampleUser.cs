/*
 * Plain record of a user's initials, default photo, image link and current state.
 */
namespace Priletor.Online.Models.Tiles
{
    public class SampleUser
    {
        public string Initials { get; set; }
        public string DefaultPhoto { get; set; }
        public string ImageLink { get; set; }
        public string CurrentState { get; set; }
    }
}
