/*
 * Summary statistics for one analysis code at one location: max, min, mean, count and standard
 * deviation. They are held next to a specification and a sequence of base results.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.ResultModels
{
    public class ResultHistoryModel
    {
        public string AnalysisCode { get; set; }

        public string LocationCode { get; set; }

        public double Max { get; set; }

        public double Min { get; set; }

        public double Mean { get; set; }

        public int Count { get; set; }

        public double StdDeviation { get; set; }

        public ResultSpecificationModel Specification { get; set; }

        public IEnumerable<ResultBaseModel> Results { get; set; }
    }
}
