/*
 * Sample page input with a user id and a required department list.
 */
namespace Priletor.Online.Models.Tiles
{
    using System.ComponentModel.DataAnnotations;
    using Newtonsoft.Json;

    public class SamplesWaitingApprovalByDepartmentDetailsInputModel : SamplePageEngine, ITileParamWithUserId
    {
        public int UserId { get; set; }

        /// <summary>
        /// Starts empty, so an omitted list still passes Required.
        /// </summary>
        [Required]
        [JsonProperty("departments")]
        public string[] Departments { get; set; } = new string[0];
    }
}
