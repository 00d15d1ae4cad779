/*
 * Holds the names one field goes by on the web side, the mobile side, in queries and as a column,
 * plus an optional relative column, and returns any one of them by FieldMapType through the
 * indexer. FieldMapping reads records only through that indexer to build its lookup tables.
 */
using System;

namespace Priletor.Online.Common.FieldMaps
{
    public class FieldMapRecord
    {
        /// <summary>
        /// The four required names must be non-null and non-empty or an ArgumentException is thrown
        /// whose message is the parameter name; relativeCol is not checked and defaults to null.
        /// </summary>
        public FieldMapRecord(string webName, string mobileName,  string queryAlias, string columnName, string relativeCol = null)
        {
            if (string.IsNullOrEmpty(webName))
            {
                throw new ArgumentException("webName");
            }

            if (string.IsNullOrEmpty(mobileName))
            {
                throw new ArgumentException("mobileName");
            }

            if (string.IsNullOrEmpty(queryAlias))
            {
                throw new ArgumentException("queryAlias");
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentException("columnName");
            }

            WebName = webName;
            MobileName = mobileName;
            QueryAlias = queryAlias;
            ColumnName = columnName;
            RelativeCol = relativeCol;
        }

        /// <summary>
        /// Only the RelativeCol case can return null, and FieldMapping leaves null names out of its
        /// reverse tables.
        /// </summary>
        public string this[FieldMapType type]
        {
            get
            {
                switch (type)
                {
                    case FieldMapType.WebName:
                        return WebName;
                    case FieldMapType.MobileName:
                        return MobileName;
                    case FieldMapType.QueryAlias:
                        return QueryAlias;
                    case FieldMapType.ColumnName:
                        return ColumnName;
                    case FieldMapType.RelativeCol:
                        return RelativeCol;
                    default:
                        // Reached for a FieldMapType value outside the five handled cases, such as
                        // an integer cast to the enum.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string WebName { get; private set; }
        public string MobileName { get; private set; }
        public string QueryAlias { get; private set; }
        public string ColumnName { get; private set; }
        /// <summary>
        /// Unlike the other names, this one has a public setter and can be changed or cleared after
        /// construction.
        /// </summary>
        public string RelativeCol { get; set; }
    }
}
