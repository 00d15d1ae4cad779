/*
 * A column name with its DbType, plus a comparer that treats two columns as equal when their names
 * match, ignoring DbType.
 */
using System.Collections.Generic;
using System.Data;

namespace CalroTec.Models
{
    internal class WFEntityColumnModel
    {
        public string Name { get; set; }
        public DbType DbType { get; set; }
    }

    internal class WFEntityColumnModelComparer : IEqualityComparer<WFEntityColumnModel>
    {
        public bool Equals(WFEntityColumnModel x, WFEntityColumnModel y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;
            // Ordinal, case-sensitive comparison: "Qty" and "QTY" differ, and a null Name throws.
            return x.Name.Equals(y.Name);
        }

        public int GetHashCode(WFEntityColumnModel obj)
        {
            return obj.Name.GetHashCode();
        }
    }
}
