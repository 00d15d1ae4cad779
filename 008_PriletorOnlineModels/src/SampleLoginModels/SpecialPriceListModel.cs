/*
 * Price of one analysis code on a named price list. PriceListModel extends it with a bill rate
 * percentage and a sample number.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.SampleLoginModels
{
    public class SpecialPriceListModel
    {
        public string PriceListName { get; set; }
        public string ACode { get; set; }
        public double APrice { get; set; }
    }

    public class PriceListModel : SpecialPriceListModel
    {
        /// <summary>
        /// Defaults to 100, so CalcPrice returns APrice itself, rounded.
        /// </summary>
        public double BillRate { get; set; } = 100;
        public string Sampno { get; set; }

        /// <summary>
        /// Treats BillRate as a percent, then rounds with RoundTwoDigits. Example: APrice 80 with
        /// BillRate 125 gives 80 * 125 / 100 = 100.
        /// </summary>
        public double CalcPrice()
        {
            return (APrice * BillRate / 100).RoundTwoDigits();
        }

        public PriceListModel()
        {
        }

        /// <summary>
        /// A null baseModel leaves the name and code null and the price 0.
        /// </summary>
        public PriceListModel(SpecialPriceListModel baseModel, double billRate)
        {
            PriceListName = baseModel?.PriceListName;
            ACode = baseModel?.ACode;
            APrice = baseModel?.APrice ?? 0;
            BillRate = billRate;
        }
    }
}
