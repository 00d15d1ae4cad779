/*
 * Holds user-facing message texts as public string constants: preambles and reasons for limited
 * page access, ownership-rule states, signature requirements, and general validation and conflict
 * errors. Every value is a fixed English literal; nothing in the class picks a language.
 */
namespace Priletor.Online.Common.I18n
{
    /// <summary>
    /// Each const value is copied at compile time into any assembly that reads it. Changing a text
    /// here therefore has no effect on an already built consuming assembly until that assembly is
    /// recompiled.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The two page preambles end with a colon, and the reason strings below them have no
        /// closing period, while most of the later messages do end with one.
        /// </summary>
        public const string PAGE_NOT_ACCESSIBLE = "This page is not available due to:";
        public const string PAGE_READ_ONLY_ACCESS = "This page is only available in read mode due to:";
        /// <summary>
        /// These two reasons match OBJECT_NOT_FOUND and OBJECT_ALREADY_EXIST below except for the
        /// final period, so the pairs are not interchangeable when text is compared exactly.
        /// </summary>
        public const string PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON = "Object not found";
        public const string PAGE_LIMITED_ACCESS_OBJECT_ALREADY_EXIST_REASON = "Object already exist";
        public const string PAGE_LIMITED_ACCESS_ROLE_REASON = "Role permissions (admins define these under role management in eLIMS product)";
        public const string PAGE_LIMITED_ACCESS_TRAINING_RULES_REASON = "Personnel training rules associated with this analysis (admins define these rules in the personnel training application)";
        public const string PAGE_ANALYSIS_LIMITED_TYPE_REASON = "Analysis type (group analyses can not be edited)";
        public const string PAGE_ANALYSIS_LIMITED_OWNERSHIP_REASON = "Analysis ownership rules (admins define these in the Analysis list maintenance application)";
        public const string PAGE_SAMPLE_LIMITED_OWNERSHIP_REASON = "Sample ownership rules (admins define these in the Location code maintenance application)";

        /// <summary>
        /// Sample and analysis rules each get an active and an inactive message that differ only in
        /// the last word.
        /// </summary>
        public const string OWNERSHIP_SAMPLE_ACTIVE = "Sample ownership rules are active.";
        public const string OWNERSHIP_SAMPLE_INACTIVE = "Sample ownership rules are inactive.";
        public const string OWNERSHIP_ANALYSIS_ACTIVE = "Analysis ownership rules are active.";
        public const string OWNERSHIP_ANALYSIS_INACTIVE = "Analysis ownership rules are inactive.";
        public const string ELECTRONIC_SIGNATURE_IS_REQUIRED = "Electronic signature is required.";
        public const string ELECTRONIC_SIGNATURE_COMMENT_IS_REQUIRED = "Electronic signature comment is required.";
        public const string OBJECT_NOT_FOUND = "Object not found.";
        public const string OBJECT_ALREADY_EXIST = "Object already exist.";
        public const string COLLECTION_GROUP_NAME_ALREADY_EXIST = "Collection group name already exist.";
        public const string COLLECTION_GROUP_NAME_REQUIRED = "Collection group name is required.";
        public const string OBJECT_WAS_CHANGED = "Object was changed by another user.";
        public const string MODEL_NOT_FOUND = "Model not found.";
        public const string OPERATION_NOT_ALLOWED = "Operation is not allowed.";
        public const string PICKLIST_VALUE_ONLY = "Value must be from picklist.";
        /// <summary>
        /// Unlike the messages around it, this is an upper-case value text, and GROUP_NAME_EVERYONE
        /// below is a group name; neither ends with a period.
        /// </summary>
        public const string DEFAULT_ND_REPLACE_VALUE = "NOT DETECTED";
        public const string AUDIT_TRAILS_SILENT_MODE = "Audited in Silent mode";
        public const string FIELD_IS_REQUIRED = "Field is required.";
        public const string FIELD_IS_READONLY = "Field is readonly.";
        public const string UPPERCASE_REQUIRED = "The value must be uppercase.";
        public const string LENGTH_EXCEEDED = "String length exceeded.";
        public const string INVALID_VALUE = "Invalid value.";
        public const string GROUP_NAME_EVERYONE = "Everyone";
        public const string RESTRICTED_TO_ASCII = "Only ASCII characters are allowed.";
        public const string RESTRICTED_TO_LATIN1 = "Only Latin1 characters are allowed.";
        /// <summary>
        /// These three sample messages and VALIDATION_END_DATE_TO_START_DATE have no closing
        /// period, unlike their neighbours.
        /// </summary>
        public const string SAMPLE_ALREADY_IN_GROUP = "Sample is already included in other collection group";
        public const string SAMPLE_DOES_NOT_EXIST = "Sample does not exist";
        public const string SAMPLE_ALREADY_REVIEWED = "Sample is already reviewed";
        public const string CUSTOM_LOGBATCH_NOT_ALLOWED = "Custom Log Batch are not allowed.";
        public const string VALIDATION_ERRORS_DETECTED = "One or more validation errors were detected.";
        public const string SAMPLE_CANNOT_BE_REVIEWED = "Sample cannot be reviewed.";
        public const string VALIDATION_END_DATE_TO_START_DATE = "End date should be equal or later than start date";
    }
}
