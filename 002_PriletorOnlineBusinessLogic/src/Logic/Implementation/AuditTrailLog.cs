/*
 * Collects audit-trail entries in memory and queues them into a bulk save. A factory hands out one
 * shared box per save cycle, bound to a single reason model. The box creates one log per object
 * configuration, and each log filters, classifies and checksums the entries added to it. The
 * factory's Save queues a custom reason first, then the entries of every log in the box, and then
 * drops the box and reason so the next Get starts fresh.
 */
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Extensions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// Holds the pending entries for one object configuration; the shared reason model and the
    /// new-entity flag are fixed at construction.
    /// </summary>
    public class AuditTrailLog : IAuditTrailLog
    {
        private readonly IChecksumGenerator _checksumGenerator;
        private readonly AuditTrailReasonModel _reasonModel;
        private readonly AuditTrailFullObjectConfigurationModel _configModel;
        private readonly bool _isNewEntity;
        protected List<AuditTrailRawModel> AuditTrails { get; private set; }

        /// <summary>
        /// Protected, so outside this class hierarchy instances are made through the nested box's
        /// Add.
        /// </summary>
        protected AuditTrailLog(IChecksumGenerator checksumGenerator, AuditTrailReasonModel reasonModel, AuditTrailFullObjectConfigurationModel configModel, bool isNewEntity = false)
        {
            _checksumGenerator = checksumGenerator;
            _reasonModel = reasonModel;
            _configModel = configModel;
            _isNewEntity = isNewEntity;
            AuditTrails = new List<AuditTrailRawModel>();
        }

        public void Add(AuditTrailValuesModel values, bool checkOldEmpty = true, bool skipIfSilent = false, bool checkForChanges = true)
        {
            checkOldEmpty = false;
            var auditTrail = AuditTrailConverter.ToRaw(values);

            // Since && binds tighter than ||, the entry is dropped when summaries are off for this
            // object, when nothing changed and changes are being checked, or when the entity is
            // new and new-entity summaries are off.
            if (!_configModel.RequiredSummary || !auditTrail.HasChanges() && checkForChanges || _isNewEntity && !_configModel.RequiredForNewSummary)
            {
                return;
            }

            // defReason is true when no usable reason exists: reasons are not required here, or
            // they are required and the shared reason model has none.
            var defReason = _configModel.ReasonRequiredSummary && (!checkOldEmpty || !auditTrail.IsOldEmpty())
                ? string.IsNullOrEmpty(_reasonModel?.Reason)
                : true;
            if (defReason && skipIfSilent) { return; }
            // Full audit entries that have no reason are downgraded to silent mode with a fixed
            // reason, unless skipIfSilent already discarded them above.
            if (defReason && auditTrail.AuditType == AuditTrailType.AuditTrail.ToString("F"))
            {
                auditTrail.AuditType = AuditTrailType.Silent.ToString("F");
                auditTrail.Reason = "Audited in Silent mode";
            }

            // Silent entries keep their own reason and get the fixed text only when that reason is
            // empty.
            if (auditTrail.AuditType == AuditTrailType.Silent.ToString("F"))
            {
                if (string.IsNullOrEmpty(auditTrail.Reason))
                {
                    auditTrail.Reason = "Audited in Silent mode";
                }
            }
            else if (auditTrail.AuditType == AuditTrailType.AuditTrail.ToString("F"))
            {
                // The entry's own reason is used only if it is non-empty and longer than the
                // shared one, e.g. "Recalibrated" (12 chars) beats "Fix" (3); otherwise the shared
                // reason is used.
                auditTrail.Reason = !string.IsNullOrEmpty(values.Reason) && (values.Reason.Length > _reasonModel?.Reason?.Length) ? values.Reason : _reasonModel?.Reason;
            }
            // The checksum is taken last so it covers the final type and reason.
            auditTrail.AuditChecksum = _checksumGenerator.GenerateChecksum(auditTrail);
            AuditTrails.Add(auditTrail);
        }

        /// <summary>
        /// With no entries nothing is queued; clearing after queueing keeps a second Save from
        /// queueing the same entries again.
        /// </summary>
        public void Save(QBulk qBulk, bool isOracle, int timeZoneInMinutes)
        {
            if (AuditTrails.Count > 0)
            {
                AuditTrailQueryGenerator.ApplySaveLogsScript(qBulk, AuditTrails, isOracle, timeZoneInMinutes);
                AuditTrails.Clear();
            }
        }

        /// <summary>
        /// Groups the logs of one save cycle so they share a checksum generator and reason model
        /// and are saved together.
        /// </summary>
        public class AuditTrailLogBox : IAuditTrailLogBox
        {
            private readonly IChecksumGenerator _checksumGenerator;
            private readonly AuditTrailReasonModel _reasonModel;
            private List<AuditTrailLog> AuditTrailLogs { get; set; }

            private AuditTrailLogBox(IChecksumGenerator checksumGenerator, AuditTrailReasonModel reasonModel)
            {
                _checksumGenerator = checksumGenerator;
                _reasonModel = reasonModel;
                AuditTrailLogs = new List<AuditTrailLog>();
            }

            /// <summary>
            /// Each call creates and registers a new log, even for a configuration already added.
            /// </summary>
            public IAuditTrailLog Add(AuditTrailFullObjectConfigurationModel configModel, bool isNewEntity = false)
            {
                var auditTrailLog = new AuditTrailLog(_checksumGenerator, _reasonModel, configModel, isNewEntity);
                AuditTrailLogs.Add(auditTrailLog);
                return auditTrailLog;
            }

            public void Save(QBulk qBulk, bool isOracle, int timeZoneInMinutes)
            {
                foreach (var auditTrailLog in AuditTrailLogs)
                {
                    auditTrailLog.Save(qBulk, isOracle, timeZoneInMinutes);
                }
                AuditTrailLogs.Clear();
            }

            public class AuditTrailLogBoxFactory : IAuditTrailLogBoxFactory
            {
                private readonly IChecksumGenerator _checksumGenerator;

                private AuditTrailLogBox AuditTrailLogBox { get; set; }
                private AuditTrailReasonModel ReasonModel { get; set; }

                public AuditTrailLogBoxFactory(IChecksumGenerator checksumGenerator)
                {
                    _checksumGenerator = checksumGenerator;
                }

                /// <summary>
                /// Returns the cached box if one exists, so reasonModel is used only by the first
                /// call after construction or Save; later values are ignored.
                /// </summary>
                public IAuditTrailLogBox Get(AuditTrailReasonModel reasonModel = null)
                {
                    if (AuditTrailLogBox == null)
                    {
                        ReasonModel = reasonModel;
                        AuditTrailLogBox = new AuditTrailLogBox(_checksumGenerator, reasonModel);
                    }
                    return AuditTrailLogBox;
                }

                /// <summary>
                /// Get must have been called earlier in the cycle, because the box is dereferenced
                /// here. The reason script is queued before the log scripts.
                /// </summary>
                public void Save(QBulk qBulk, bool isOracle, int timeZoneInMinutes)
                {
                    SaveReason(qBulk, isOracle, timeZoneInMinutes);
                    AuditTrailLogBox.Save(qBulk, isOracle, timeZoneInMinutes);
                    AuditTrailLogBox = null;
                    ReasonModel = null;

                }

                private void SaveReason(QBulk qBulk, bool isOracle, int timeZoneInMinutes)
                {
                    // A custom reason is saved only when at least one log holds entries, the
                    // reason has no Id yet and its text is not empty.
                    if (AuditTrailLogBox.AuditTrailLogs.Any(x => x.AuditTrails.Count > 0) && ReasonModel != null)
                    {
                        if (!ReasonModel.Id.HasValue && !string.IsNullOrEmpty(ReasonModel.Reason))
                            qBulk.Add(AuditTrailQueryGenerator.GenerateSaveCustomReasonScript(qBulk.DynamicParameters, ReasonModel,
                                isOracle, timeZoneInMinutes));
                    }
                }
            }
        }
    }
}
