using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models
{
    /// <summary>
    /// A validation error of one field of a saved entity. Name starts with the field, followed by
    /// the keys, so a caller that cuts Name at the first '|' gets the field.
    /// </summary>
    public class FieldValidationModel<TField> : EntityValidationModel
    {
        public FieldValidationModel(EntityType entityType, TField field, string message, params object[] keys)
            : base(entityType, message, keys)
        {
            Field = field;
            Name = string.Join("|", new object[] { field is System.Enum e ? e.GetTitle() : field?.ToString() }.Concat(Keys));
        }

        public TField Field { get; }

        /// <summary>
        /// The value of the field this one was checked against, e.g. the start date of an end date.
        /// </summary>
        public object RelatedFieldValue { get; set; }
    }

    /// <summary>
    /// A validation error of a sample field.
    /// </summary>
    public class SampleFieldValidationModel : FieldValidationModel<SampleField>
    {
        public SampleFieldValidationModel(SampleField field, string message, params object[] keys)
            : base(EntityType.Sample, field, message, keys)
        {
        }
    }

    /// <summary>
    /// A validation error of a sample user field, named by its column.
    /// </summary>
    public class SampleUserFieldValidationModel : FieldValidationModel<string>
    {
        public SampleUserFieldValidationModel(string field, string message, params object[] keys)
            : base(EntityType.Sample, field, message, keys)
        {
        }
    }

    /// <summary>
    /// A validation error of an analysis field.
    /// </summary>
    public class AnalysisFieldValidationModel : FieldValidationModel<AnalysisField>
    {
        public AnalysisFieldValidationModel(AnalysisField field, string message, params object[] keys)
            : base(EntityType.Analysis, field, message, keys)
        {
        }
    }

    /// <summary>
    /// A validation error of a result field.
    /// </summary>
    public class ResultFieldValidationModel : FieldValidationModel<ResultField>
    {
        public ResultFieldValidationModel(ResultField field, string message, params object[] keys)
            : base(EntityType.Result, field, message, keys)
        {
        }
    }
}
