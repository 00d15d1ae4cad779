/*
 * Reads the sample number from a SampleSyncModel's field dictionary, resolving its key through
 * SampleMapping.Map for the requested naming, the web name by default.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public static class SampleSyncModelExtensions
    {
        public static string GetSampleId(this SampleSyncModel model, FieldMapType mappingDirection = FieldMapType.WebName)
        {
            var key = SampleMapping.Map[SampleField.Sampno][mappingDirection];
            return model.SampleFields.TryGetValue<string>(key);
        }
    }
}
