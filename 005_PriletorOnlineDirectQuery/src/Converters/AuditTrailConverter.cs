/*
 * Maps an audit trail filter, an object type and id, and skip/take paging into a single
 * AuditTrailParams object.
 */
using Priletor.Online.Common.AuditTrails;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.Converters
{
    public static class AuditTrailConverter
    {
        public static AuditTrailParams ToParams(
            this AuditTrailFilter filter, string objectType, string objectId, int skip, int take)
        {
            // A null filter yields null params even when paging values are given.
            if (filter == null)
            {
                return null;
            }

            // When StateHistory is true, ChangedItem is replaced by the sample status property
            // name, whatever the filter holds. SkipSilent defaults to false when unset, and a null
            // DateModified leaves both date bounds null.
            var @params = new AuditTrailParams
            {
                Offset = skip,
                Limit = take,
                ObjectType = objectType,
                ObjectId = objectId,
                ChangedItem = filter?.StateHistory == true ? SamplePropertyNames.PropertyNames[SampleField.Sstatus] : filter?.ChangedItem,
                NewValue = filter?.NewValue,
                OldValue = filter?.OldValue,
                DateModifiedFrom = filter?.DateModified?.From,
                DateModifiedTo = filter?.DateModified?.To,
                UserName = filter?.UserName,
                Reason = filter?.Reason,
                SkipSilent = filter?.SkipSilent ?? false
            };

            return @params;
        }
    }
}
