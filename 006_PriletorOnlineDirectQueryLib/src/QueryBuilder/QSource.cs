/*
 * Describes the FROM part of a query as a root node holding an ordered list of sources. Each
 * source is a table or view name or a nested QBuilder subquery, with an alias and an optional join
 * kind and ON condition. GetField hands out QField objects bound to a source's alias, creating
 * each name-and-alias pair once and reporting new ones through OnFieldAdded. ToString renders the
 * child sources one line each, in the order they were added.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Priletor.Online.DirectQueryLib.QueryBuilder
{
    [DebuggerDisplay("Alias = {Alias}")]
    public sealed class QSource
    {
        /// <summary>
        /// Raised only when GetField creates a field, not when it returns a cached one.
        /// </summary>
        internal Action<QField> OnFieldAdded;
        internal readonly QJoin Join;
        internal readonly string Source;
        internal readonly QBuilder QueryBuilder;
        internal readonly string Alias;
        internal readonly string JoinExpression;
        /// <summary>
        /// Child sources in FROM order; only the node that holds them renders them.
        /// </summary>
        private readonly List<QSource> Items = new List<QSource>();
        private readonly List<QField> Fields = new List<QField>();

        internal QSource()
        {
        }

        private QSource(string source, string alias)
        {
            this.Source=source;
            this.Alias=alias;
        }

        private QSource(DirectQueryLib.QueryBuilder.QBuilder qBuilder, string alias)
        {
            this.QueryBuilder=qBuilder;
            this.Alias=alias;
        }

        private QSource(DirectQueryLib.Enums.QJoin join, string source, string alias, string joinExpression)
            : this(source, alias)
        {
            this.Join=join;
            this.JoinExpression=joinExpression;
        }

        private QSource(DirectQueryLib.Enums.QJoin join, DirectQueryLib.QueryBuilder.QBuilder qBuilder, string alias, string joinExpression)
            : this(qBuilder, alias)
        {
            this.Join=join;
            this.JoinExpression=joinExpression;
        }

        public QField GetField(string fieldName, string fieldAlias = null, bool nullIfEmpty = false, bool isUnicode = false)
        {
            // Without an alias, the column name doubles as the alias.
            fieldAlias = fieldAlias ?? fieldName;
            // Lookup is by name and alias only, so a later call with different nullIfEmpty or
            // isUnicode gets the first field and its settings.
            QField field = Fields.FirstOrDefault(f => f.FieldName == fieldName && f.FieldAlias == fieldAlias);
            if (field == null)
            {
                field = new QField(Alias, fieldName, fieldAlias, nullIfEmpty, isUnicode);
                Fields.Add(field);
                OnFieldAdded?.Invoke(field);
            }
            return field;
        }

        public override string ToString()
        {
            return CompileSource();
        }

        internal QSource Add(string source, string alias)
        {
            QSource item = new QSource(source, alias);
            Items.Add(item);
            return item;
        }

        internal QSource Add(QBuilder source, string alias)
        {
            QSource item = new QSource(source, alias);
            Items.Add(item);
            return item;
        }

        internal QSource Add(QJoin join, string source, string alias, string joinExpression)
        {
            QSource item = new QSource(join, source, alias, joinExpression);
            Items.Add(item);
            return item;
        }

        internal QSource Add(QJoin join, QBuilder source, string alias, string joinExpression)
        {
            QSource item = new QSource(join, source, alias, joinExpression);
            Items.Add(item);
            return item;
        }

        private string CompileSource()
        {
            StringBuilder builder = new StringBuilder();
            foreach (QSource item in Items)
            {
                string line = GenerateJoineLine(item);
                if (line != null)
                {
                    builder.AppendLine(line);
                }
            }
            // Removes the newline after the last line so the text ends on the final source.
            builder.Length -= Environment.NewLine.Length;
            return builder.ToString();
        }

        private string GenerateJoineLine(QSource source)
        {
            if (source.QueryBuilder != null)
            {
                // Subquery form: the nested builder's ToString output is placed in parentheses,
                // e.g. <join title> (<subquery>) s ON s.Id = t.Id.
                return string.Format("{0} ({1}) {2} {3}",
                    EnumExtensions.GetTitle(source.Join),
                    source.QueryBuilder,
                    source.Alias,
                    source.JoinExpression != null ? "ON " + source.JoinExpression : "");
            }
            // Named source form, e.g. <join title> Orders o ON o.Id = c.OrderId; without a join
            // expression the line ends in a space.
            if (source.Source != null)
            {
                return EnumExtensions.GetTitle(source.Join) + " " + source.Source + " " + source.Alias + " " + (source.JoinExpression != null ? "ON " + source.JoinExpression : "");
            }
            // A node with neither a subquery nor a name produces no line, and CompileSource skips
            // it.
            return null;
        }
    }
}
