/*
 * Represents one source column and renders it as SQL text, wrapped in NULLIF when empty strings
 * should read as NULL. Select, Sort and Group only pass the field to callbacks attached by
 * internal code, with Sort also recording the direction, and each returns the field so calls can
 * chain.
 */
using System;
using System.Runtime.CompilerServices;

namespace Priletor.Online.DirectQueryLib.QueryBuilder
{
    public sealed class QField
    {
        internal Action<QField> OnSort;
        internal Action<QField> OnSelect;
        internal Action<QField> OnGroup;
        private readonly bool _nullIfEmpty;
        private readonly bool _isUnicode;

        internal QField(string sourceAlias, string fieldName, string fieldAlias, bool nullIfEmpty, bool isUnicode)
        {
            FieldName = fieldName;
            FieldAlias = fieldAlias;
            SourceAlias = sourceAlias;
            _nullIfEmpty = nullIfEmpty;
            _isUnicode = isUnicode;
        }

        public string FieldAlias { get; private set; }

        public string SourceAlias { get; private set; }

        public string FieldName { get; private set; }

        public string SortDirect { get; private set; }

        public string GetExpression(bool includeAlias = false, bool includeSortDirect = false)
        {
            // Example: alias t, name Title, with nullIfEmpty and isUnicode set, gives
            // NULLIF(t.Title, N''); with includeAlias and FieldAlias Caption it becomes
            // NULLIF(t.Title, N'') AS Caption.
            string expression = _nullIfEmpty
                ? "NULLIF(" + SourceAlias + "." + FieldName + ", " + (_isUnicode ? "N" : "") + "'')"
                : SourceAlias + "." + FieldName;
            // includeAlias wins: when both flags are true only the alias is appended, never the
            // sort direction.
            if (includeAlias)
            {
                expression = expression + " AS " + FieldAlias;
            }
            else if (includeSortDirect)
            {
                expression = expression + " " + SortDirect;
            }
            return expression;
        }

        public QField Select()
        {
            OnSelect?.Invoke(this);
            return this;
        }

        public QField Sort(string sortDirect = "ASC")
        {
            SortDirect = sortDirect;
            OnSort?.Invoke(this);
            return this;
        }

        public QField Group()
        {
            OnGroup?.Invoke(this);
            return this;
        }
    }
}
