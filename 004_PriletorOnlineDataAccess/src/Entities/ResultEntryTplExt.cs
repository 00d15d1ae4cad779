namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Extra settings of a result entry template. Mapped to CIM_ResultEntryTplExt by
    /// ResultEntryTplExtConfiguration.
    /// </summary>
    public class ResultEntryTplExt
    {
        public string TemplateKey { get; set; }
        public bool AddAnalysesForSamples { get; set; }
        public bool IsDefault { get; set; }
    }
}
