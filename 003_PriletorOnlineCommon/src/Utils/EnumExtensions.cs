/*
 * Reads TitleAttribute and FieldDescriptorAttribute from the field that declares an enum value.
 * Each title method falls back to the value's name when no TitleAttribute is present, and returns
 * an empty string for null.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Common.Utils
{
	public static class EnumExtensions
	{
		public static string GetTitle(this Enum obj)
		{
			if (obj == null)
				return string.Empty;

			// ToString gives a member name only for a defined value. For an undefined or combined
			// flags value, GetField returns null and this chain throws.
			var attribute = obj.GetType().GetField(obj.ToString())
						   .GetCustomAttributes(typeof(TitleAttribute), false)
						   .Cast<TitleAttribute>().FirstOrDefault();

			return attribute == null ? obj.ToString() : attribute.Title;
		}

		public static string GetTitle2(this Enum obj)
		{
			if (obj == null)
				return string.Empty;

			var attribute = obj.GetType().GetField(obj.ToString())
							.GetCustomAttributes(typeof(TitleAttribute), false)
							.Cast<TitleAttribute>().FirstOrDefault();

			// Title2 and Title3 are empty, not the member name, when the attribute was built with
			// fewer arguments.
			return attribute == null ? obj.ToString() : attribute.Title2;
		}

		public static string GetTitle3(this Enum obj)
		{
			if (obj == null)
				return string.Empty;

			var attribute = obj.GetType().GetField(obj.ToString())
							.GetCustomAttributes(typeof(TitleAttribute), false)
							.Cast<TitleAttribute>().FirstOrDefault();

			return attribute == null ? obj.ToString() : attribute.Title3;
		}

		public static FieldDescriptorAttribute GetFieldDescription(this Enum obj)
		{
			if (obj == null)
				return null;

			return obj.GetType().GetField(obj.ToString())
							.GetCustomAttributes(typeof(FieldDescriptorAttribute), false)
							.Cast<FieldDescriptorAttribute>().FirstOrDefault();
		}
	}
}
