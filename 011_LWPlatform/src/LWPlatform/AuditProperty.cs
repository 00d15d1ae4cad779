namespace LWPlatform
{
    /// <summary>
    /// One changed property handed to LWAuditFactory.Add: its name, its data type and its old and
    /// new values as text. ObjectType and ObjectId are read only by the overloads that take no
    /// object type of their own, where one list can span several objects.
    /// </summary>
    public class AuditProperty
    {
        public string PropertyName { get; set; }

        public LWAuditFactory.PropertyDataTypeEnum DataType { get; set; }

        public string OriginalValue { get; set; }

        public string NewValue { get; set; }

        public string ObjectType { get; set; }

        public string ObjectId { get; set; }
    }
}
