/*
 * Stores a user's named dashboard, with its Tiles kept as a single string and flags for default,
 * shared, private and out-of-box.
 */
namespace Priletor.Online.Models
{
    public class DashboardModel : BaseModel
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        public string Tiles { get; set; }
        public bool IsDefault { get; set; }
        public bool IsShared { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsOutOfBox { get; set; }
    }
}
