/*
 * Pairs an untyped Id and Value, both object, with an int Total.
 */
namespace Priletor.Online.Models.SampleModels
{
    public class IdValueModel
    {
        public object Id { get; set; }

        public object Value { get; set; }

        public int Total { get; set; }
    }
}
