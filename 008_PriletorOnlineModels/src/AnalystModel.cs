/*
 * Extends the user model with an analyst's active state, analyst flag, team name and numeric
 * status.
 */
namespace Priletor.Online.Models
{
    public class AnalystModel : UserModel
    {
        public bool CurrentStateIsActive { get; set; }
        public bool IsAnalyst { get; set; }
        public string Teamname { get; set; }
        public int Status { get; set; }
    }
}
