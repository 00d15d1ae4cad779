/*
 * Full view of one result. It extends the checksum fields from ResultChecksumModel with dates, the
 * raw value, dilution, unit, method, specification limits and the analyst. ViolationUser and
 * ViolationDate, declared here, go with the inherited ViolationType and ViolationValue.
 */
using System;

namespace Priletor.Online.Models.ResultModels
{
    public class ResultModel: ResultChecksumModel
    {
        public bool IsResult { get; set; }

        public bool FromSpecification { get; set; }

        /// <summary>
        /// Признак наличия репликатов
        /// </summary>
        public bool HasReplicates { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string RawResult { get; set; }

        /// <summary>
        /// Not nullable, so an unset factor reads as 0, unlike the nullable DilutionFactor on
        /// ResultOriginModel.
        /// </summary>
        public float DilutionFactor { get; set; }

        public string Unit { get; set; }

        public string Method { get; set; }

        public string LowerSpecification { get; set; }

        public string LowerWarning { get; set; }

        public string Target { get; set; }

        public string UpperWarning { get; set; }

        public string UpperSpecification { get; set; }

        public string Checksum { get; set; }

        public string CasNumb { get; set; }

        public UserModel Analyst { get; set; }

        /// <summary>
        /// Пользователь вызвавший нарушение спецификации 
        /// </summary>
        public UserModel ViolationUser { get; set; }

        /// <summary>
        /// Дата нарушения
        /// </summary>
        public DateTime? ViolationDate { get; set; }
    }
}
