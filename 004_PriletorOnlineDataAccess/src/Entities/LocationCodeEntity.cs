/*
 * Plain data holder that pairs a location code with its description and an integer total.
 */
using System.Linq.Expressions;

namespace Priletor.Online.DataAccess.Entities
{
    public class LocationCodeEntity
    {
        public string LocationCode { get; set; }
        public string Description { get; set; }
        public int Total { get; set; }
    }
}
