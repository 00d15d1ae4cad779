/*
 * Reads a value by key from a string-keyed dictionary and converts it with TypeUtils.Cast. It
 * returns default(T) when the key is missing or the conversion fails. The second method falls back
 * to an origin dictionary when the first one lacks the key.
 */
using System.Collections.Generic;

namespace Priletor.Online.Common.Utils
{
	public static class DictionaryExt
	{
        public static T TryGetValue<T>(this IDictionary<string, object> dict, string key)
        {
	        if (dict.ContainsKey(key))
	        {
	            return TypeUtils.Cast<T>(dict[key]);
	        }

	        return default(T);
        }

        public static T TryGetNewOrOriginValue<T>(this IDictionary<string, object> dict, IDictionary<string, object> origin, string key)
        {
            if (dict.ContainsKey(key))
            {
                return TypeUtils.Cast<T>(dict[key]);
            }

            if (origin != null && origin.ContainsKey(key))
            {
                return TypeUtils.Cast<T>(origin[key]);
            }

            return default(T);
        }
    }
}
