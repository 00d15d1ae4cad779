/*
 * Formats a dictionary as "key = value" pairs joined by ", ", giving an empty string for null or
 * empty input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CalroTec.Utils
{
    internal static class DictionaryExtensions
    {
        public static string PrintToString(this IDictionary<string, object> dictionary)
        {
            if (dictionary == null || !dictionary.Any())
            {
                return string.Empty;
            }

            var result = new StringBuilder();
            var pairs = dictionary;

            foreach (var pair in pairs)
            {
                result.Append($"{pair.Key} = {pair.Value}, ");
            }

            // Drops the trailing ", "; {a:1, b:2} gives "a = 1, b = 2".
            result.Length -= 2;

            return result.ToString();
        }
    }
}
