/*
 * Declares reads and writes of system manager options keyed by a sysMgrType string. It also reads
 * desktop aliases, sync settings, holidays and weekends. Options are written through one typed
 * setter each for string, long and bool values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;
using CalroTec.Models;
using Priletor.Online.Models.SystemManagerModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface ISystemManagerQueries
    {
        Task<DesktopAliasesModel> GetDesktopAliases();

        Task<SysmgrOptModel> GetOptionValueAsync(string sysMgrType);
        Task<IEnumerable<SysmgrOptModel>> GetOptionValues(IEnumerable<string> sysMgrTypes);
        Task<SyncSettingsModel> GetSyncSettingsAsync();
        Task<IEnumerable<HolidayModel>> GetHolidays();
        Task<IEnumerable<DayOfWeek>> GetWeekends();

        Task UpdateStringOption(string sysMgrType, string value);
        Task UpdateIntegerOption(string sysMgrType, long value);
        Task UpdateBoolOption(string sysMgrType, bool value);

        /// <summary>
        /// Synchronous counterpart of GetOptionValueAsync.
        /// </summary>
        SysmgrOptModel GetOptionValue(string sysMgrType);
    }
}
