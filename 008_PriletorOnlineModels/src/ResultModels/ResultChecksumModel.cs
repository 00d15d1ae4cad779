using System;
using Priletor.Online.Enums;

namespace Priletor.Online.Models.ResultModels
{
    /// <summary>
    /// Модель для данных участвующих в вычислении параметра CHECKSUM
    /// также возвращается в качестве ответа при обновлении результата
    /// </summary>
    public class ResultChecksumModel
    {
        /// <summary>
        /// SampleId
        /// </summary>
        public string SampleId { get; set; }

        /// <summary>
        /// Код аналіза
        /// </summary>
        public string AnalysisCode { get; set; }

        /// <summary>
        /// Аналит
        /// </summary>
        public string Analyte { get; set; }

        /// <summary>
        /// ГлавныйРезультат
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// ВторичныйРезультат
        /// </summary>
        public string SecondaryResult { get; set; }

        /// <summary>
        /// Квалификатор
        /// </summary>
        public string Qualify { get; set; }

        /// <summary>
        /// МИД
        /// </summary>
        public string MDL { get; set; }

        /// <summary>
        /// Тип нарушения установленного на результат
        /// </summary>
        public ResultViolationType? ViolationType { get; set; }

        /// <summary>
        /// Значение нарушения установленного на результат
        /// </summary>
        public string ViolationValue { get; set; }

        /// <summary>
        /// Дата модификации результата
        /// </summary>
        public DateTime ResultModifiedDate { get; set; }

        /// <summary>
        /// Пользователь модификации результата
        /// </summary>
        public string ResultModifiedUser { get; set; }

        /// <summary>
        /// ПЭК
        /// </summary>
        public string PQL { get; set; }
    }
}
