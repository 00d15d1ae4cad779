/*
 * Adds an integer Total to the analyst fields, carried on each query row.
 */
namespace Priletor.Online.Models
{
    public class AnalystQueryModel: AnalystModel
    {
        public int Total { get; set; }
    }
}
