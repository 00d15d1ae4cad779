/*
 * Extension method that turns an AnalyteQueryModel into an AnalyteModel by copying AnlName alone;
 * null input returns null.
 */
using Priletor.Online.Models.AnalyteModels;

namespace Priletor.Online.DirectQuery.Converters
{
    public static class AnalyteConverter
    {
        public static AnalyteModel ToModel(this AnalyteQueryModel queryModel)
        {
            if (queryModel == null)
            {
                return null;
            }

            return new AnalyteModel
            {
                AnlName = queryModel.AnlName
            };
        }
    }
}
