/*
 * Describes the inputs and configuration used when samples are logged in. A template groups arrays
 * of per-field configuration entries with single settings objects, and the location and analysis
 * models carry loosely typed field bags. Three configuration classes extend library types with a
 * mapping name and a friendly name for ICustomField, and two of them also carry a UserFieldConfig
 * describing the column type. Analysis data stays as JObject or dictionaries, so field names and
 * value types are only checked where they are consumed.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Models.CalculationModels;
using Priletor.Online.Models.SettingModels;
using Priletor.Online.SIMC.Models;
using Newtonsoft.Json.Linq;

namespace Priletor.Online.Models
{
    public class AnalysesGroupModel
    {
        public string ACode { get; set; }

        public IEnumerable<string> Group { get; set; }
    }

    /// <summary>
    /// Represent an view model for analysis when tested sample is created from login method
    /// </summary>
    public class SampleLoginAnalysisModel
    {
        public JObject AnalysisFields { get; set; }

        public IEnumerable<SpecFieldModel> SpecialInfoFields { get; set; }

        public CalculationModel Calculation { get; set; }
    }

    public class SampleLoginConfigTemplateModel
    {
        public SampleLoginConfigurationModel[] SampleLoginConfiguration { get; set; }

        public LocationListSearchConfigurationModel[] LocationListSearchConfiguration { get; set; }

        public AnalysisSearchConfigurationModel[] AnalysisSearchConfiguration { get; set; }

        public LoggedSampleStatusConfiguration[] LoggedSampleStatusConfiguration { get; set; }

        /// <summary>
        /// Gets or sets paperwork configuration
        /// </summary>
        public PaperworkConfiguration PaperworkConfiguration { get; set; }

        public UserProgram[] UserPrograms { get; set; }

        public GroupConfiguration GroupConfiguration { get; set; }

        public DateTimeSampleConfiguration DateTimeSampleConfiguration { get; set; }

        public MaximumSamples MaximumSamples { get; set; }

        public FieldsFrozen FieldsFrozen { get; set; }

        public DistanceLimit DistanceLimit { get; set; }

        public InitialState InitialState { get; set; }
    }

    public class SampleLoginConfigurationModel : SampleLoginConfiguration, ICustomField, ICloneable
    {
        public string MappingFieldName { get; set; }

        public string FriendlyFieldName { get; set; }

        public UserFieldConfig UserFieldConfig { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. String and value members are independent
        /// afterwards, but the UserFieldConfig instance and any reference-typed members inherited
        /// from SampleLoginConfiguration are shared with the original. Editing
        /// clone.UserFieldConfig.IsNullable therefore also changes the source.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class LocationListSearchConfigurationModel : LocationListSearchConfiguration, ICustomField
    {
        public string MappingFieldName { get; set; }

        public string FriendlyFieldName { get; set; }

        public UserFieldConfig UserFieldConfig { get; set; }
    }

    /// <summary>
    /// Unlike the two classes above, this carries no UserFieldConfig, so search fields have no type
    /// or length data here.
    /// </summary>
    public class AnalysisSearchConfigurationModel : AnalysisSearchConfiguration, ICustomField
    {
        public string MappingFieldName { get; set; }

        public string FriendlyFieldName { get; set; }
    }

    public class UserFieldConfig
    {
        public string DataType { get; set; }

        /// <summary>
        /// Null means no length is recorded, as distinct from a length of zero.
        /// </summary>
        public int? DataLength { get; set; }

        public bool IsNullable { get; set; }
    }

    /// <summary>
    /// Represent an view model for location when tested sample is created from login method
    /// </summary>
    public class SampleLoginLocationModel
    {
        public string LocationCode { get; set; }

        /// <summary>
        /// Keyed by string with untyped object values, so callers must cast or convert each entry
        /// themselves.
        /// </summary>
        public IDictionary<string, object> Fields { get; set; }

        public IDictionary<string, object> UserFields { get; set; }

        public IEnumerable<JObject> Analyses { get; set; }

        public IEnumerable<AttachmentWithUserModel> Attachments { get; set; }

        public IEnumerable<SpecFieldModel> SpecFields { get; set; }

        public IEnumerable<CalculationModel> Calculations { get; set; }
    }
}
