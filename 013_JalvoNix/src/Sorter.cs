/*
 * Supplies the predicate used to find where an item belongs while a list of ListViewItem objects
 * is built up in order. A Sorter is set up with a direction, a column data type and a column
 * number. The caller then stores the text of the item being placed in currentString and passes
 * Sort as a match predicate, so the first existing item for which Sort returns true marks the
 * insert position. Column text is compared through one of four string comparers that parse it as
 * int, decimal or date, or compare it as text. Empty or missing cells are compared as 0, empty
 * text or the minimum date when ascending, and as the type's maximum when descending.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace JalvoNix
{
    public class Sorter
    {
        /// <summary>
        /// Must hold the text of the item being placed before each search, because Sort reads it on
        /// every call.
        /// </summary>
        public string currentString;
        public int columnNo;
        SupportedDataTypeForListViewSorting dataType;
        delegate bool SortingDelegate(ListViewItem s);
        SortingDelegate doSorting;
        IComparer<string> compareIt;
        /// <summary>
        /// SortOrder.None is handled like Descending. A data type outside the four listed leaves
        /// compareIt null, and the first comparison then throws.
        /// </summary>
        public Sorter(SortOrder sortOrder, SupportedDataTypeForListViewSorting type,int columnNo)
        {
            this.columnNo = columnNo;
            this.dataType = type;
            switch(sortOrder)
            {
                case SortOrder.Ascending:
                    this.doSorting = new SortingDelegate(SortAscending);
                    break;
                case SortOrder.None:
                case SortOrder.Descending:
                    this.doSorting = new SortingDelegate(SortDescending);
                    break;
                
            }
            switch (dataType)
            {
                case SupportedDataTypeForListViewSorting.INT:
                    compareIt = new IntComparer();
                    break;
                case SupportedDataTypeForListViewSorting.DECIMAL:
                    compareIt = new DecimalComparer();
                    break;
                case SupportedDataTypeForListViewSorting.STRING:
                    compareIt = new StringComparer();
                    break;
                case SupportedDataTypeForListViewSorting.DATETIME:
                    compareIt = new DateTimeComparer();
                    break;
            }
        }
        public bool Sort(ListViewItem s)
        {
            // doSorting is set for all three SortOrder values, so false comes back only for a
            // sortOrder outside them.
            if (doSorting != null)
            {
                return doSorting(s);
            }
            return false;
        }
        private bool SortAscending(ListViewItem s)
        {
            // If the data-type switch below matches no case, the -1 remains and the method returns
            // true.
            int numCompare = -1;
            if (s.SubItems.Count > columnNo)
            {
                if (string.IsNullOrEmpty(s.SubItems[columnNo].Text))
                {
                    switch (dataType)
                    {
                        case SupportedDataTypeForListViewSorting.INT:
                            // An empty cell is compared as 0, empty text or DateTime.MinValue's
                            // text, so in ascending order it acts as the smallest value.
                            numCompare = compareIt.Compare(currentString, "0"); break;
                        case SupportedDataTypeForListViewSorting.DECIMAL:
                            numCompare = compareIt.Compare(currentString, "0"); break;
                        case SupportedDataTypeForListViewSorting.STRING:
                            numCompare = compareIt.Compare(currentString, ""); break;
                        case SupportedDataTypeForListViewSorting.DATETIME:
                            numCompare = compareIt.Compare(currentString, DateTime.MinValue.ToString()); break;
                    }
                }
                else
                {
                    // For INT with currentString "5" and cell "8", Compare gives -1, so Sort
                    // returns true and the new item goes before the 8.
                    numCompare = compareIt.Compare(currentString, s.SubItems[columnNo].Text);
                }
            }
            else
            {
                switch (dataType)
                {
                    case SupportedDataTypeForListViewSorting.INT:
                        numCompare = compareIt.Compare(currentString, "0"); break;
                    case SupportedDataTypeForListViewSorting.DECIMAL:
                        numCompare = compareIt.Compare(currentString, "0"); break;
                    case SupportedDataTypeForListViewSorting.STRING:
                        numCompare = compareIt.Compare(currentString, ""); break;
                    case SupportedDataTypeForListViewSorting.DATETIME:
                        numCompare = compareIt.Compare(currentString, DateTime.MinValue.ToString()); break;
                }
            }
            // True when the new value is less than or equal to this item's value, so the new item
            // lands ahead of the first item not smaller than it.
            if (numCompare <= 0)
                return true;
            return false;
        }
        private bool SortDescending(ListViewItem s)
        {
            int numCompare = -1;
            if (s.SubItems.Count > columnNo)			// 0 is extra check column
            {
                if (string.IsNullOrEmpty(s.SubItems[columnNo].Text))
                {
                    switch (dataType)
                    {
                        case SupportedDataTypeForListViewSorting.INT:
                            // Empty numeric and date cells count as the type's maximum, so in
                            // descending order the new value is rarely greater and the empty cells
                            // stay toward the front.
                            numCompare = compareIt.Compare(currentString, Int32.MaxValue.ToString());
                            break;
                        case SupportedDataTypeForListViewSorting.DECIMAL:
                            numCompare = compareIt.Compare(currentString, Decimal.MaxValue.ToString());
                            break;
                        case SupportedDataTypeForListViewSorting.STRING:
                            // For STRING an empty cell still compares as "", so any non-empty new
                            // value is greater and is placed ahead of it.
                            numCompare = compareIt.Compare(currentString, "");
                            break;
                        case SupportedDataTypeForListViewSorting.DATETIME:
                            numCompare = compareIt.Compare(currentString, DateTime.MaxValue.ToString()); break;
                    }
                }
                else
                {
                    numCompare = compareIt.Compare(currentString, s.SubItems[columnNo].Text);
                }
            }
            else
            {
                switch (dataType)
                {
                    case SupportedDataTypeForListViewSorting.INT:
                        numCompare = compareIt.Compare(currentString, Int32.MaxValue.ToString());
                        break;
                    case SupportedDataTypeForListViewSorting.DECIMAL:
                        numCompare = compareIt.Compare(currentString, Decimal.MaxValue.ToString());
                        break;
                    case SupportedDataTypeForListViewSorting.STRING:
                        numCompare = compareIt.Compare(currentString, "");
                        break;
                    case SupportedDataTypeForListViewSorting.DATETIME:
                        numCompare = compareIt.Compare(currentString, DateTime.MaxValue.ToString()); break;
                }
            }
            // True only when the new value is strictly greater: INT "9" against "7" gives 1, so 9
            // goes before 7, while an equal value goes after the existing one.
            if (numCompare <= 0)
                return false;
            return true;
        }
    }

    class DateTimeComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Any parse failure returns -1 whichever side failed, so unparsable text reads as
            // "less than". DateTime.Parse uses the thread's current culture, so the culture set
            // elsewhere decides which formats parse.
            int result=-1;
            try 
            {
                DateTime d1 = DateTime.Parse(x);
                DateTime d2 = DateTime.Parse(y);
                result = d1.CompareTo(d2);
            }
            catch
            {
                result = -1;
            }
            return result;
        }
    }
    class StringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // string.CompareTo compares using the current culture, and a null x throws.
            return x.CompareTo(y);
        }
    }
    class IntComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // int.Parse accepts only whole numbers within Int32 range, so "3.5" or "99999999999"
            // fails and yields -1.
            int result=-1;
            try 
            {
                int d1 = int.Parse(x);
                int d2 = int.Parse(y);
                result = d1.CompareTo(d2);
            }
            catch
            {
                result = -1;
            }
            return result;
        }
    }
    class DecimalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            int result=-1;
            try 
            {
                // decimal.Parse reads separators from the current culture, so the same text such
                // as "1,5" can give different values under different cultures; a failure yields
                // -1.
                decimal d1 = decimal.Parse(x);
                decimal d2 = decimal.Parse(y);
                result = d1.CompareTo(d2);
            }
            catch
            {
                result = -1;
            }
            return result;
        }
    }
}
