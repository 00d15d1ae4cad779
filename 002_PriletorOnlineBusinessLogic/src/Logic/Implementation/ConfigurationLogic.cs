/*
 * Reads system manager options through ISystemManagerQueries and shapes them for callers. Single
 * option values go through ConfigurationConverter.ToValue, holidays are deduplicated by date, and
 * the two validation-day options are fetched in one call and folded into one model. Sync settings
 * and weekends are returned as the query gives them. The class keeps no state beyond the injected
 * query object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class ConfigurationLogic : IConfigurationLogic
    {
        private readonly ISystemManagerQueries _systemManagerQueries;

        public ConfigurationLogic(ISystemManagerQueries systemManagerQueries)
        {
            _systemManagerQueries = systemManagerQueries;
        }

        /// <summary>
        /// Looks an option up by its raw name and converts it with a null settings type, so ToValue
        /// gets no type hint.
        /// </summary>
        public async Task<object> GetOptionValue(string sysMgrType)
        {
            var model = await _systemManagerQueries.GetOptionValueAsync(sysMgrType);

            return ConfigurationConverter.ToValue(model, null);
        }

        public async Task<object> GetOptionValue(SettingsType settingsType)
        {
            var model = await _systemManagerQueries.GetOptionValueAsync(settingsType.GetTitle());

            // EntrySampleLimit is capped. A stored value of 250 returns 100 at once and skips the
            // converter. A value of 100 or less, or a null model (the lifted comparison is then
            // false), falls through to ToValue.
            if (settingsType == SettingsType.EntrySampleLimit)
            {
                if (model?.SYSMGRLVAL > 100)
                    return 100;
            }

            return ConfigurationConverter.ToValue(model, settingsType);
        }

        public async Task<SyncSettingsModel> GetSyncSettingsAsync()
        {
            return await _systemManagerQueries.GetSyncSettingsAsync();
        }

        public async Task<IEnumerable<HolidayModel>> GetHolidays()
        {
            var holidays = await _systemManagerQueries.GetHolidays();

            // Keeps the first holiday for each HolidayDate, so two entries on one date yield one.
            // Which entry counts as first depends on the order the query returns.
            return holidays.GroupBy(p => p.HolidayDate).Select(g => g.First()).ToList();
        }

        public async Task<IEnumerable<System.DayOfWeek>> GetWeekends()
        {
            return await _systemManagerQueries.GetWeekends();
        }

        public async Task<ValidationDaysModel> GetValidationDaysAsync()
        {
            // Both option names are requested in a single query and then matched by name below.
            var validationDays = new[] {SettingsType.ValidDaysBack.GetTitle(), SettingsType.ValidDaysForward.GetTitle() };
            var validationDaysOptions = await _systemManagerQueries.GetOptionValues(validationDays);

            // Each field takes the first option with its name and a positive SYSMGRLVAL. A missing
            // option, or a zero or negative value, gives 0; for example, ValidDaysBack stored as
            // -3 yields 0.
            return new ValidationDaysModel
            {
                ValidDaysBack = validationDaysOptions.FirstOrDefault(o => o.SYSMGROPT == SettingsType.ValidDaysBack.GetTitle() && o.SYSMGRLVAL > 0)?.SYSMGRLVAL ?? 0,
                ValidDaysForward = validationDaysOptions.FirstOrDefault(o => o.SYSMGROPT == SettingsType.ValidDaysForward.GetTitle() && o.SYSMGRLVAL > 0)?.SYSMGRLVAL ?? 0,
            };
        }
    }
}
