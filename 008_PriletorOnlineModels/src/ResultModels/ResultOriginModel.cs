/*
 * Nullable members such as DilutionFactor, StartDate, EndDate, HasValidResult and RModDate keep a
 * missing value as null instead of a type default. ViolationType is nullable too.
 */
using System;

namespace Priletor.Online.Models.ResultModels
{
    /// <summary>
    /// Результат из БД в общем виде. Содержит все поля необходимые для генерации CHECKSUM
    /// </summary>
    public class ResultOriginModel
    {
        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        /// <summary>
        /// ReplNum is an int here, as on ResultKeyModel. ResultRemoveModel and
        /// ResultUpdateOrInsertModel carry the replicate as a string.
        /// </summary>
        public int ReplNum { get; set; }

        /// <summary>
        /// Follows the convention described on ResultUpdateChecksumModel: MEAN_AVG without
        /// replicates, REP NN with them.
        /// </summary>
        public string ResultPart { get; set; }

        public string Result { get; set; }

        public string SecondaryResult { get; set; }

        public string Qualify { get; set; }

        public string MDL { get; set; }

        public Priletor.Online.Enums.ResultViolationType? ViolationType { get; set; }

        public string ViolationValue { get; set; }

        public string PQL { get; set; }

        public string Unit { get; set; }

        public float? DilutionFactor { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public string Method { get; set; }

        public string Analyst { get; set; }

        public bool? HasValidResult { get; set; }

        public DateTime? RModDate { get; set; }

        public string RModUser { get; set; }
    }


}
