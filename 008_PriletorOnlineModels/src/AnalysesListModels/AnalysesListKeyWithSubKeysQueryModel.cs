/*
 * Holds the two string codes, ACode and SGACode, that a query takes.
 */
namespace Priletor.Online.Models.AnalysesListModels
{
    public class AnalysesListKeyWithSubKeysQueryModel
    {
        public string ACode { get; set; }
        public string SGACode { get; set; }
    }
}
