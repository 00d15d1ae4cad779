/*
 * Holds the SELECT list, fields rendered with AS and their alias followed by raw expressions,
 * joined by a comma and newline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.DirectQueryLib.QueryBuilder
{
    internal sealed class QSelect
    {
        private readonly List<QField> Items = new List<QField>();
        private readonly List<string> Expressions = new List<string>();

        internal void Add(QField field)
        {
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
            // Union drops identical texts, so a field added twice appears once.
            return string.Join("," + Environment.NewLine,
                Items.Select(f => f.GetExpression(true, false)).Union(Expressions));
        }
    }
}
