using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.DirectQuery.Converters
{
	public static class UserFieldConverter
	{
		/// <summary>
		/// Creates new SampleUserFieldModel, joins with FieldModel for more details
		/// </summary>
		/// <param name="fieldName">Name of the field</param>
		/// <param name="fieldValue">Value of the field</param>
		/// <param name="names">List of FieldModel that are from field settings</param>
		/// <returns>Created SapleUserFieldModel</returns>
		public static SampleUserFieldModel ToSampleUserField(string fieldName, object fieldValue, IEnumerable<FieldModel> names)
		{
			// Column names match case-insensitively; when several settings match, the first one
			// wins.
			var fieldNameSetting = names.FirstOrDefault(y => y.ColumnName.ToLower() == fieldName.ToLower());
			// A field with no matching setting, or whose DisplayMode title is not recognised,
			// stays Hidden.
			var displayMode = DisplayMode.Hidden;
			if (fieldNameSetting != null) {
				EnumUtils.TryGetByTitle(fieldNameSetting.DisplayMode, out displayMode);
			}

			return new SampleUserFieldModel {
				Id = fieldNameSetting?.FieldName ?? fieldName,
				DataLength = fieldNameSetting?.DataLength,
				Value = CastUserFieldValue(fieldValue),
				Type = fieldNameSetting?.GetJointType().GetTitle(),
				IsNullable = fieldNameSetting?.IsNullable ?? false,
				DisplayMode = displayMode
			};
		}

		/// <summary>
		/// Dates before MinValidDate become null so placeholder dates are not shown. Later dates
		/// are marked UTC without shifting the clock time, so the serialized value carries UTC.
		/// </summary>
		public static object CastUserFieldValue(object fieldValue)
		{
			// The exact type check means boxed DateTime values only; null and all other types pass
			// through unchanged.
			if (fieldValue?.GetType() == typeof(DateTime)) {
				if ((DateTime)fieldValue < ConfigurationConstants.MinValidDate) {
					return null;
				}

				return DateTime.SpecifyKind((DateTime)fieldValue, DateTimeKind.Utc);
			}

			return fieldValue;
		}
	}
}
