/*
 * Generic version of the sample change test. It reports a change when the sample has any field
 * outside the ignore list, or any user or special field. The analysis, result and spec type
 * parameters only shape the signature.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public static class TotalSampleModelExtensions
    {

        public static bool HasChanges<TAnl, TRes, TSpec>(this TotalSampleModel<TAnl, TRes, TSpec> sample, IEnumerable<SampleField> ignorSampleFields) where TAnl : TotalAnalysisModel<TRes, TSpec> where TRes : TotalResultModel<TSpec> where TSpec : TotalSpecModel
        {
            //in case sample is null, treat is as notChanged model
            if (sample == null)
                return false;
            // A null ignore list means nothing is ignored.
            ignorSampleFields = ignorSampleFields ?? new SampleField[] { };

            // Nested analyses and results are not inspected, so a sample whose only edits are
            // inside its analyses is reported as unchanged.
            if (sample.SampleFields.Count > ignorSampleFields.Count() ||
                sample.SampleFields.Keys.Except(ignorSampleFields.Select(esf => SampleMapping.Map[esf].QueryAlias)).Count() > 0)
            {
                return true;
            }
            else if (sample.UserFields?.Count > 0 || sample.SpecialFields?.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
