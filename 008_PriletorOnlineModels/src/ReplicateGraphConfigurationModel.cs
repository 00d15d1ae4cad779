/*
 * Holds the replicate graph settings: switches for boundary and error lines, the error value and
 * calculation method, and the trend line series.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class ReplicateGraphConfigurationModel
    {
        public bool ShowBoundaryLines { get; set; }

        public List<ReplicateTrendLineSeriesModel> Series { get; set; }

        public bool ShowErrorLines { get; set; }

        public float ErrorLinesValue { get; set; }
        
        public string ErrorCalculationMethod { get; set; }

        /// <summary>
        /// Starts with one Linear series (SequenceNumber 1, Period 1) and an empty, not null,
        /// ErrorCalculationMethod; both flags stay false and ErrorLinesValue stays 0.
        /// </summary>
        public ReplicateGraphConfigurationModel()
        {
            Series = new List<ReplicateTrendLineSeriesModel>() { new ReplicateTrendLineSeriesModel() { Type = "Linear", SequenceNumber = 1, Period = 1 } };
            ErrorCalculationMethod = "";
        }
    }
}
