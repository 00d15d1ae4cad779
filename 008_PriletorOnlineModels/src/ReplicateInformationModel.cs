/*
 * Gathers the replicate state of one sample, location, analysis and analyte: the replicate lists,
 * the output, the graph settings, BaseMDL, the next replicate id and a flag for deleted defaults.
 */
namespace Priletor.Online.Models
{
    public class ReplicateInformationModel
    {
        public string SampleId { get; set; }

        public string LocationCode { get; set; }

        public string AnalysisCode { get; set; }

        public string AnalyteName { get; set; }

        public string BaseMDL { get; set; }

        public int NextReplicateId { get; set; }

        public bool DefaultReplicatesDeleted { get; set; }

        public ReplicateModelCollection Replicates { get; set; }

        public ReplicateOutputModel Output { get; set; }

        public ReplicateGraphConfigurationModel GraphConfiguration { get; set; }

        public ReplicateModelCollection SelectedReplicates { get; set; }

        public ReplicateModelCollection StandardCalculations { get; set; }

        /// <summary>
        /// Starts all three collections empty and builds a default output and graph configuration.
        /// A new instance therefore has Method AVERAGE on ALL_REPLICATES and one Linear series,
        /// while NextReplicateId stays 0.
        /// </summary>
        public ReplicateInformationModel()
        {
            Replicates = new ReplicateModelCollection();
            SelectedReplicates = new ReplicateModelCollection();
            StandardCalculations = new ReplicateModelCollection();
            Output = new ReplicateOutputModel();
            GraphConfiguration = new ReplicateGraphConfigurationModel();
        }

    }
}
