using System;

namespace Priletor.Online.Models.SampleLoginModels
{
    /// <summary>
    /// Групи на попередній реєстрації (Прелог). Процедура Modern_SampleLogin_GetPLHeaders
    /// </summary>
    public class SamplePreLoginGroupHeaderModel
    {
        /// <summary>
        /// Назва групи
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Опис групи
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Дата та час останньої модифікації
        /// </summary>
        public DateTime ModDate { get; set; }

        /// <summary>
        /// Категорія групи
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Код останнього модифікатора
        /// </summary>
        public string ModUser { get; set; }

        /// <summary>
        /// Поточний статус на активність модифікатора
        /// </summary>
        public string ModUserCurrentState { get; set; }

        /// <summary>
        /// Посилання на фото модифікатора
        /// </summary>
        public string ModUserPhoto { get; set; }

        /// <summary>
        /// Фотолінк модифікатора
        /// </summary>
        public string ModUserLink { get; set; }

        /// <summary>
        /// Кількість наборів аналізів
        /// </summary>
        public int Total { get; set; }
    }
}
