using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models.PageModels
{
    /// <summary>
    /// Customizable page and its name.
    /// </summary>
    public class PageModel : BaseModel
    {
        public CustomizablePage Page { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Field in a user's page layout with its display name and order.
    /// </summary>
    public class UserPageModel
    {
        public FieldModel Field { get; set; }

        public string DisplayFieldName { get; set; }

        public int OrderNumber { get; set; }
    }

    /// <summary>
    /// Page field with the table and column it maps to.
    /// </summary>
    public class FieldModel
    {
        public int Id { get; set; }

        public string PageName { get; set; }

        public string TableName { get; set; }

        public string ColumnName { get; set; }

        public int ColumnId { get; set; }

        /// <summary>
        /// Фронтовое название
        /// </summary>
        public string FieldName { get; set; }

        public string DataType { get; set; }

        /// <summary>
        /// DataLength == -1 and DataCategory == DataCategory.Varchar значит тип varchar(max) 
        /// DataLength == -1 and DataCategory == DataCategory.Varbinary значит тип varbinary(max) 
        /// </summary>
        public int? DataLength { get; set; }

        public bool IsNullable { get; set; }

        /// <summary>
        /// Use <see cref="DisplayModeValues"/> to find out proper value
        /// </summary>
        public string DisplayMode { get; set; }

        /// <summary>
        /// True when user_field is 1; null maps to false.
        /// </summary>
        public bool IsUserField { get; set; } // user_field - 1 | user_field - null  - 0

        public string FriendlyFieldName { get; set; }

        public string Title { get; set; }

        public bool IsDesktopFieldName { get; set; }
    }
}
