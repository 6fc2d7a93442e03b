/*
 * Extends IComparer with the property and direction to sort by; both are settable, so one comparer
 * can be reconfigured before each sort.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace RalvaBex.Panels.PanelHelperClasses
{
    public interface ISortComparer<T> : System.Collections.Generic.IComparer<T>
    {
        PropertyDescriptor SortProperty { get; set; }
        ListSortDirection SortDirection { get; set; }
    }

}
