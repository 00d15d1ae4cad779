/*
 * Declares listing all settings, reading and updating one value as a string by SettingKeys, and
 * reading the sync range.
 */
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface ISettingLogic
	{
		Task<IEnumerable<SettingModel>> GetAllAsync();
		Task<string> GetValue(SettingKeys settingKey);
		Task UpdateValue(SettingKeys settingKey, string value);
		Task<SyncRangeModel> GetSyncRangeAsync();
	}
}
