/*
 * XML-mapped parameter and prompt types for log batches, plus JSON models for a log batch's
 * shared, create, update, read and move data. Each XML type keeps a typed member and exposes a
 * string property under the XmlAttribute; the setter converts the text (Convert.ToBoolean, int or
 * decimal TryParse, DateTime.Parse) and the getter turns it back with ToString. LogBatchBaseModel
 * holds shared fields, LogBatchCreateModel adds the mail list and added items and can be built
 * from a LogBatchUpdateModel, and LogBatchModel extends the create model with creator, modifier,
 * attachment, comment and sample data.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.SampleModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Priletor.Online.Models.BatchesModels
{
    /// <summary>
    /// One log batch parameter read from XML attributes; Type and Switch are string views over the
    /// type and _switch members.
    /// </summary>
    public class Parametr
    {
        [XmlAttribute("PARAMETERVALUE")]
        public string Value { get; set; }
        [XmlAttribute("PARAMETERTYPE")]
        public string Type
        {
            // The getter returns type.GetTitle() rather than the enum name, so the text read back
            // comes from GetTitle and need not equal the string that was set.
            get => type.GetTitle();
            set
            {
                // Case-insensitive; on unknown text TryParse leaves type at the enum's zero value
                // and raises no error, and a numeric string parses even when no named member has
                // that value.
                Enum.TryParse(value, true, out type);
            }
        }
        [XmlAttribute("PROMPT")]
        public string Prompt { get; set; }
        [XmlAttribute("Switch")]
        public string Switch
        {
            // bool.ToString gives "True" or "False", which the setter accepts on the way back in.
            get => _switch.ToString();
            // Convert.ToBoolean accepts "true" or "false" in any case and turns null into false,
            // but throws FormatException on other text such as "1" or "yes", which makes XML
            // deserialization fail.
            set => _switch = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
        [XmlAttribute("SERIALNO")]
        public string SerialNo { get; set; }

        [XmlElement("VALIDATION", typeof(ParameterValidation))]
        public ParameterValidation ParameterValidation { get; set; }

        /// <summary>
        /// As a public field with no XmlIgnore, it is also picked up by XmlSerializer, as a child
        /// element named type.
        /// </summary>
        public Priletor.Online.Enums.LogBatchParameterTypeEnum type;
        public bool _switch { get; set; }
    }

    public class ParameterValidation
    {
        [XmlAttribute("VALIDATIONRULE")]
        public string Validate
        {
            get => validate.ToString();
            // Same Convert.ToBoolean rule as Parametr.Switch: only true or false text is accepted.
            set => validate = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        [XmlElement("TEXT", typeof(TextParams))]
        public TextParams TextParams { get; set; }
        [XmlElement("NUMBER", typeof(NumberParams))]
        public NumberParams NumberParams { get; set; }
        [XmlElement("DATE", typeof(DateParams))]
        public DateParams DateParams { get; set; }
        [XmlElement("PICKLIST", typeof(PickListParams))]
        public PickListParams PickListParams { get; set; }

        public bool validate;
    }

    public class TextParams
    {
        [XmlAttribute("MAXLENGTH")]
        public string MaximumLength
        {
            get => Maxlength.ToString();
            set
            {
                // "20" gives 20, while "abc" or "" gives 0; an absent attribute never calls the
                // setter and also leaves 0, so 0 cannot be told apart from an invalid value.
                Maxlength = int.TryParse(value, out var res) ? res : 0;
            }
        }

        public int Maxlength { get; set; }

        [XmlAttribute("UpperCase")]
        public string UpperCase
        {
            get => UpperC.ToString();
            // UpperCase follows the same true/false text rule.
            set => UpperC = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public bool UpperC;
    }

    public class NumberParams
    {
        [XmlAttribute("MINVALUE")]
        public string MinValue
        {
            // Formats with the current culture, so the text written depends on the machine's
            // culture.
            get => Min.ToString();
            set
            {
                // decimal.TryParse here uses the current culture, unlike the invariant culture
                // used for booleans and dates, so the same text can give a different number under
                // another culture; failures become 0.
                Min = decimal.TryParse(value, out var res) ? res : 0;
            }
        }
        public decimal Min { get; set; }

        [XmlAttribute("MAXVALUE")]
        public string MaxValue
        {
            get => Max.ToString();
            set
            {
                Max = decimal.TryParse(value, out var res) ? res : 0;
            }
        }
        public decimal Max { get; set; }
    }

    public class DateParams
    {
        [XmlAttribute("MINDATE")]
        public string XMinDate
        {
            get
            {
                // A null MinDate gives a null string, and XmlSerializer writes no attribute for a
                // null string.
                return MinDate?.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // Empty or missing text leaves MinDate null; any other text is parsed with the
                // invariant culture and throws FormatException if it is not a date, failing the
                // XML read.
                MinDate = !string.IsNullOrEmpty(value) ? DateTime.Parse(value, CultureInfo.InvariantCulture) : (DateTime?)null;
            }
        }
        [XmlAttribute("MAXDATE")]
        public string XMaxDate
        {
            get
            {
                return MaxDate?.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // Same parsing rule as XMinDate.
                MaxDate = !string.IsNullOrEmpty(value) ? DateTime.Parse(value, CultureInfo.InvariantCulture) : (DateTime?)null;
            }
        }
        [XmlAttribute("OPERATOR")]
        public string OperatorName { get; set; }
        /// <summary>
        /// Typed dates behind XMinDate and XMaxDate; null when the attribute was empty or absent.
        /// </summary>
        public DateTime? MinDate;
        public DateTime? MaxDate;
    }

    public class PickListParams
    {
        [XmlAttribute("ISINCLUSIVE")]
        public string IsInclusive
        {
            get => isInclusive.ToString();
            // ISINCLUSIVE follows the same true/false text rule.
            set => isInclusive = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public bool isInclusive { get; set; }
    }

    /// <summary>
    /// Prompt with a serial number and SIFORM id; its attribute is spelled SWITCH in upper case,
    /// unlike Parametr's "Switch", and XML attribute names are case-sensitive.
    /// </summary>
    public class SpecInfoPrompt
    {
        [XmlAttribute("PROMPT")]
        public string Prompt { get; set; }

        [XmlAttribute("SWITCH")]
        public string Switch
        {
            get => _switch.ToString();
            set => _switch = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        [XmlAttribute("SERIALNO")]
        public string SerialNo { get; set; }

        [XmlAttribute("SIFORM")]
        public string SiFormId { get; set; }

        public bool _switch { get; set; }
    }

    /// <summary>
    /// Prompt carrying a DOCOBJVALUE, with the same upper-case SWITCH attribute and boolean
    /// conversion as SpecInfoPrompt.
    /// </summary>
    public class DocObjectPrompt
    {
        [XmlAttribute("SERIALNO")]
        public string SerialNo { get; set; }

        [XmlAttribute("PROMPT")]
        public string Prompt { get; set; }

        [XmlAttribute("DOCOBJVALUE")]
        public string DocObjValue { get; set; }

        [XmlAttribute("SWITCH")]
        public string Switch
        {
            get => _switch.ToString();
            set => _switch = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public bool _switch { get; set; }
    }

    public class LogBatchModel : LogBatchCreateModel
    {
        /// <summary>
        /// Only SpecFields, Comments, Samples, Parameters and Attachments start as empty lists;
        /// SpecFieldGroups, MailList, CommentsChanged and SpecialInfoBlocsAdded stay null until
        /// assigned.
        /// </summary>
        public LogBatchModel()
        {
            SpecFields = new List<SpecFieldModel>();
            Comments = new List<CommentUserInfo>();
            Samples = new List<SampleOutputModel>();
            Parameters = new List<GroupParameter>();
            Attachments = new List<FileDataModel>();
        }

        /// <summary>
        /// Non-nullable DateTime serialized as createDate, so a missing value reads as
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("createDate")]
        public DateTime CreatedDate { get; set; }
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }
        [JsonProperty("createdByCurrentState")]
        public string CreatedByCurrentState { get; set; }
        [JsonProperty("createdByPhoto")]
        public string CreatedByPhoto { get; set; }
        [JsonProperty("createdByLink")]
        public string CreatedByLink { get; set; }
        [JsonProperty("modUser")]
        public string ModUser { get; set; }
        [JsonProperty("modUserCurrentState")]
        public string ModUserCurrentState { get; set; }
        [JsonProperty("modUserPhoto")]
        public string ModUserPhoto { get; set; }
        [JsonProperty("modUserLink")]
        public string ModUserLink { get; set; }
        [JsonProperty("attachments")]
        public IEnumerable<FileInfoModel> Attachments { get; set; }
        [JsonProperty("comments")]
        public IEnumerable<CommentUserInfo> Comments { get; set; }
        [JsonProperty("specFieldGroups")]
        public IEnumerable<SpecFieldGroupModel> SpecFieldGroups { get; set; }
        [JsonProperty("samples")]
        public IEnumerable<SampleOutputModel> Samples { get; set; }
        /// <summary>
        /// Serialized as logBatchPromptsReduced rather than the property name.
        /// </summary>
        [JsonProperty("logBatchPromptsReduced")]
        public bool PromptsReduced { get; set; } = false;
    }

    /// <summary>
    /// Update request sent as a diff: deleted items are given as strings, changed and added items
    /// as models, plus a mail list diff, a force flag and an audit reason.
    /// </summary>
    public class LogBatchUpdateModel : LogBatchBaseModel
    {
        public IEnumerable<string> CommentsDeleted { get; set; }
        public IEnumerable<string> SamplesDeleted { get; set; }
        public IEnumerable<string> SpecFieldsDeleted { get; set; }
        public IEnumerable<string> ParametersDeleted { get; set; }
        public MailListsDiffModel MailListsDiff { get; set; }
        public bool ForceUpdate { get; set; }
        public AuditTrailReasonModel Reason { get; set; }
        public IEnumerable<LabObjCommentModel> CommentsChanged { get; set; }
        public IEnumerable<SpecFieldGroupModel> SpecialInfoBlocsAdded { get; set; }
        public IEnumerable<SpecFieldGroupModel> SpecialInfoBlocsChanged { get; set; }
        public IEnumerable<string> SpecialInfoBlocsDeleted { get; set; }
    }

    public class LogBatchCreateModel : LogBatchBaseModel
    {
        public LogBatchCreateModel()
        {
        }

        /// <summary>
        /// Copies group id, name, state, special fields, parameters and attachment diff, keeps only
        /// the added side of the mail list diff, and turns null sequences into empty lists;
        /// deletions, ModDate, GrpType, ForceUpdate and Reason are not carried over.
        /// </summary>
        public LogBatchCreateModel(LogBatchUpdateModel updateModel)
        {
            GroupId = updateModel.GroupId;
            // A null MailListsDiff or a null Added both end up as an empty list.
            MailList = updateModel.MailListsDiff?.Added ?? new List<MailModel>();
            CommentsChanged = updateModel.CommentsChanged ?? new List<LabObjCommentModel>();
            SpecialInfoBlocsAdded = updateModel.SpecialInfoBlocsAdded ?? new List<SpecFieldGroupModel>();
            SpecFields = updateModel.SpecFields ?? new List<SpecFieldModel>();
            CurrentState = updateModel.CurrentState;
            AttachmentsDiff = updateModel.AttachmentsDiff;
            Name = updateModel.Name;
            // Assigned without a null fallback, so Parameters, like AttachmentsDiff, stays null
            // when the update has none; all copied sequences are the same instances, not copies.
            Parameters = updateModel.Parameters;
        }

        [JsonProperty("mailList")]
        public IEnumerable<MailModel> MailList { get; set; }
        public IEnumerable<LabObjCommentModel> CommentsChanged { get; set; }
        public IEnumerable<SpecFieldGroupModel> SpecialInfoBlocsAdded { get; set; }
    }

    /// <summary>
    /// Fields shared by the create, update and read models; JSON names differ from property names,
    /// e.g. Name is sent as title and GroupId as grpId.
    /// </summary>
    public class LogBatchBaseModel
    {
        [JsonProperty("grpId")]
        public string GroupId { get; set; }
        [JsonProperty("grpType")]
        public string GrpType { get; set; }
        [JsonProperty("title")]
        public string Name { get; set; }
        [JsonProperty("currentState")]
        public string CurrentState { get; set; }
        /// <summary>
        /// No JsonProperty and non-nullable, so it defaults to DateTime.MinValue when not set.
        /// </summary>
        public DateTime ModDate { get; set; }
        [JsonProperty("specFieldsChanged")]
        public IEnumerable<SpecFieldModel> SpecFields { get; set; }
        [JsonProperty("parametersChanged")]
        public IEnumerable<GroupParameter> Parameters { get; set; }
        [JsonProperty("attachmentsDiff")]
        public AttachmentsDiffModel AttachmentsDiff { get; set; }
    }

    /// <summary>
    /// Pairs a GroupId with a string array of samples and an audit reason.
    /// </summary>
    public class LogBatchMoveToModel
    {
        public string GroupId { get; set; }
        public string[] Samples { get; set; }
        public AuditTrailReasonModel Reason { get; set; }
    }

    /// <summary>
    /// Two string properties, SYSMGROPT and SYSMGRVAL, with no conversion or logic.
    /// </summary>
    public class LogBatchSysCgfModel
    {
        public string SYSMGROPT { get; set; }
        public string SYSMGRVAL { get; set; }
    }

}
