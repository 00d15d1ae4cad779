namespace Priletor.Online.Models.PageModels
{
    /// <summary>
    /// Links a field to a customizable page, with per-page flags.
    /// </summary>
    public class PageFieldModel : BaseModel
    {
        public int PageId { get; set; }

        public int FieldId { get; set; }

        /// <summary>
        /// Является дефолтным
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Является дефолтным для фильтра
        /// </summary>
        public bool IsDefaultFilter { get; set; }

        /// <summary>
        /// Только для чтения
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Можно ли для поля добавлять пользовательские списки
        /// </summary>
        public bool CanHavePickList { get; set; }

        /// <summary>
        /// Можно ли выбирать дефолтные списки для поля
        /// </summary>
        public bool CanHaveDefaultPickList { get; set; }
    }

    /// <summary>
    /// Adds column metadata so callers need not look up the field.
    /// </summary>
    public class PageFieldWithFieldNameModel : PageFieldModel
    {
        /// <summary>
        /// Название колонки
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Тип данных колонки
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Дружественное название колонки
        /// </summary>
        public string FriendlyFieldName { get; set; }

        /// <summary>
        /// Есть ли относительно филда пейдж-алиас
        /// </summary>
        public bool HasAlias { get; set; }

        /// <summary>
        /// Same flag as FieldModel.IsDesktopFieldName.
        /// </summary>
        public bool IsDesktopFieldName { get; set; }
    }
}
