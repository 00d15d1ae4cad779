/*
 * Finds the enum member whose title matches some text, ignoring case under the invariant culture.
 * Each candidate's title comes from its TitleAttribute, or is its name when the attribute is
 * absent. The first match in the order Enum.GetValues returns wins.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Priletor.Online.Common.Utils
{
	public static class EnumUtils
	{
		public static bool TryGetByTitle<TEnum>(string title, out TEnum result)
			where TEnum : struct
		{
			// On a null title or no match, result stays at the zero value of TEnum and the method
			// returns false.
			result = default(TEnum);

			if (title != null)
			{
				foreach (var item in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
				{
					if (title.Equals(GetTitle(item), StringComparison.InvariantCultureIgnoreCase))
					{
						result = item;
						return true;
					}
				}
			}
			return false;
		}

		public static bool TryGetByTitle2<TEnum>(string title, out TEnum result)
			where TEnum : struct
		{
			result = default(TEnum);

			if (title != null)
			{
				foreach (var item in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
				{
					// Members with a one-argument TitleAttribute have an empty Title2, so an empty
					// title can match them.
					if (title.Equals(GetTitle2(item), StringComparison.InvariantCultureIgnoreCase))
					{
						result = item;
						return true;
					}
				}
			}
			return false;
		}

		private static string GetTitle<TEnum>(TEnum val) where TEnum : struct
		{
			var attribute = val.GetType().GetField(val.ToString())
				.GetCustomAttributes(typeof(TitleAttribute), false).FirstOrDefault();

			if (attribute == null)
				return val.ToString();

			return ((TitleAttribute)attribute).Title;
		}

		private static string GetTitle2<TEnum>(TEnum val) where TEnum : struct
		{
			var attribute = val.GetType().GetField(val.ToString())
						.GetCustomAttributes(typeof(TitleAttribute), false)
						.FirstOrDefault();

			if (attribute == null)
				return val.ToString();

			return ((TitleAttribute)attribute).Title2;
		}
	}
}
