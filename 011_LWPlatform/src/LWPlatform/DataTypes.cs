namespace LWPlatform
{
    /// <summary>
    /// The PROPERTYDATATYPE texts that LWAudit matches, as written to the property table from
    /// LWAuditFactory.PropertyDataTypeEnum names, plus INTEGER.
    /// </summary>
    public static class DataTypes
    {
        public const string STRING = "STRING";
        public const string CHAR = "CHAR";
        public const string BYTE = "BYTE";
        public const string TEXT = "TEXT";
        public const string FLOAT = "FLOAT";
        public const string DECIMAL = "DECIMAL";
        public const string DOUBLE = "DOUBLE";
        public const string SINGLE = "SINGLE";
        public const string INT = "INT";
        public const string INTEGER = "INTEGER";
        public const string INT16 = "INT16";
        public const string INT32 = "INT32";
        public const string INT64 = "INT64";
        public const string LONG = "LONG";
        public const string DATE = "DATE";
        public const string DATETIME = "DATETIME";
    }
}
