/*
 * Maps an entity name to its table and to the audit trail configuration name and object type used
 * for it.
 */
namespace CalroTec.Models
{
    internal class WFEntityTableModel
    {
        public WFEntityTableModel(string name, string tableName)
        {
            Name = name;
            TableName = tableName;
            // The short constructor reuses the entity name for both audit fields; for example,
            // ("X", "T") gives X as both configuration name and object type.
            AuditTrailConfigurationName = name;
            AuditTrailObjectType = name;
        }

        public WFEntityTableModel(string name, string tableName, string auditTrailConfigurationName, string auditTrailObjectType)
        {
            Name = name;
            TableName = tableName;
            AuditTrailConfigurationName = auditTrailConfigurationName;
            AuditTrailObjectType = auditTrailObjectType;
        }

        public string Name { get; private set; }
        public string TableName { get; private set; }
        public string AuditTrailConfigurationName { get; private set; }
        public string AuditTrailObjectType { get; private set; }

        /// <summary>
        /// Returns the table name, so string interpolation of the model yields the table.
        /// </summary>
        public override string ToString()
        {
            return TableName;
        }
    }
}
