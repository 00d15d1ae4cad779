using System.Collections.Generic;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.PickListModels
{
    /// <summary>
    /// Pick list row: list name, item number within it, item text and description.
    /// </summary>
    public class PickListNativeModel
    {
        public string PlName { get; set; }

        public int PlItemNo { get; set; }

        public string PlItem { get; set; }

        public string PlDescr { get; set; }
    }

    /// <summary>
    /// Same shape as PickListNativeModel, used for mobile synchronisation.
    /// </summary>
    public class PickListSyncModel : PickListNativeModel
    {
    }

    /// <summary>
    /// Фильтр со списками
    /// </summary>
    public class PickListFilter
    {
        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Имя списка
        /// </summary>
        public string PlName { get; set; }
    }
    
    /// <summary>
    /// Every member is optional; the PickListType null value means any type.
    /// </summary>
    public class PickListItemFilter
    {
        public PickListType? PickListType { get; set; }

        public string PickListItem { get; set; }

        public string PickListValue { get; set; }

        public PickListField PickListField { get; set; }
    }
    
    /// <summary>
    /// Модель списка
    /// </summary>
    public class PickListModel
    {
        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Имя списка
        /// </summary>
        public string PlName { get; set; }

        /// <summary>
        /// Количество элементов
        /// </summary>
        public int ItemsNumber { get; set; }

        /// <summary>
        /// Only the list named "SAMPNOTCOLREASONS" counts as default; the match is exact and
        /// case-sensitive.
        /// </summary>
        public bool IsDefault => PlName == ConfigurationConstants.DEAFULT_PICKLIST_NAME;

        /// <summary>
        /// Total is the row count for paging.
        /// </summary>
        public int Total { get; set; }
    }

    /// <summary>
    /// Модель независимого список
    /// </summary>
    public class PickListItemModel
    {
        /// <summary>
        /// Тип списка
        /// </summary>
        public PickListType PickListType { get; set; }

        /// <summary>
        /// Элемент списка
        /// </summary>
        public string PickListItem { get; set; }

        /// <summary>
        /// Значение
        /// </summary>
        public string PickListValue { get; set; }

        /// <summary>
        /// Total is the row count for paging.
        /// </summary>
        public int Total { get; set; }
    }
    
    /// <summary>
    /// Same shape as PickListNativeModel, used for batches.
    /// </summary>
    public class PickListBatchModel : PickListNativeModel
    {
    }

    /// <summary>
    /// Pick list names for result, secondary result and qualifier.
    /// </summary>
    public class PickListTypeModel
    {
        public string Result { get; set; }
        public string SecondaryResult { get; set; }
        public string Qualifier { get; set; }
    }

    /// <summary>
    /// Список значений для ФИО анализа
    /// </summary>
    public class SpecifiedPickListModel
    {
        /// <summary>
        /// Items starts empty, not null, so callers can enumerate without a null check.
        /// </summary>
        public SpecifiedPickListModel()
        {
            Items = new string[] {};
        }

        /// <summary>
        /// Если поле FreeInput имеет значение True, значит, указывать элемент списка в поле Items является необязательным
        /// </summary>
        public bool FreeInput { get; set; }
        
        public string Name { get; set; }
        public IEnumerable<string> Items { get; set; }
    }
}
