/*
 * Dropdown variant that shows a TextBox, with its starting text looked up by combo type. When a
 * handler is given, each text change is passed to it with a change value of 0.
 */
using System;
using System.Windows.Forms;

namespace RalvaBex.DropDownHandler
{
    public class TextboxCombo : BaseCombo
    {

        public TextboxCombo (BaseComboTypes type, int index, EventHandler<DropdownChangedEventArgs> eventFunction) : base(type, index, eventFunction)
        {
            ComboItem = new TextBox()
            {
                Text = DropDownCategories.TextBoxDictionary[type],
                Width = 121
            };

            if (eventFunction != null)
            {
                (ComboItem as TextBox).TextChanged += new EventHandler((s,e) =>
                {
                    // The value is always 0 and the new text is not included, so handlers read the
                    // text from the sender.
                    EventFunction(s, new DropdownChangedEventArgs(0));
                });
            }
        }

        internal override Control GetComboItem()
        {
            return base.GetComboItem();
        }
    }
}
