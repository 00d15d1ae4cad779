/*
 * Describes one trend line series by its sequence number, period and type name.
 */
namespace Priletor.Online.Models
{
    public class ReplicateTrendLineSeriesModel
    {
        public int SequenceNumber { get; set; }

        public int Period { get; set; }

        public string Type { get; set; }
    }
}
