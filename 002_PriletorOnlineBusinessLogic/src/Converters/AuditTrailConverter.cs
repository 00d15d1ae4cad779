/*
 * Copies audit-trail data between model shapes: stored change values into a raw record, and the
 * shared audit configuration into per-object settings for samples, analyses and Labobjobject
 * objects. The three configuration methods copy the four global reason settings unchanged and
 * differ only in which pair of flags fills Required and RequiredForNew, so another object type
 * would need one more such method. Every method returns null for null input.
 */
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class AuditTrailConverter
    {
        /// <summary>
        /// A field-for-field copy that includes the checksum fields CheckSumVersion, AuditChecksum
        /// and Hsec; any field not listed here is absent from the raw record.
        /// </summary>
        public static AuditTrailRawModel ToRaw(this AuditTrailValuesModel values)
        {
            if (values == null) return null;
            return new AuditTrailRawModel
            {
                ObjectType = values.ObjectType,
                ObjectId = values.ObjectId,
                ChangedItem = values.ChangedItem,
                PropertyDataType = values.PropertyDataType,
                AuditType = values.AuditType,
                OldValueText = values.OldValueText,
                NewValueText = values.NewValueText,
                OldValueNumber = values.OldValueNumber,
                NewValueNumber = values.NewValueNumber,
                OldValueDate = values.OldValueDate,
                NewValueDate = values.NewValueDate,
                OldLongText = values.OldLongText,
                NewLongText = values.NewLongText,
                Reason = values.Reason,
                UserId = values.UserId,
                ChangeDateTime = values.ChangeDateTime,
                CheckSumVersion = values.CheckSumVersion,
                AuditChecksum = values.AuditChecksum,
                Hsec = values.Hsec
            };
        }

        /// <summary>
        /// Required takes RequiredSampleAuditTrail and RequiredForNew takes
        /// RequiredAuditTrailForNewSample.
        /// </summary>
        public static AuditTrailFullObjectConfigurationModel ToFullSampleConfiguration(
            this IAuditTrailConfigurationModel model)
        {
            if (model == null) return null;
            return new AuditTrailFullObjectConfigurationModel
            {
                RequiredGlobal = model.RequiredGlobal,
                AllowCustomReason = model.AllowCustomReason,
                AllowPreviousReason = model.AllowPreviousReason,
                SaveCustomReason = model.SaveCustomReason,
                Required = model.RequiredSampleAuditTrail,
                RequiredForNew = model.RequiredAuditTrailForNewSample
            };
        }

        /// <summary>
        /// Same as the sample version, but reads the analysis-specific pair of flags.
        /// </summary>
        public static AuditTrailFullObjectConfigurationModel ToFullAnalysisConfiguration(
            this IAuditTrailConfigurationModel model)
        {
            if (model == null) return null;
            return new AuditTrailFullObjectConfigurationModel
            {
                RequiredGlobal = model.RequiredGlobal,
                AllowCustomReason = model.AllowCustomReason,
                AllowPreviousReason = model.AllowPreviousReason,
                SaveCustomReason = model.SaveCustomReason,
                Required = model.RequiredAnalysisAuditTrail,
                RequiredForNew = model.RequiredAuditTrailForNewAnalysis
            };
        }

        /// <summary>
        /// Reads RequiredLabobjobjectAuditTrail and RequiredAuditTrailForNewLabobjobject into
        /// Required and RequiredForNew.
        /// </summary>
        public static AuditTrailFullObjectConfigurationModel ToFullLabobjobjectConfiguration(
            this IAuditTrailConfigurationModel model)
        {
            if (model == null) return null;
            return new AuditTrailFullObjectConfigurationModel
            {
                RequiredGlobal = model.RequiredGlobal,
                AllowCustomReason = model.AllowCustomReason,
                AllowPreviousReason = model.AllowPreviousReason,
                SaveCustomReason = model.SaveCustomReason,
                Required = model.RequiredLabobjobjectAuditTrail,
                RequiredForNew = model.RequiredAuditTrailForNewLabobjobject
            };
        }
    }
}
