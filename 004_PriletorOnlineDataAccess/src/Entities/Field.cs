/*
 * An entity that describes one displayable column: its type, length, nullability and display mode,
 * plus audit fields. PageFields and UserFields hold the PageField and UserField rows that refer to
 * it.
 */
using System;
using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A column that pages can show: a table column or a user field. Mapped to CIM_Fields by
    /// FieldConfiguration.
    /// </summary>
    public class Field
    {
        public Field()
        {
            // Empty collections let a new Field take PageField and UserField rows without null
            // checks.
            PageFields = new List<PageField>();
            UserFields = new List<UserField>();
        }

        public int Id { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// ColumnId, DataLength and IsNullable are nullable, so a field may have no column number,
        /// no length and no nullability value.
        /// </summary>
        public int? ColumnId { get; set; }
        public string ColumnName { get; set; }
        public string FieldName { get; set; }
        public string DataType { get; set; }
        public int? DataLength { get; set; }
        public bool? IsNullable { get; set; }
        public string DisplayMode { get; set; }
        public bool IsUserField { get; set; }
        public string FriendlyFieldName { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Reverse navigation
        public virtual ICollection<PageField> PageFields { get; set; }
        public virtual ICollection<UserField> UserFields { get; set; }
    }
}
