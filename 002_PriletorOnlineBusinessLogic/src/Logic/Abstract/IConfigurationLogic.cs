/*
 * Declares asynchronous reads of option values, sync settings, holidays, weekend days and
 * validation days.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IConfigurationLogic
    {
        /// <summary>
        /// Both overloads return object, so callers cast the value to the type they expect.
        /// </summary>
        Task<object> GetOptionValue(string sysMgrType);
        Task<object> GetOptionValue(SettingsType settingsType);
        Task<SyncSettingsModel> GetSyncSettingsAsync();

        Task<IEnumerable<HolidayModel>> GetHolidays();
        Task<IEnumerable<DayOfWeek>> GetWeekends();
        Task<ValidationDaysModel> GetValidationDaysAsync();
    }
}
