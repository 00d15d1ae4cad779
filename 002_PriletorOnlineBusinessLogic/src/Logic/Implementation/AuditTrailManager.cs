/*
 * Collects audit trail entries for one entity type through the inherited AuditTrailLog and stores
 * them with the audit trail queries. The nested factory loads the settings for the entity type and
 * resolves the reason, then builds the manager. The constructor is private, so that factory is the
 * only way to get one. Save writes a custom reason first and then the entries.
 * AuditTrailLogPassive is a singleton that implements the same log-box interfaces but records and
 * saves nothing.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Priletor.Online.DirectQueryLib.Utils;
using System;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class AuditTrailManager : AuditTrailLog, IAuditTrailManager
    {
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly IChecksumGenerator _checksumGenerator;

        private readonly AuditTrailReasonModel _reasonModel;
        private readonly AuditTrailFullObjectConfigurationModel _configModel;

        private readonly bool _isNewEntity;

        private AuditTrailManager(
            IAuditTrailQueries auditTrailQueries,
            IChecksumGenerator checksumGenerator,
            AuditTrailReasonModel reasonModel,
            AuditTrailFullObjectConfigurationModel configModel,
            bool isNewEntity = false) : base(checksumGenerator, reasonModel, configModel, isNewEntity)
        {
            _auditTrailQueries = auditTrailQueries;
            _checksumGenerator = checksumGenerator;
            _reasonModel = reasonModel;
            _configModel = configModel;

            _isNewEntity = isNewEntity;
        }

        public async Task Save()
        {
            // With no entries both writes are skipped, so no custom reason is stored for an
            // operation that logged nothing.
            if (AuditTrails.Count() > 0)
            {
                await SaveReason();
                await SaveAuditTrails();
            }
        }

        private async Task SaveReason()
        {
            // The reason is stored as custom text only when all of these hold: the entity type's
            // configuration enables it, a reason was given, the reason has no Id (one with an Id
            // was loaded from stored reasons by the factory), and its text is non-empty.
            if (_configModel.SaveCustomReason && _reasonModel != null)
            {
                if (!_reasonModel.Id.HasValue && !string.IsNullOrEmpty(_reasonModel.Reason))
                {
                    await _auditTrailQueries.SaveCustomReason(_reasonModel.Reason);
                }
            }
        }

        private async Task SaveAuditTrails()
        {
            await _auditTrailQueries.SaveLogs(AuditTrails);
        }

        [Obsolete("Use AuditTrailLogBoxFactory")]
        public class AuditTrailManagerFactory : IAuditTrailManagerFactory
        {
            private readonly IAuditTrailQueries _auditTrailQueries;
            private readonly IChecksumGenerator _checksumGenerator;

            private readonly List<AuditTrailManager> _auditTrailManagers = new List<AuditTrailManager>();

            public AuditTrailManagerFactory(
                IAuditTrailQueries auditTrailQueries,
                IChecksumGenerator  checksumGenerator)
            {
                _auditTrailQueries = auditTrailQueries;
                _checksumGenerator = checksumGenerator;
            }

            public async Task<IAuditTrailManager> Create(string entityType, AuditTrailReasonModel reasonModel = null, bool isNewEntity = false)
            {
                // The configuration is fetched on every call, so each manager carries the settings
                // of its own entity type.
                var configModel = await _auditTrailQueries.GetConfigurationForObjectType(entityType);

                var customReasonModel = await EnsureReason(reasonModel);

                var atManager = new AuditTrailManager(_auditTrailQueries, _checksumGenerator, customReasonModel, configModel, isNewEntity);

                _auditTrailManagers.Add(atManager);

                return atManager;
            }

            private async Task<AuditTrailReasonModel> EnsureReason(AuditTrailReasonModel reasonModel)
            {
                // A reason with an Id is replaced by the stored reason loaded for that Id. A
                // reason without an Id, or null, passes through unchanged, and SaveReason may
                // later store it.
                if (reasonModel?.Id != null)
                    return await _auditTrailQueries.GetReasonById(reasonModel.Id.Value);

                return reasonModel;
            }
        }
    }

    /// <summary>
    /// Add and Get return the singleton, so callers can chain calls and call Save without checks,
    /// while nothing is recorded or written.
    /// </summary>
    public class AuditTrailLogPassive : IAuditTrailLogBoxFactory, IAuditTrailLogBox, IAuditTrailLog
    {
        /// <summary>
        /// Lazy in its default mode builds the single instance once, on first access to Instance,
        /// even when callers arrive at the same time.
        /// </summary>
        private static readonly Lazy<AuditTrailLogPassive> instance =
            new Lazy<AuditTrailLogPassive>(() => new AuditTrailLogPassive());

        private AuditTrailLogPassive()
        {}

        public static AuditTrailLogPassive Instance { get => instance.Value; }

        public void Add(AuditTrailValuesModel model, bool checkOldEmpty = true, bool skipIfSilent = false, bool checkForChanges = true)
        {
        }

        public IAuditTrailLog Add(AuditTrailFullObjectConfigurationModel configModel, bool isNewEntity = false)
        {
            return instance.Value;
        }

        public IAuditTrailLogBox Get(AuditTrailReasonModel reasonModel = null)
        {
            return instance.Value;
        }

        public void Save(QBulk qBulk, bool isOracle, int timeZoneInMinutes)
        {
        }
    }
}
