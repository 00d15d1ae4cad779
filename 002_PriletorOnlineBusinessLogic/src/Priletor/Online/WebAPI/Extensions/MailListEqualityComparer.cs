/*
 * Compares two dictionaries over a fixed key set, treating values as equal when their string forms
 * match case-insensitively. A null dictionary or an empty key set always compares unequal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.WebAPI.Extensions
{
    public class MailListEqualityComparer
    {
        private readonly IEnumerable<string> _keys;

        public MailListEqualityComparer(IEnumerable<string> keys)
        {
            _keys = keys ?? new List<string>();
        }

        public bool IsEqual(IDictionary<string, object> x, IDictionary<string, object> y)
        {
            if (x == null || y == null)
            {
                return false;
            }

            return _keys.Any() && _keys.All(key => string.Equals(x[key]?.ToString(), y[key]?.ToString(), StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
