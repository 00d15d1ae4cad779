/*
 * Converts an object to T. It uses a direct cast when the types match exactly, Convert.ChangeType
 * otherwise, and the underlying type when T is Nullable.
 */
using System;

namespace Priletor.Online.Common.Utils
{
	public static class TypeUtils
	{
		public static bool TryCast<T>(this object value)
		{
			T result;
			return TryCast(value, out result);
		}

		public static bool TryCast<T>(this object value, out T result)
		{
			// Null counts as success with default(T), so Cast returns null or zero for it.
			if (value == null)
			{
				result = default(T);
				return true;
			}

			try
			{
				if (typeof(T) == value.GetType() || (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(Nullable<>) && Nullable.GetUnderlyingType(typeof(T)) == value.GetType()))
				{
					result = (T)value;
				}
				else if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					result = (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)));
				}
				else
				{
					result = (T)Convert.ChangeType(value, typeof(T));
				}

				return true;
			}
			catch
			{
				result = default(T);
				return false;
			}
		}

		public static T Cast<T>(object value)
		{
			T result;
			TryCast(value, out result);
			return result;
		}
	}
}
