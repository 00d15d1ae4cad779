/*
 * Reads integer options from a Priletor.ini file in a given directory. A fixed table maps each
 * setting to its option name, section, default and cap. The file is scanned line by line: lines
 * inside the named section that start with the option name are candidates. The value after the
 * equals sign is parsed and clamped to the maximum. A missing file, section or option yields the
 * default.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Priletor.Online.Common.Enums;

#pragma warning disable 0618

namespace Priletor.Online.Common.Utils
{
	[Obsolete("Dont use value from Priletor.ini, use ISystemManagerQueries")]
	public static class PriletorIniSettings
	{
		private const string PRILETOR_INI_FILE_NAME = "Priletor.ini";

		private class PriletorIniSettingsDescription
		{
			public FieldType OptionType { get; set; }
			public string OptionName { get; set; }
			public string OptionGroup { get; set; }
			public object DefaultValue { get; set; }
			public object MaxValue { get; set; }
		}

		private static Dictionary<IniSettingsType, PriletorIniSettingsDescription> settingsList = new Dictionary<IniSettingsType, PriletorIniSettingsDescription>
		{
			{ IniSettingsType.RetainWindow, new PriletorIniSettingsDescription { OptionType = FieldType.Int, OptionName = "RETAIN_WINDOW", OptionGroup = "[Process_Scheduler]", DefaultValue = 24, MaxValue = 87600 } }
		};

		public static int GetIntegerOption(string lwExePath, IniSettingsType iniSettingsType)
		{
			if (!settingsList.ContainsKey(iniSettingsType))
			{
				return 0;
			}

			var settingsListItem = settingsList[iniSettingsType];
			if (settingsListItem.OptionType != FieldType.Int)
			{
				return 0;
			}

			var optionName = settingsListItem.OptionName;
			var groupName = settingsListItem.OptionGroup;
			// DefaultValue and MaxValue are boxed ints, so the table must store int values or
			// these casts throw.
			var defaultValue = (int)settingsListItem.DefaultValue;
			var maxValue = (int)settingsListItem.MaxValue;
			var confFilePath = $"{lwExePath}\\{PRILETOR_INI_FILE_NAME}";

			var confFile = new FileInfo(confFilePath);
			if (!confFile.Exists)
			{
				return defaultValue;
			}

			optionName = optionName.Trim();
			groupName = groupName.Trim();

			string[] optionLines;
			if (string.IsNullOrEmpty(groupName))
			{
				optionLines = File.ReadLines(confFilePath)
								  .Where(x => x.TrimStart().ToUpper().StartsWith(optionName?.ToUpper() ?? ""))
								  .ToArray();
			}
			else
			{
				// The section runs from the line after the one whose trimmed upper-case text
				// equals the group header, up to the next line starting with [.
				optionLines = File.ReadLines(confFilePath)
								  .SkipWhile(x => x.Trim().ToUpper() != groupName.ToUpper())
								  .Skip(1)
								  .TakeWhile(x => !x.TrimStart().StartsWith("["))
								  .Where(x => x.TrimStart().ToUpper().StartsWith(optionName?.ToUpper() ?? ""))
								  .ToArray();
			}

			if (!optionLines.Any())
			{
				return defaultValue;
			}

			// A single candidate is parsed directly. With several, such as RETAIN_WINDOW and
			// RETAIN_WINDOW_OLD, only the one whose name before = matches exactly is used.
			if (optionLines.Length == 1)
			{
				return GetIntFromOption(optionLines.First(), optionName, defaultValue, maxValue);
			}

			foreach (var option in optionLines)
			{
				if (option.Split('=').Select(x => x.Trim()).ToArray()[0].ToUpper() == optionName.ToUpper())
				{
					return GetIntFromOption(option, optionName, defaultValue, maxValue);
				}
			}

			return defaultValue;
		}

		private static int GetIntFromOption(string option, string optionName, int defaultValue, int maxValue)
		{
			var optionArray = option.Split('=').Select(x => x.Trim()).ToArray();
			// A line with no = sign, or with more than one, gives the default.
			if (optionArray.Length != 2)
			{
				return defaultValue;
			}

			var result = defaultValue;
			if (optionArray[0].ToUpper() == optionName.ToUpper())
			{
				// TryParse sets result to 0 on failure, so a present but non-numeric value gives 0
				// rather than the default.
				int.TryParse(optionArray[1], out result);
			}

			if (result > maxValue)
			{
				return maxValue;
			}

			return result;
		}
	}

	#pragma warning restore 0618
}
