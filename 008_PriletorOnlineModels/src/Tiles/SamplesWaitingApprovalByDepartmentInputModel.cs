/*
 * Input for waiting approval by department: an int offset, a list of departments and a user id;
 * unlike the tile input models, it does not implement ITileParamWithUserId.
 */
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    /// <summary>
    /// INCOMPLETE: Queued but in Some Department - input model
    /// </summary>
    public class SamplesWaitingApprovalByDepartmentInputModel
    {
        [Required]
        [JsonProperty("offset")]
        public int Offset { get; set; }

        /// <summary>
        /// Stays an empty array when departments is omitted, while an explicit JSON null sets it to
        /// null.
        /// </summary>
        [JsonProperty("departments")]
        public string[] Departments { get; set; } = new string[0];

        public int UserId { get; set; }
    }
}
