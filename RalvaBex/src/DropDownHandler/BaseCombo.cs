/*
 * Wraps a WinForms input control together with a caption label taken from the type's display text,
 * a table index, an active flag and an optional change callback. CheckboxCombo supplies a CheckBox
 * as the control and reports its state to the callback as 1 when checked and 0 when unchecked.
 * Subclasses may override AdjustBox, which does nothing here.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using CyvaLix;

namespace RalvaBex.DropDownHandler
{
    public class BaseCombo
    {
        #region Variables

        internal Label Label { get; private set;}
        public Control ComboItem { get; protected set; }
        public int TableIndex { get; private set; }
        public BaseComboTypes DropDownType { get; private set; }

        public EventHandler<DropdownChangedEventArgs> EventFunction { get; protected set; }
        public bool Active = true;
        #endregion Variables

        #region Constructors

        public BaseCombo(BaseComboTypes type, int index, EventHandler<DropdownChangedEventArgs> EventFunction = null)
        {
            DropDownType = type;
            TableIndex = index;
            this.EventFunction = EventFunction;
            // The type must be a key of DropdownTypesToStringDictionary, or the lookup throws
            // before the label is created.
            Label = new Label() { Text = DropDownCategories.DropdownTypesToStringDictionary[type], TextAlign = ContentAlignment.BottomLeft };
        }

        #endregion Constructors

        #region Functions

        internal virtual Control GetComboItem() 
        {
            return ComboItem;
        }

        /// <summary>
        /// Empty in the base class, so calling it on a plain BaseCombo changes nothing.
        /// </summary>
        internal virtual void AdjustBox(BaseComboSubTypes mode, DropDownCategories.SkipData skipData) { }

        #endregion Functions
    }

    class CheckboxCombo : BaseCombo
    {
        #region Constructors

        public CheckboxCombo(BaseComboTypes type, int index, EventHandler<DropdownChangedEventArgs> eventFunction) : base(type, index, eventFunction)
        {
            // The type must also be a key of TextBoxDictionary, since its value becomes the
            // checkbox caption.
            CheckBox temp = new CheckBox() { Text = DropDownCategories.TextBoxDictionary[type], Width = 121};
            ComboItem = temp;
            if (eventFunction != null)
            {
                // The handler is attached only when a callback was given, so a null callback is
                // never invoked.
                temp.CheckedChanged += (s, e) =>
                {
                    EventFunction(s, new DropdownChangedEventArgs(temp.Checked ? 1 : 0));
                };
            }
        }

        #endregion Constructors

        #region Functions

        internal override Control GetComboItem()
        {
            return base.GetComboItem();
        }

        #endregion Functions
    }
}
