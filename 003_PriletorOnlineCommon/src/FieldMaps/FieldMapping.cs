/*
 * Builds two lookup tables between a struct key, typically a field enum, and string names: a
 * direct table from key to name and a back table from name to key. The constructors differ only in
 * where the names come from: a plain dictionary, one FieldMapType column of FieldMapRecord values,
 * or those records overridden per key by a dictionary. Both tables are filled once in the
 * constructor. The indexers return null for a null or unknown input instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.Common.FieldMaps
{
    public class FieldMapping<TKey> : IMapping<string, TKey?>
        where TKey : struct
    {
        /// <summary>
        /// Name to key; when several keys share a name, GroupBy keeps them in source order and
        /// g.First() picks the earliest, so later keys cannot be found by that name.
        /// </summary>
        private readonly IDictionary<string, TKey> _backMapping;
        private readonly IDictionary<TKey, string> _directMapping;

        public FieldMapping(IDictionary<TKey, string> dic)
        {
            // Keeps the caller's dictionary reference, so later edits to it show up in direct
            // lookups but not in the back table, which is computed here once.
            _directMapping = dic;
            _backMapping = _directMapping
                .Where(x => x.Value != null)
                .GroupBy(x => x.Value, x => x.Key)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// Example with InstrumentMapping.Map, from MobileName to WebName: this["SERIAL_NO"] gives
        /// SerialNumber and this[SerialNumber] gives "serialNumber".
        /// </summary>
        public FieldMapping(FieldMapType from, FieldMapType to, IDictionary<TKey, FieldMapRecord> map, IEqualityComparer<string> comparer = null)
        {
            // When to is RelativeCol and a record has none, the key maps to null, which TryGetName
            // returns just as it does for a missing key.
            _directMapping = map.ToDictionary(x => x.Key, x => x.Value[to]);
            // The comparer is applied in GroupBy and ToDictionary, so names equal under a
            // case-insensitive comparer collapse to one entry, and lookups use the same comparer.
            _backMapping = map.Where(x => x.Value[from] != null)
                .GroupBy(x => x.Value[from], x => x.Key, comparer)
                .ToDictionary(g => g.Key, g => g.First(), comparer);
        }

        /// <summary>
        /// Both directions use the same column, with the default string comparer.
        /// </summary>
        public FieldMapping(FieldMapType from, IDictionary<TKey, FieldMapRecord> map): this(from, from, map)
        {

        }

        /// <summary>
        /// The dictionary overrides the from column, but only for the back table; the direct table
        /// still reads the to column of each record.
        /// </summary>
        public FieldMapping(IDictionary<TKey, string> dic, FieldMapType from, FieldMapType to, IDictionary<TKey, FieldMapRecord> map, IEqualityComparer<string> comparer = null)
        {
            _directMapping = map.ToDictionary(x => x.Key, x => x.Value[to]);
            // GroupJoin keeps every key of map and uses the dictionary's name when one exists for
            // that key; keys found only in dic are dropped.
            var keyNames = map.GroupJoin(dic, m => m.Key, d => d.Key,
                (m, d) => new { Key = m.Key, Name = d.Count() > 0 ? d.First().Value : m.Value[from] });
            _backMapping = keyNames
                .Where(x => x.Name != null)
                .GroupBy(x => x.Name, x => x.Key, comparer)
                .ToDictionary(g => g.Key, g => g.First(), comparer);
        }

        /// <summary>
        /// The override applies in both directions, and names compare with the default
        /// case-sensitive comparer.
        /// </summary>
        public FieldMapping(IDictionary<TKey, string> dic, FieldMapType from, IDictionary<TKey, FieldMapRecord> map)
        {
            var keyNames = map.GroupJoin(dic, m => m.Key, d => d.Key, (m, d) => new { Key = m.Key, Name = d.Count() > 0 ? d.First().Value : m.Value[from] });
            _directMapping = keyNames.ToDictionary(x => x.Key, x => x.Name);
            _backMapping = keyNames
                .Where(x => x.Name != null)
                .GroupBy(x => x.Name, x => x.Key)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// The override applies to the direct table only; the back table still comes from the from
        /// column of each record.
        /// </summary>
        public FieldMapping(FieldMapType from, FieldMapType to, IDictionary<TKey, FieldMapRecord> map, IDictionary<TKey, string> dic)
        {
            var keyNames = map.GroupJoin(dic, m => m.Key, d => d.Key, (m, d) => new { Key = m.Key, Name = d.Count() > 0 ? d.First().Value : m.Value[to] });
            _directMapping = keyNames.ToDictionary(x => x.Key, x => x.Name);
            _backMapping = map
                .Where(x => x.Value[from] != null)
                .GroupBy(x => x.Value[from], x => x.Key)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// A null key returns null.
        /// </summary>
        public string this[TKey? key]
        {
            get { return TryGetName(key); }
        }

        public TKey? this[string name]
        {
            get { return TryGetKey(name); }
        }
        
        private string TryGetName(TKey? key)
        {
            if (key.HasValue && _directMapping.ContainsKey(key.Value))
            {
                return _directMapping[key.Value];
            }
            return null;
        }

        /// <summary>
        /// Null or unknown names yield null; matching uses the comparer given at construction,
        /// or the default comparer when none was given.
        /// </summary>
        private TKey? TryGetKey(string name)
        {
            if (name != null && _backMapping.ContainsKey(name))
            {
                return _backMapping[name];
            }
            return null;
        }
    }
}
