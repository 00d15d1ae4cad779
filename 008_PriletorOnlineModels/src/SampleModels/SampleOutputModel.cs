/*
 * Sample data returned to clients, with Newtonsoft.Json attributes controlling what goes over the
 * wire. Members marked JsonProperty are written under the given key, which often differs from the
 * property name: locationDescr, defaultPhoto, loginUserIsActiv, sample_isreviewed. Every member
 * marked JsonIgnore is neither written nor read by Newtonsoft.Json. Those members are still
 * ordinary properties that server code can fill and read.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Models.SampleModels;
using Newtonsoft.Json;

namespace Priletor.Online.Models.SampleModels
{
    public class SampleOutputModel
    {
        [JsonProperty("logBatch")]
        public string LogBatch { get; set; }

        [JsonProperty("locationCode")]
        public string LocationCode { get; set; }

        /// <summary>
        /// The JSON key is locationDescr, not the property name, so clients see only that short
        /// form.
        /// </summary>
        [JsonProperty("locationDescr")]
        public string LocationDescription { get; set; }

        [JsonProperty("collected")] 
        public DateTime? Collected { get; set; }

        [JsonProperty("submitted")]
        public DateTime? Submitted { get; set; }

        [JsonProperty("modified")]
        public DateTime? Modified { get; set; }

        [JsonProperty("loginUser")]
        public string LoginUser { get; set; }

        /// <summary>
        /// defaultPhoto, imageLink and loginUserIsActiv describe the login user; the
        /// sampleCollector keys below mirror them for the collector.
        /// </summary>
        [JsonProperty("defaultPhoto")] 
        public string DefaultLoginUserPhoto { get; set; }

        [JsonProperty("imageLink")]
        public string ImageLink { get; set; }

        /// <summary>
        /// The key is loginUserIsActiv, while the collector's counterpart is
        /// sampleCollectorIsActive. Changing either string changes what clients receive.
        /// </summary>
        [JsonProperty("loginUserIsActiv")]
        public bool LoginUserCurrentStateIsActive { get; set; }

        [JsonProperty("sampleCollector")]
        public string SampleCollector { get; set; }

        [JsonProperty("sampleCollectorDefaultPhoto")]
        public string DefaultSampleCollectorPhoto { get; set; }

        [JsonProperty("sampleCollectorImageLink")]
        public string SampleCollectorImageLink { get; set; }

        [JsonProperty("sampleCollectorIsActive")]
        public bool SampleCollectorCurrentStateIsActive { get; set; }

        [JsonProperty("currentState")]
        public string CurrentState { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("signUser")]
        public int? SignUser { get; set; }

        [JsonProperty("signDate")]
        public DateTime? SignDate { get; set; }

        [JsonProperty("signReason")]
        public string SignReason { get; set; }

        [JsonProperty("mailList")]
        public IEnumerable<MailModel> MailList { get; set; }
        
        /// <summary>
        /// A snake_case key, unlike the camel-case keys above.
        /// </summary>
        [JsonProperty("sample_isreviewed")]
        public bool IsReviewed { get; set; }

        /// <summary>
        /// From here down, every member is JsonIgnore, so none of these values appears in this
        /// type's JSON even when populated.
        /// </summary>
        [JsonIgnore]
        public DateTime? DueDate { get; set; }

        [JsonIgnore]
        public string Comment { get; set; }

        [JsonIgnore]
        public string PONumber { get; set; }

        [JsonIgnore]
        public string Project { get; set; }

        [JsonIgnore]
        public string PriceList { get; set; }

        [JsonIgnore]
        public short DCopy { get; set; }

        [JsonIgnore]
        public short DoVal { get; set; }

        [JsonIgnore]
        public short DoInv { get; set; }

        /// <summary>
        /// A concrete List, unlike the IEnumerable collections around it, so it can be added to in
        /// place.
        /// </summary>
        [JsonIgnore]
        public List<SampleUserFieldModel> UserFields { get; set; }
        
        [JsonIgnore]
        public IEnumerable<SpecFieldModel> SpecFields { get; set; }

        [JsonIgnore]
        public IEnumerable<string> QaQcBatches { get; set; }

        [JsonIgnore]
        public string Owner { get; set; }

        [JsonIgnore]
        public string SReadOwner { get; set; }

        /// <summary>
        /// Not serialized; this type's JSON carries no sample number.
        /// </summary>
        [JsonIgnore]
        public string SampNo { get; set; }

        [JsonIgnore]
        public bool HasReplicates { get; set; }

        [JsonIgnore]
        public bool IsLogBatchExists { get; set; }

        /// <summary>
        /// Expected and real coordinates are nullable doubles, so a sample with no position stays
        /// null rather than reading as 0.
        /// </summary>
        [JsonIgnore]
        public double? LatitudeExpected { get; set; }

        [JsonIgnore]
        public double? LatitudeReal { get; set; }

        [JsonIgnore]
        public double? LongitudeExpected { get; set; }

        [JsonIgnore]
        public double? LongitudeReal { get; set; }

        [JsonIgnore]
        public long? CollectionGroupId { get; set; }

        [JsonIgnore]
        public string CollectionGroupName { get; set; }

        [JsonIgnore]
        public string SampleAddress { get; set; }

        [JsonIgnore]
        public string SampleAddressReal { get; set; }

        [JsonIgnore]
        public string Department { get; set; }

        /// <summary>
        /// A non-nullable int, so an unset priority reads as 0; SampleLoginOutputModel hides it
        /// with an int? of the same name.
        /// </summary>
        [JsonIgnore]
        public int SPriority { get; set; }

        [JsonIgnore]
        public int NumberOfLabels { get; set; }

        [JsonIgnore]
        public string Customer { get; set; }

        [JsonIgnore] 
        public DateTime? Anldonetime { get; set; }

        [JsonIgnore] 
        public DateTime? LabReleaseTime { get; set; }

        [JsonIgnore] 
        public DateTime? ProdOkTime { get; set; }

        [JsonIgnore] 
        public DateTime? ValidateDate { get; set; }

        [JsonIgnore] 
        public int OkToCollect { get; set; }
    }
}
