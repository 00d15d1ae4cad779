/*
 * Collects audit entries for one save operation and writes them in a batch. Create loads the
 * configuration for the root entity and builds the manager, which is itself a log for that entity.
 * GetLog builds further logs for other entities; these share the manager's user reason, checksum
 * settings, user and hSec, but each has its own configuration. Entries from the manager's own
 * calls reach the list through the Add override, and those from child logs through the
 * OnAddAuditTrail subscription. Save persists and clears them; Dispose detaches the child logs,
 * after which their entries are no longer collected.
 */
using CalroTec.DataAccess;
using CalroTec.Models;
using CalroTec.Utils.Enums;
using CalroTec.Utils.Mappings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalroTec.Logic
{
    internal class AuditTrailManager : AuditTrailLog, IDisposable
    {
        private readonly AuditTrailQueries _auditTrailQueries;
        private readonly List<AuditTrailLog> _auditTrailLogs = new List<AuditTrailLog>();
        private readonly List<AuditTrailSaveModel> _auditTrails = new List<AuditTrailSaveModel>();

        /// <summary>
        /// These copy base constructor arguments because the base class keeps its own copies
        /// private.
        /// </summary>
        private readonly string _userName;
        private readonly long _hSec;
        private readonly int _checkSumVersion;
        private readonly int _timeZoneInMinutes;
        private readonly AuditTrailConfigurationModel _configModel;
        private readonly string _userReason;
        private readonly string _silentReason;

        public static AuditTrailManager Create(ConnectionInfo connectionInfo, string userName, long hSec, int checkSumVersion, int timeZoneInMinutes, WFEntityType entityType, string objectId, bool isNewEntity, string userReason, string silentReason)
        {
            var auditTrailQueries = new AuditTrailQueries(connectionInfo);
            var configModel = auditTrailQueries.GetAuditTrailConfiguration(WFEntityMappings.Map[entityType].AuditTrailConfigurationName, isNewEntity);
            var objectType = WFEntityMappings.Map[entityType].AuditTrailObjectType;
            return new AuditTrailManager(auditTrailQueries, configModel, objectType, objectId, userReason, silentReason, checkSumVersion, timeZoneInMinutes, userName, hSec);
        }

        private AuditTrailManager(AuditTrailQueries auditTrailQueries, AuditTrailConfigurationModel configModel, string objectType, string objectId, string userReason, string silentReason, int checkSumVersion, int timeZoneInMinutes, string userName, long hSec) : base(configModel, objectType, objectId, userReason, silentReason, checkSumVersion, timeZoneInMinutes, userName, hSec)
        {
            _auditTrailQueries = auditTrailQueries;
            _configModel = configModel;
            _userReason = userReason;
            _silentReason = silentReason;
            _checkSumVersion = checkSumVersion;
            _timeZoneInMinutes = timeZoneInMinutes;
            _userName = userName;
            _hSec = hSec;
        }

        public AuditTrailLog GetLog(WFEntityType entityType, string objectId, bool isNewEntity = false)
        {
            return GetLog(entityType, objectId, isNewEntity, _silentReason);
        }

        /// <summary>
        /// The configuration is queried on every call, so each log follows the settings for its own
        /// entity type and new-or-existing flag.
        /// </summary>
        public AuditTrailLog GetLog(WFEntityType entityType, string objectId, bool isNewEntity, string silentReason)
        {
            var configModel = _auditTrailQueries.GetAuditTrailConfiguration(WFEntityMappings.Map[entityType].AuditTrailConfigurationName, isNewEntity);
            var objectType = WFEntityMappings.Map[entityType].AuditTrailObjectType;

            var auditTrailLog = new AuditTrailLog(configModel, objectType, objectId, _userReason, silentReason, _checkSumVersion, _timeZoneInMinutes, _userName, _hSec);
            auditTrailLog.AddAuditTrail += OnAddAuditTrail;
            _auditTrailLogs.Add(auditTrailLog);
            return auditTrailLog;
        }

        private void OnAddAuditTrail(AuditTrailSaveModel model)
        {
            if (model != null)
                _auditTrails.Add(model);
        }

        public void Save()
        {
            if (_auditTrails.Any())
            {
                // Only the manager's own configuration decides whether the custom reason is
                // stored, and only when at least one entry is pending.
                if (_configModel.SaveCustomReason && !string.IsNullOrEmpty(_userReason))
                {
                    _auditTrailQueries.SaveAuditTrailReason(_userReason);
                }

                _auditTrailQueries.SaveAuditTrails(_auditTrails);
                // Clearing lets Save run again later without writing the same entries twice; if a
                // query throws, Clear is not reached and the entries stay pending.
                _auditTrails.Clear();
            }
        }

        /// <summary>
        /// Keeps the entries the manager records for its own object; child log entries arrive
        /// through the event instead, so none is added twice.
        /// </summary>
        protected override AuditTrailSaveModel Add(AuditTrailBaseModel model, AuditTrailType auditType)
        {
            var result = base.Add(model, auditType);
            if (result != null)
                _auditTrails.Add(result);
            return result;
        }

        public void Dispose()
        {
            foreach (var auditTrailLog in _auditTrailLogs)
            {
                auditTrailLog.AddAuditTrail -= OnAddAuditTrail;
            }
            _auditTrailLogs.Clear();
        }
    }
}
