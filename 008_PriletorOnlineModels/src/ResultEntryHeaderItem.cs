/*
 * Describes one column of the result entry page: its code, display mode, alias name, read-only
 * flag, column number, source table and select expression. Both parameterized constructors chain
 * to the parameterless one, which guarantees a non-null Name and a Plain display mode; they then
 * overwrite both values. Clone gives each copy its own Name, so changing one item's alias does not
 * reach the other.
 */
using System;
using Priletor.Online.Common.Enums;
using Priletor.Online.Enums;

namespace Priletor.Online.Models
{
    public class ResultEntryHeaderItem : ICloneable
    {
        /// <summary>The unique ID when field edited on result entry page to avoid ALIAS conflicts while saving</summary>
        public string Code { get; set; }

        /// <summary>
        /// Display mode of the column, defaulting to Plain (shown as text).
        /// </summary>
        public DisplayMode DataType { get; set; }

        public AliasItemNameModel Name { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>Set the ColumnNumber where the ResultEntryHeaderItems planned to appear on the header</summary>
        public int Number { get; set; }

        public ResultEntrySourceTables SourceTable { get; set; }

        public string SelectExpression { get; set; }

        public bool IsCustomSelectExpression { get; set; }

        /// <summary>
        /// Code, Number, SourceTable, SelectExpression and both flags keep their type defaults
        /// here.
        /// </summary>
        public ResultEntryHeaderItem()
        {
            Name = new AliasItemNameModel();
            DataType = DisplayMode.Plain;
        }

        /// <summary>
        /// Builds Name from name with the true flag. Neither this constructor nor the next one sets
        /// Number, so it stays 0 until it is assigned.
        /// </summary>
        public ResultEntryHeaderItem(string code, DisplayMode dataType, string name, ResultEntrySourceTables sourceTable,
            string selectExpression, bool isCustomSelectExpression = false, bool isReadOnly = false) : this()
        {
            Code = code;
            DataType = dataType;
            Name = new AliasItemNameModel(name, true);
            SelectExpression = selectExpression;
            SourceTable = sourceTable;
            IsReadOnly = isReadOnly;
            IsCustomSelectExpression = isCustomSelectExpression;
        }

        /// <summary>
        /// Works like the previous constructor, except that Name gets a separate display name.
        /// </summary>
        public ResultEntryHeaderItem(string code, DisplayMode dataType, string name, string displayName,
            ResultEntrySourceTables sourceTable,
            string selectExpression, bool isCustomSelectExpression = false, bool isReadOnly = false) : this()
        {
            Code = code;
            DataType = dataType;
            Name = new AliasItemNameModel(name, displayName);
            SelectExpression = selectExpression;
            SourceTable = sourceTable;
            IsReadOnly = isReadOnly;
            IsCustomSelectExpression = isCustomSelectExpression;
        }

        /// <summary>
        /// MemberwiseClone copies each field as it is, which already separates the strings, enums,
        /// ints and bools. Name is the only class-typed field, so it is rebuilt from FieldName and
        /// DisplayName. Name must not be null when this method is called.
        /// </summary>
        public object Clone()
        {
            var copy = MemberwiseClone() as ResultEntryHeaderItem;
            copy.Name = new AliasItemNameModel(Name.FieldName, Name.DisplayName);
            return copy;
        }
    }

}
