/*
 * Plain holder of five strings, one alias for each named desktop field.
 */
namespace CalroTec.Models
{
    public class DesktopAliasesModel
    {
        public string SampleCollector { get; set; }
        public string LogBatch { get; set; }
        public string PONumber { get; set; }
        public string Project { get; set; }
        public string LocationCode { get; set; }
    }
}
