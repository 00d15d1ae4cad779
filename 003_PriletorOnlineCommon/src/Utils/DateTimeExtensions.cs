/*
 * Helpers that treat dates before 1970 UTC as absent and convert present dates to UTC.
 * Unspecified-kind values are relabelled as UTC without shifting, while other kinds are converted.
 * The dictionary overload instead shifts unspecified values by a caller-supplied offset.
 * NormalizeObject applies the same rules by reflection to every public DateTime and DateTime?
 * property of an object, and NormalizeListObjects does this for every item in a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Priletor.Online.Common.Utils
{
	public static class DateTimeExtensions
	{
		public static bool HasDate(this DateTime dateTime)
		{
			// The comparison ignores Kind, so a Local or Unspecified date is compared by its ticks
			// alone.
			return dateTime >= ConfigurationConstants.MinValidDate;
		}

		public static bool HasDate(this DateTime? dateTime)
		{
			return dateTime.HasValue && dateTime.Value.HasDate();
		}

		public static DateTime? Normalize(this DateTime? dateTime)
		{
			return dateTime.HasDate()
					? new DateTime?(dateTime.Value.Kind == DateTimeKind.Unspecified
									? DateTime.SpecifyKind(dateTime.Value, DateTimeKind.Utc)
									: dateTime.Value.ToUniversalTime())
					: new DateTime?();
		}

		public static DateTime Normalize(this DateTime dateTime)
		{
			// Absent dates become LegacyDefaultDate rather than null, unlike the nullable
			// overload.
			return dateTime.HasDate()
					? dateTime.Kind == DateTimeKind.Unspecified
					  ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)
					  : dateTime.ToUniversalTime()
					: ConfigurationConstants.LegacyDefaultDate;
		}

		public static IDictionary<string, object> Normalize(this IDictionary<string, object> dictionary, int timeZoneInMinutes)
		{
			if (dictionary == null || dictionary.Count == 0) return dictionary;

			// Keys are copied to an array first so the dictionary can be written while looping.
			foreach (var key in dictionary.Keys.ToArray())
			{
				var value = dictionary[key] as DateTime?;
				if (value.HasValue)
				{
					// Example: an offset of 120 turns an unspecified 10:00 into 08:00 UTC, because
					// the offset is the number of minutes to subtract.
					dictionary[key] = value.Value.Kind == DateTimeKind.Unspecified
										? DateTime.SpecifyKind(value.Value.AddMinutes(-1 * timeZoneInMinutes), DateTimeKind.Utc)
										: value.Value.ToUniversalTime();
				}
			}

			return dictionary;
		}

		public static IDictionary<string, object> KeysToLower(this IDictionary<string, object> dictionary)
		{
			if (dictionary == null || dictionary.Count == 0) return dictionary;

			// A new dictionary is returned, but null or empty input comes back as the same
			// instance.
			var lowerCaseDictionary = new Dictionary<string, object>();

			foreach (var key in dictionary.Keys)
			{
				// Keys that differ only in case collide; the first one enumerated wins and later
				// ones are dropped.
				if (!lowerCaseDictionary.ContainsKey(key.ToLower()))
				{
					lowerCaseDictionary.Add(key.ToLower(), dictionary[key]);
				}
			}

			return lowerCaseDictionary;
		}

		public static DateTime ToUtc(this DateTime dateTime)
		{
			return dateTime.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc) : dateTime.ToUniversalTime();
		}

		public static DateTime Default(this DateTime dateTime, DateTime @default)
		{
			return dateTime.HasDate() ? dateTime : @default;
		}

		public static DateTime Default(this DateTime? dateTime, DateTime @default)
		{
			return dateTime.HasDate() ? dateTime.Value : @default;
		}

		public static void NormalizeObject(this object objectToNormalize)
		{
			if (objectToNormalize == null)
				return;

			foreach (var prop in objectToNormalize.GetType().GetProperties())
			{
				// Only properties typed exactly DateTime or DateTime? are rewritten.
				if (prop.PropertyType == typeof(DateTime?))
				{
					prop.SetValue(objectToNormalize, ((DateTime?)prop.GetValue(objectToNormalize, null)).Normalize(), null);
				}

				if (prop.PropertyType == typeof(DateTime))
				{
					prop.SetValue(objectToNormalize, ((DateTime)prop.GetValue(objectToNormalize, null)).Normalize(), null);
				}
			}
		}

		public static IEnumerable<T> NormalizeListObjects<T>(this IEnumerable<T> list) where T : class
		{
			if (list == null || !list.Any())
				return list;

			foreach (var item in list)
			{
				item.NormalizeObject();
			}

			return list;
		}
	}
}
