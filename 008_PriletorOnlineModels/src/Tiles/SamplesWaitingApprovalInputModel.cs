/*
 * Waiting-approval tile input: an offset from JSON offset, which binds as 0 when missing, plus the
 * user id.
 */
using System.ComponentModel.DataAnnotations;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Models.Interfaces;
using Newtonsoft.Json;

namespace Priletor.Online.Models.Tiles
{
    public class SamplesWaitingApprovalInputModel : ITileParamWithUserId
    {
        [Required]
        [JsonProperty("offset")]
        public int Offset { get; set; }

        public int UserId { get; set; }
    }
}
