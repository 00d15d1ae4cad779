using System;

namespace Priletor.Online.Models.ResultModels
{
    /// <summary>
    /// Модель розширеного наративного результату, використовується при збереженні результату
    /// </summary>
    public class NarrativeResultModel
    {
        /// <summary>
        /// Sample and analysis key, with Hsec, identifying the result to save.
        /// </summary>
        public string SampleId { get; set; }
        /// <summary>
        /// ACode
        /// </summary>
        public string AnalysisCode { get; set; }

        /// <summary>
        /// Hsec is part of the key, as it is in ResultUpdateOrInsertModel.
        /// </summary>
        public long Hsec { get; set; }

        /// <summary>
        /// Наративний результат
        /// </summary>
        public string NarativeResult { get; set; }

        /// <summary>
        /// Чексума результату
        /// </summary>
        public string ResultChecksum { get; set; }

        /// <summary>
        /// ChecksumVersion
        /// </summary>
        public int ChecksumVersion { get; set; }

        /// <summary>
        /// Аналітичний референс
        /// </summary>
        public string Aref { get; set; }

        /// <summary>
        /// Дата модифікації
        /// </summary>
        public DateTime? Modified { get; set; }
    }
}
