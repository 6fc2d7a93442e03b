/*
 * Event data that carries one integer change value from a dropdown to its handler; the value is
 * fixed when the object is created.
 */
using System;
using System.Windows.Forms;

namespace RalvaBex.DropDownHandler
{
    public class DropdownChangedEventArgs : EventArgs
    {
        private readonly int _dropDownChangeValue;

        public DropdownChangedEventArgs(int dropDownChangeValue)
        {
            _dropDownChangeValue = dropDownChangeValue;
        }

        public int DropDownChangeValue => _dropDownChangeValue;
    }
}
