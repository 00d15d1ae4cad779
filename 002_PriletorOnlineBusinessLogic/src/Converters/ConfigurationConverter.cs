/*
 * Converts a stored system-manager option into a plain value. A fixed table gives defaults, and
 * integer limits for a few known settings.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Enums;
using Priletor.Online.BusinessLogic.Models;
using Priletor.Online.Models.SystemManagerModels;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class ConfigurationConverter
    {
        /// <summary>
        /// Each entry holds minimum, maximum and default; the boolean settings carry no limits,
        /// only a default.
        /// </summary>
        private static readonly Dictionary<SettingsType, SettingsBorderModel> ConfigurationDefaults =
            new Dictionary<SettingsType, SettingsBorderModel>
            {
                {SettingsType.ioScriptCaseSensitive, new SettingsBorderModel(null, null, true)},
                {SettingsType.objSelChangedWhenPropChanged, new SettingsBorderModel(null, null, false)},
                {SettingsType.numPanelDaysDefault, new SettingsBorderModel(1, 25, 25)},
                {SettingsType.numMaxPopUpCalendarDays, new SettingsBorderModel(0, 10000, 48)},
                {SettingsType.numMaxStat_Hours, new SettingsBorderModel(0, 10000, 24)}
            };

        public static object ToValue(this SysmgrOptModel model, SettingsType? settingsType = null)
        {
            // With no stored option, the setting's default is returned, for example 48 for the
            // maximum pop-up calendar days. The result is null when no setting is given or it is
            // outside the table.
            if (model == null)
            {
                return settingsType != null && ConfigurationDefaults.ContainsKey(settingsType.Value)
                    ? ConfigurationDefaults[settingsType.Value].Default
                    : null;
            }

            // Pins an integer into the setting's range: for the panel-days default, 40 becomes 25
            // and 0 becomes 1.
            int ValueClamper(int value)
            {
                if (value > (int) ConfigurationDefaults[settingsType.Value].Max)
                {
                    value = (int) ConfigurationDefaults[settingsType.Value].Max;
                }
                else if (value < (int) ConfigurationDefaults[settingsType.Value].Min)
                {
                    value = (int) ConfigurationDefaults[settingsType.Value].Min;
                }

                return value;
            }

            switch (model?.FieldType)
            {
                // Integer options are clamped only when the setting is in the table; otherwise the
                // raw integer is returned boxed.
                case SysFieldTypeEnum.IL:
                    return settingsType != null && ConfigurationDefaults.ContainsKey(settingsType.Value)
                        ? ValueClamper(model.SYSMGRLVAL)
                        : (object) model.SYSMGRLVAL;
                case SysFieldTypeEnum.IB:
                    return model.SYSMGRBVAL;
                case SysFieldTypeEnum.IT:
                    return model.SYSMGRVAL;
                // Field types other than integer, boolean and text raise
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(settingsType));
            }
        }
    }
}
