/*
 * Builds checksummed audit entries for one object's property changes and hands each one to any
 * subscriber. Every public overload wraps its old and new values in an AuditTrailBaseModel and
 * passes it to the private AddAttended or AddSilent, and both of those end in the virtual Add.
 * AddAttended picks the attended or silent type from the configuration and the user reason. Add
 * then either drops the entry or stamps it with a reason, checksum, initials and hSec before
 * raising AddAuditTrail. Object type, id, reasons and checksum settings are fixed at construction,
 * so one instance serves one object.
 */
using System;
using CalroTec.Models;
using CalroTec.Utils;
using CalroTec.Utils.Enums;

namespace CalroTec.Logic
{
    internal class AuditTrailLog
    {
        private readonly AuditTrailConfigurationModel _configModel;

        private readonly string _objectType;
        private readonly string _objectId;
        private readonly string _userReason;
        private readonly string _silentReason;
        private readonly int _checkSumVersion;
        private readonly int _timeZoneInMinutes;
        private readonly string _userInitials;
        private readonly long _hSec;

        /// <summary>
        /// Raised by Add with each entry it creates, never for a dropped one; it is null when
        /// nobody subscribed, which the null-conditional call tolerates.
        /// </summary>
        public Action<AuditTrailSaveModel> AddAuditTrail;

        public AuditTrailLog(AuditTrailConfigurationModel configModel, string objectType, string objectId, string userReason, string silentReason, int checkSumVersion, int timeZoneInMinutes, string userInitials, long hSec)
        {
            _configModel = configModel;
            _objectType = objectType;
            _objectId = objectId;
            _userReason = userReason;
            _silentReason = silentReason;
            _checkSumVersion = checkSumVersion;
            _timeZoneInMinutes = timeZoneInMinutes;
            _userInitials = userInitials;
            _hSec = hSec;
        }

        /// <summary>
        /// Records an entry of both kinds from one base model. The attended half is asked to skip
        /// if it would turn out silent, so a configuration that allows no reason summary, or an
        /// empty user reason, yields (null, silent entry) instead of two silent entries.
        /// </summary>
        public Tuple<AuditTrailSaveModel, AuditTrailSaveModel> AddBoth(string propertyName, string oldValue, string newValue, bool longText = false)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue, longText);
            return new Tuple<AuditTrailSaveModel, AuditTrailSaveModel>
                (
                    AddAttended(baseModel, true),
                    AddSilent(baseModel)
                );
        }

        public Tuple<AuditTrailSaveModel, AuditTrailSaveModel> AddBoth(string propertyName, DateTime? oldValue, DateTime? newValue)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return new Tuple<AuditTrailSaveModel, AuditTrailSaveModel>
                (
                    AddAttended(baseModel, true),
                    AddSilent(baseModel)
                );
        }

        public Tuple<AuditTrailSaveModel, AuditTrailSaveModel> AddBoth(string propertyName, float? oldValue, float? newValue)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return new Tuple<AuditTrailSaveModel, AuditTrailSaveModel>
            (
                AddAttended(baseModel, true),
                AddSilent(baseModel)
            );
        }

        public Tuple<AuditTrailSaveModel, AuditTrailSaveModel> AddBoth(string propertyName, int? oldValue, int? newValue)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return new Tuple<AuditTrailSaveModel, AuditTrailSaveModel>
            (
                AddAttended(baseModel, true),
                AddSilent(baseModel)
            );
        }

        public AuditTrailSaveModel AddSilent(string propertyName, string oldValue, string newValue, bool longText = false)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue, longText);
            return AddSilent(baseModel);
        }

        public AuditTrailSaveModel AddSilent(string propertyName, DateTime? oldValue, DateTime? newValue)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return AddSilent(baseModel);
        }

        public AuditTrailSaveModel AddSilent(string propertyName, float? oldValue, float? newValue)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return AddSilent(baseModel);
        }

        public AuditTrailSaveModel AddSilent(string propertyName, int? oldValue, int? newValue)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return AddSilent(baseModel);
        }

        /// <summary>
        /// With skipIfSilent set, this returns null instead of writing a silent entry when attended
        /// auditing does not apply.
        /// </summary>
        public AuditTrailSaveModel AddAttended(string propertyName, string oldValue, string newValue, bool longText = false, bool skipIfSilent = false)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue, longText);
            return AddAttended(baseModel, skipIfSilent);
        }

        public AuditTrailSaveModel AddAttended(string propertyName, DateTime? oldValue, DateTime? newValue, bool skipIfSilent = false)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return AddAttended(baseModel, skipIfSilent);
        }

        public AuditTrailSaveModel AddAttended(string propertyName, float? oldValue, float? newValue, bool skipIfSilent = false)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return AddAttended(baseModel, skipIfSilent);
        }

        public AuditTrailSaveModel AddAttended(string propertyName, int? oldValue, int? newValue, bool skipIfSilent = false)
        {
            var baseModel = new AuditTrailBaseModel(_objectType, _objectId, propertyName, oldValue, newValue);
            return AddAttended(baseModel, skipIfSilent);
        }

        private AuditTrailSaveModel AddSilent(AuditTrailBaseModel model)
        {
            return Add(model, AuditTrailType.Silent);
        }

        private AuditTrailSaveModel AddAttended(AuditTrailBaseModel model, bool skipIfSilent = false)
        {
            // Attended falls back to silent when the configuration allows no reason summary or no
            // user reason was given; for example, AllowReasonSummary true with an empty user
            // reason still counts as silent.
            bool isSilent = !_configModel.AllowReasonSummary || string.IsNullOrEmpty(_userReason);

            if (isSilent && skipIfSilent)
                return null;

            AuditTrailType auditType = isSilent ? AuditTrailType.Silent : AuditTrailType.Attended;
            return Add(model, auditType);
        }

        /// <summary>
        /// Virtual so a subclass can also collect the result; it returns the created entry or null.
        /// </summary>
        protected virtual AuditTrailSaveModel Add(AuditTrailBaseModel model, AuditTrailType auditType)
        {
            // The reason depends on the final type, so an attended entry downgraded to silent uses
            // the silent reason. An entry is dropped, returning null without raising the event,
            // when summaries are not required, the model reports no changes, or the chosen reason
            // is empty.
            var userReason = auditType == AuditTrailType.Silent ? _silentReason : _userReason;
            if (!_configModel.RequiredSummary || !model.HasChanges() || string.IsNullOrEmpty(userReason))
                return null;

            // The checksum covers the model, type, reason, checksum version and time-zone offset;
            // the same version is stored on the entry alongside it.
            var checksum = AuditTrailUtils.GenerateChecksum(model, auditType, userReason, _checkSumVersion, _timeZoneInMinutes);
            var auditTrailSaveModel = new AuditTrailSaveModel(model, auditType, userReason, _checkSumVersion, checksum, _userInitials, _hSec);

            AddAuditTrail?.Invoke(auditTrailSaveModel);

            return auditTrailSaveModel;
        }
    }
}
