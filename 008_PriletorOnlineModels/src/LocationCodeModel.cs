/*
 * Pairs a location code and its description with an integer Total.
 */
namespace Priletor.Online.Models
{
    public class LocationCodeModel
    {
        public string LocationCode { get; set; }

        public string Description { get; set; }

        public int Total { get; set; }
    }
}
