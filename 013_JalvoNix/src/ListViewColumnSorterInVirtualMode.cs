/*
 * Orders ListViewItem objects by values stored in their Tag properties, for lists sorted outside
 * the ListView control itself. SortColumn picks where the value is read: 0 means the item's own
 * Tag, and a positive number n means the Tag of sub-item n - 1. Order then keeps, negates or
 * zeroes the comparison result. Values are compared by their runtime type, and the first
 * argument's type alone decides how.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JalvoNix
{
    public class ListViewColumnSorterInVirtualMode : IComparer<ListViewItem>
    {
        private int ColumnToSort;
        private System.Windows.Forms.SortOrder OrderOfSort = System.Windows.Forms.SortOrder.None;
        private System.Collections.CaseInsensitiveComparer ObjectCompare;

        public ListViewColumnSorterInVirtualMode()
        {
            ColumnToSort = 0;
            OrderOfSort = System.Windows.Forms.SortOrder.None;
            ObjectCompare = new System.Collections.CaseInsensitiveComparer();
        }

        public int Compare(ListViewItem x, ListViewItem y)
        {
            int compareResult = 0;       

            ListViewItem listViewX;
            ListViewItem listViewY;

            listViewX = x;
            listViewY = y;

            // Column numbers are shifted down by one, so SortColumn 2 reads SubItems[1].Tag; a
            // column beyond the item's sub-item count throws.
            if (ColumnToSort > 0)
            {
               compareResult = CompareTwoObjects(listViewX.SubItems[ColumnToSort -1].Tag, listViewY.SubItems[ColumnToSort - 1 ].Tag);
            }
            else
            {
               compareResult = CompareTwoObjects(listViewX.Tag, listViewY.Tag);
            }

            if (OrderOfSort == System.Windows.Forms.SortOrder.Ascending)
            {
                return compareResult;
            }
            else if (OrderOfSort == System.Windows.Forms.SortOrder.Descending)
            {
                // Descending negates the result, so an item that would come first comes last.
                return (-compareResult);
            }
            else
            {
                // With SortOrder.None every pair compares equal, leaving the final order to
                // whatever sorting routine calls this comparer.
                return 0;
            }
        }

        private int CompareTwoObjects(object x, object y)
        {
            int returnVal = 0;
            // A null on either side counts as equal to anything.
            if (x == null || y == null)
            {
                return returnVal;
            }
            // The branch is chosen by x's exact type, and y is unboxed as that same type, so a y
            // Tag of another type throws InvalidCastException. Types not listed, such as double or
            // long, compare as 0.
            if (x.GetType() == typeof(string))
            {
                // Comparer.Default compares strings using the current culture.
                returnVal = System.Collections.Comparer.Default.Compare(x, y);
            }
            else if (x.GetType() == typeof(Int32))
            {
                Int32 xValue = (Int32)x;
                Int32 yValue = (Int32)y;

                if (xValue == yValue)
                {
                    returnVal = 0;
                }
                else if (xValue < yValue)
                {
                    returnVal = -1;
                }
                else
                {
                    returnVal = 1;
                }
            }
            else if (x.GetType() == typeof(float))
            {
                // NaN is neither equal to nor less than any value, so a NaN x falls through to
                // return 1.
                float xValue = (float)x;
                float yValue = (float)y;

                if (xValue == yValue)
                {
                    returnVal = 0;
                }
                else if (xValue < yValue)
                {
                    returnVal = -1;
                }
                else
                {
                    returnVal = 1;
                }
            }
            else if (x.GetType() == typeof(decimal))
            {
                decimal xValue = (decimal)x;
                decimal yValue = (decimal)y;

                if (xValue == yValue)
                {
                    returnVal = 0;
                }
                else if (xValue < yValue)
                {
                    returnVal = -1;
                }
                else
                {
                    returnVal = 1;
                }
            }
            else if (x.GetType() == typeof(Int16))
            {
                Int16 xValue = (Int16)x;
                Int16 yValue = (Int16)y;

                if (xValue == yValue)
                {
                    returnVal = 0;
                }
                else if (xValue < yValue)
                {
                    returnVal = -1;
                }
                else
                {
                    returnVal = 1;
                }
            }
            else if(x.GetType() == typeof(DateTime))
            {
                DateTime xValue = (DateTime)x;
                DateTime yValue = (DateTime)y;

                if (xValue == yValue)
                {
                    returnVal = 0;
                }
                else if (xValue < yValue)
                {
                    returnVal = -1;
                }
                else
                {
                    returnVal = 1;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Set before each sort: 0 selects the item Tag, and n selects sub-item n - 1.
        /// </summary>
        public int SortColumn
        {
            set { ColumnToSort = value; }
            get { return ColumnToSort; }
        }

        public System.Windows.Forms.SortOrder Order
        {
            set { OrderOfSort = value; }
            get { return OrderOfSort; }
        }
    }
}
