namespace Priletor.Online.Models.ResultModels
{
    /// <summary>
    /// Writes a newly generated checksum for one result, keyed by sample, analysis, analyte,
    /// replicate and result part.
    /// </summary>
    public class ResultUpdateChecksumModel
    {
        public string Sampno { get; set; }

        public string Acode { get; set; }

        public string Analyte { get; set; }

        /// <summary>
        /// repl_num
        /// </summary>
        public int ReplNum { get; set; }

        /// <summary>
        /// Результат без реплик - "MEAN_AVG", с репликами - 'REP NN',
        /// где nn от 1 до 99 (это поле Result_part в ANALY_A)
        /// </summary>
        public string ResultPart { get; set; }

        /// <summary>
        /// Сгенерированыий чексумма
        /// </summary>
        public string ResultChecksum { get; set; }

        /// <summary>
        /// Версия генерации чексуммы
        /// </summary>
        public int ChecksumVersion { get; set; }
    }
}
