/*
 * Analyte models: a base holding the analyte name; a specification subclass adding analysis code,
 * nullable number, Mdl, Pql, unit, reference and two flags; and a query row pairing a name with a
 * total.
 */
namespace Priletor.Online.Models.AnalyteModels
{
    public class AnalyteModel
    {
        public string AnlName { get; set; }
    }

    public class AnalyteSpecificationModel : AnalyteModel
    {
        public string ACode { get; set; }
        public int? AnlNum { get; set; }
        public string AnlMdl { get; set; }
        public string AnlPql { get; set; }
        public string AnlUnit { get; set; }
        public string Aref { get; set; }
        public bool NonRep { get; set; }
        public bool NonInv { get; set; }
    }

    public class AnalyteQueryModel
    {
        public int Total { get; set; }
        public string AnlName { get; set; }
    }
}
