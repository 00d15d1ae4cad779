/*
 * Collects ORDER BY entries, fields rendered with their sort direction followed by raw
 * expressions, and joins them with a comma and newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.DirectQueryLib.QueryBuilder
{
    public class QOrder
    {
        private readonly List<QField> Items = new List<QField>();
        private readonly List<string> Expressions = new List<string>();

        internal bool Any
        {
            get { return Items.Any() || Expressions.Any(); }
        }

        internal System.Collections.Generic.Dictionary<string, string> PagingSortFields
        {
            // Maps each field's alias to its direction; ToDictionary throws if two distinct fields
            // share an alias.
            get { return Items.ToDictionary(sf => sf.FieldAlias, sf => sf.SortDirect); }
        }

        internal void Add(QField field)
        {
            // Fields are compared by reference, so adding the same instance twice keeps one entry
            // at its first position.
            if (Items.Contains(field))
            {
                return;
            }
            Items.Add(field);
        }

        internal void Add(string expression)
        {
            Expressions.Add(expression);
        }

        public override string ToString()
        {
            return CompileSelect();
        }

        private string CompileSelect()
        {
            return string.Join("," + Environment.NewLine,
                Items.Select(f => f.GetExpression(false, true)).Union(Expressions));
        }
    }
}
