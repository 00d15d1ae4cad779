/*
 * Template name and last-viewed time under JSON keys "name" and "lastViewed"; LastViewed may be
 * null.
 */
using System;
using Newtonsoft.Json;

namespace Priletor.Online.Models.SampleLoginModels
{
    public class SampleLoginTemplateModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("lastViewed")]
        public DateTime? LastViewed { get; set; }
    }
}
