/*
 * Treats a result-entry sample as changed when it carries any sample field outside the ignore
 * list, or any user or special field.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Models.ResultEntry;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public static class ResultEntrySampleModelExtensions
    {
        public static bool HasChanges(this ResultEntrySampleModel sample, IEnumerable<SampleField> ignorSampleFields)
        {
            //in case sample is null, treat it as notChanged model
            if (sample == null)
                return false;
            // A null ignore list means nothing is ignored.
            ignorSampleFields = ignorSampleFields ?? new SampleField[] { };

            // For example, keys {A, B} with only A ignored give true. When there are more keys
            // than ignored fields, the result is true without any key comparison.
            if (sample.SampleFields.Count > ignorSampleFields.Count() ||
                sample.SampleFields.Keys.Except(ignorSampleFields.Select(esf => SampleMapping.Map[esf].QueryAlias)).Count() > 0){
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
