/*
 * Sets analysis prices on samples from named price lists, and works out the price of one analysis
 * added to an existing sample. CalculateSamplesPricesAsync collects price list names from each
 * sample and its origin. It loads those lists in one query and writes each matching analysis
 * price, scaled by the sample's bill rate percentage. GetAddedAnalysisPrice uses the sample's
 * price list entry for the code when one exists, and otherwise the analysis base price.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.SampleLoginModels;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
  public class PricingLogic : IPricingLogic
  {
    private readonly IPricingQueries _pricingQueries;
    private readonly IAnalysisQueries _analysisQueries;

    public PricingLogic(IPricingQueries pricingQueries, IAnalysisQueries analysisQueries)
    {
      _pricingQueries = pricingQueries;
      _analysisQueries = analysisQueries;
    }

    public async Task CalculateSamplesPricesAsync<TAnl, TRes, TSpec>(IEnumerable<TotalSampleModel<TAnl, TRes, TSpec>> samples)
      where TAnl: TotalAnalysisModel<TRes, TSpec>
      where TRes : TotalResultModel<TSpec>
      where TSpec : TotalSpecModel
    {
      var sampleMapper = new FieldMapping<SampleField>(FieldMapType.QueryAlias, SampleMapping.Map);
      var analysisMapper = new FieldMapping<AnalysisField>(FieldMapType.QueryAlias, AnalysisMapping.Map);

      // Names are taken from both the sample's own fields and its origin's fields. Union drops
      // duplicates, and null or empty names are removed before the query.
      var pricelistNames = samples
        .Where(x => x.SampleFields?.ContainsKey(sampleMapper[SampleField.PriceList]) == true)
        .Select(x => x.SampleFields[sampleMapper[SampleField.PriceList]]?.ToString())
        .Union(samples
          .Where(x => x.Origin?.SampleFields?.ContainsKey(sampleMapper[SampleField.PriceList]) == true)
          .Select(x => x.Origin.SampleFields[sampleMapper[SampleField.PriceList]]?.ToString()))
        .Where(x => !string.IsNullOrEmpty(x)).ToArray();

      // With no names there is nothing to price, so no query runs and no analysis is changed.
      if (!pricelistNames.Any())
        return;

      var priceLists = await _pricingQueries.GetPriceListsAsync(pricelistNames);

      foreach (var sample in samples)
      {
        string priceList = DictionaryExt.TryGetNewOrOriginValue<string>(sample.SampleFields, sample.Origin?.SampleFields, sampleMapper[SampleField.PriceList]);
        double sam_per = DictionaryExt.TryGetNewOrOriginValue<double>(sample.SampleFields, sample.Origin?.SampleFields, sampleMapper[SampleField.Billrate]);

        // A sample whose price list name matches none of the loaded lists is skipped entirely;
        // names are compared ignoring case.
        if (!string.IsNullOrEmpty(priceList) && priceLists.Any(x => x.PriceListName.Equals(priceList, StringComparison.InvariantCultureIgnoreCase)))
        {
          foreach (var analysis in sample.Analyses)
          {
            var pl = priceLists.FirstOrDefault(x => x.PriceListName.Equals(priceList, StringComparison.InvariantCultureIgnoreCase) && x.ACode.Equals(analysis.AnalysisCode, StringComparison.InvariantCultureIgnoreCase));
            // A zero list price leaves the analysis's existing price as it was rather than setting
            // it to zero. Analyses whose code has no entry in the list are skipped the same way.
            if (pl != null && pl.APrice != 0)
            {
              // The bill rate is a percentage. For example, a list price of 200 with a rate of 50
              // gives 200 * 50 / 100 = 100.
              analysis.AnalysisFields[analysisMapper[AnalysisField.Price]] = pl.APrice * sam_per / 100;
            }
          }
        }
      }
    }

    public async Task<double> GetAddedAnalysisPrice(string sampleId, string analysisCode)
    {
      double priceToAdd = 0;
      if (string.IsNullOrEmpty(sampleId) || string.IsNullOrEmpty(analysisCode))
      {
        throw new ArgumentNullException();
      }
      // Only the first entry whose ACode equals analysisCode is used. This match is
      // case-sensitive, unlike the case-insensitive matching in CalculateSamplesPricesAsync.
      var priceList = (await _pricingQueries.GetPriceListsBySampleAsync(new[] { sampleId }))?.FirstOrDefault(price => ((SpecialPriceListModel)price)?.ACode?.Equals(analysisCode) == true);
      if (priceList != null) //If price list was found
      {
        priceToAdd = priceList.CalcPrice();
      }
      else //Default analysis list will be applied then
      {
        // Falls back to the base price of the analysis code, or 0 when no base record is returned.
        priceToAdd = (await _analysisQueries.GetBasesByIds(new List<string> { analysisCode })).FirstOrDefault()?.AnalysisAprice ?? 0;
      }
      return priceToAdd;
    }
  }
}
