namespace Priletor.Online.Common.FieldMaps
{
    /// <summary>
    /// Values are implicit starting at WebName = 0, so keep the existing order stable.
    /// </summary>
    public enum FieldMapType
    {
        WebName,
        MobileName,
        /// <summary>
        /// Name of query column that represents entity's field
        /// </summary>
        QueryAlias,
        /// <summary>
        /// Name of table column that represents entity's field
        /// </summary>
        ColumnName,
        /// <summary>
        /// Name of table column that relatively represents entity's field.
        /// Mainly used when entity's field cannot be mapped to particular column
        /// so Sorting logic is changed.
        /// </summary>
        RelativeCol
    }
}
