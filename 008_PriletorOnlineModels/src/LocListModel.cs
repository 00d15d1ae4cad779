/*
 * Pairs a location code with its description.
 */
namespace Priletor.Online.Models
{
    public class LocListModel
    {
        public string LocCode { get; set; }

        public string Description { get; set; }
    }
}
