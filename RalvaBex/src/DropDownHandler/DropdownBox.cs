/*
 * A ComboBox that pairs each displayed text with an integer value, keyed by the item's position.
 * It raises DropDownChange with that value, not the position, whenever the selection changes.
 * AddItem and Clear keep the items and the map in step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalvaBex;

namespace RalvaBex.DropDownHandler
{
    class DropdownBox : ComboBox
    {
        #region Variables

        /// <summary>
        /// Positions come from Items.Add, so items added any other way have no value, and
        /// GetSelectedIndex throws when one of them is selected.
        /// </summary>
        Dictionary<int, int> valueToIndex = new Dictionary<int, int>();
        public event EventHandler<DropdownChangedEventArgs> DropDownChange;

        #endregion Variables

        #region Constructors

        public DropdownBox()
        {
            SelectedIndexChanged += (s, e) =>
            {
                DropDownChange?.Invoke(s, new DropdownChangedEventArgs(GetSelectedIndex(SelectedIndex)));
            };
        }
        #endregion Constructors

        #region Functions
        public int AddItem(string text, int value)
        {
            int index = Items.Add(text);
            valueToIndex.Add(index, value);
            return index;
        }
        public void Clear()
        {
            Items.Clear();
            valueToIndex.Clear();
        }
        public int GetSelectedIndex(int index = -1)
        {
            if (index < 0)
            {
                index = this.SelectedIndex;
            }
            // With nothing selected there is no mapped value, so 0 is returned.
            if (index >= 0)
            {
                return valueToIndex[index];
            }
            return 0;
        }
        public object GetSelectedItem()
        {
            // Falls back to the first item when nothing is selected. This sets the selection, so
            // SelectedIndexChanged and DropDownChange fire.
            if (this.SelectedItem == null && this.Items.Count > 0)
            {
                this.SelectedItem = this.Items[0];
            }
            return SelectedItem;
        }
        #endregion Functions
    }
}
