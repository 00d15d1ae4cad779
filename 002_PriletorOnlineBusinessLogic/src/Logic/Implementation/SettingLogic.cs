/*
 * Reads and writes key/value settings whose keys are the names of SettingKeys members, and derives
 * the synchronization range from two of them. GetValue and UpdateValue each look up a setting by
 * the enum member's name. UpdateValue creates the row when none exists and otherwise overwrites
 * it, stamping the current user and UTC time either way. GetSyncRangeAsync reads all settings once
 * and falls back to configuration constants for any value that is absent or not an integer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class SettingLogic : BaseLogic<SettingModel>, ISettingLogic
    {
        private readonly ISettingRepository _settingRepository;

        public SettingLogic(IApplicationContext appContext, ISettingRepository repository) : base(appContext, repository)
        {
            _settingRepository = repository;
        }

        public async Task<IEnumerable<SettingModel>> GetAllAsync()
        {
            return await _settingRepository.GetAllAsync();
        }

        /// <summary>
        /// Returns null when no setting has that key or its value is null; otherwise it returns the
        /// value's string form.
        /// </summary>
        public async Task<string> GetValue(SettingKeys settingKey)
        {
            var settingModel = await _settingRepository.GetByNameAsync(System.Enum.GetName(typeof(SettingKeys), settingKey));
            return settingModel?.Value?.ToString();
        }

        /// <summary>
        /// Works as an upsert keyed by the enum member's name, for example
        /// SynchronizationRangeMaximum. A new row gets Created stamps and an existing one gets
        /// Updated stamps.
        /// </summary>
        public async Task UpdateValue(SettingKeys settingKey, string value)
        {
            var settingModel = await _settingRepository.GetByNameAsync(System.Enum.GetName(typeof(SettingKeys), settingKey));
            if (settingModel == null)
            {
                settingModel = new SettingModel
                {
                    Key = System.Enum.GetName(typeof(SettingKeys), settingKey),
                    CreatedBy = ApplicationContext.UserId,
                    CreatedOn = System.DateTime.UtcNow,
                    Value = value
                };
                await _settingRepository.Create(settingModel);
            }
            else
            {
                settingModel.UpdatedBy = ApplicationContext.UserId;
                settingModel.UpdatedOn = System.DateTime.UtcNow;
                settingModel.Value = value;
                await _settingRepository.Update(settingModel);
            }
        }

        public async Task<SyncRangeModel> GetSyncRangeAsync()
        {
            var settings = await this._settingRepository.GetAllAsync();
            var defaultSetting = settings.FirstOrDefault(s => s.Key == System.Enum.GetName(typeof(SettingKeys), SettingKeys.SynchronizationRangeDefault));
            var syncRangeDefault = ConfigurationConstants.SYNCHRONIZATION_RANGE_DEFAULT;
            // A stored value of "30" gives 30, while a missing setting or a value such as "abc"
            // leaves the configured default. The maximum below follows the same rule, and the two
            // values are never checked against each other.
            if (int.TryParse((string)defaultSetting?.Value, out var parsedDefault))
            {
                syncRangeDefault = parsedDefault;
            }

            var maxSetting = settings.FirstOrDefault(s => s.Key == System.Enum.GetName(typeof(SettingKeys), SettingKeys.SynchronizationRangeMaximum));
            var syncRangeMaxixum = ConfigurationConstants.SYNCHRONIZATION_RANGE_MAXIMUM;
            if (int.TryParse((string)maxSetting?.Value, out var parsedMaximum))
            {
                syncRangeMaxixum = parsedMaximum;
            }

            var result = new SyncRangeModel
            {
                SyncRangeDefault = syncRangeDefault,
                SyncRangeMaxixum = syncRangeMaxixum
            };

            return result;
        }
    }
}
