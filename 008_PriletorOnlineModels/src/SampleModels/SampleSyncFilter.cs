namespace Priletor.Online.Models.SampleModels
{
    /// <summary>
    /// Арраметри синхронізації
    /// </summary>
    public class SampleSyncFilter
    {
        /// <summary>
        ///Признак игнорирования проверки групп образцов
        /// </summary>
        public bool SkipSampleGroupsCheck { get; set; }

        /// <summary>
        /// Признак пропуска проверки спецификаций для результатов
        /// </summary>
        public bool SkipResultSpecifications { get; set; }

        /// <summary>
        /// Признак проверки по TrsSampNoToRestrictFieldInWeb
        /// </summary>
        public bool RestrictFields { get; set; }
    }
}
