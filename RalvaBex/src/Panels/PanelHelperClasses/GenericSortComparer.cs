/*
 * Orders objects of type T by one property, read through a PropertyDescriptor, in ascending or
 * descending order. The name-based constructor looks the property up on T ignoring case. If no
 * property matches, or none is given, Compare treats every pair as equal. Values that are null or
 * not IComparable also compare as equal.
 */
using System;
using System.ComponentModel;

namespace RalvaBex.Panels.PanelHelperClasses
{
    public class GenericSortComparer<T> : ISortComparer<T>
    {
        public GenericSortComparer() {}

        public GenericSortComparer(string sortProperty, ListSortDirection sortDirection)
            : this(TypeDescriptor.GetProperties(typeof(T)).Find(sortProperty, true), sortDirection)
        { }

        public GenericSortComparer(PropertyDescriptor sortProperty, ListSortDirection sortDirection)
        {
            this.SortDirection = sortDirection;
            this.SortProperty  = sortProperty;
        }

        public PropertyDescriptor SortProperty { get; set; }

        public ListSortDirection SortDirection { get; set; }

        public int Compare(T x, T y)
        {
            if (this.SortProperty == null)
            {
                return 0;
            }

            if (!(this.SortProperty.GetValue(x) is IComparable first) || !(this.SortProperty.GetValue(y) is IComparable second))
            {
                return 0;
            }

            return this.SortDirection == ListSortDirection.Ascending 
                   ? first.CompareTo(second) 
                   : second.CompareTo(first);
        }
    }
}
