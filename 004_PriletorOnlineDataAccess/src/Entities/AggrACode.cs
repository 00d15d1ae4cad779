/*
 * Plain data shape holding an integer Id and an ACode string.
 */
namespace Priletor.Online.DataAccess.Entities
{
    public class AggrACode
    {
        public int Id { get; set; }
        public string ACode { get; set; }
    }
}
