/*
 * Fills a drop-down list with the options of one mode, taken from a per-type table, and can
 * rebuild it with some option positions left out. AdjustBox switches mode, AdjustDropdowns hides
 * positions within the current mode, and ResetDropdowns restores the full list. Each one clears
 * the box, re-adds options with their full-list position and selects the first option shown. The
 * hidingOptions flag links them, so ResetDropdowns can skip work when nothing was hidden.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System;

namespace RalvaBex.DropDownHandler
{
    public class DropdownCombo : BaseCombo
    {
        /// <summary>
        /// The mode whose option list is shown; AdjustBox is the only place it changes.
        /// </summary>
        BaseComboSubTypes currentMode;
        /// <summary>
        /// Option lists for this combo's type, keyed by mode; the order of each list defines the
        /// positions that SkipData refers to.
        /// </summary>
        readonly Dictionary<BaseComboSubTypes, List<string>> DropdownModes;

        /// <summary>
        /// Set when the shown list may lack options, so ResetDropdowns knows a rebuild is needed.
        /// </summary>
        bool hidingOptions = false;

        public DropdownCombo(BaseComboTypes type, int index, EventHandler<DropdownChangedEventArgs> eventFunction) : base(type, index, eventFunction)
        {
            ComboItem = new DropdownBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            DropdownModes = DropDownCategories.DropDownDictionary[type];
            // The Default mode is preferred; otherwise the first key of the table is used.
            if (DropdownModes.ContainsKey(BaseComboSubTypes.Default))
            {
                AdjustBox(BaseComboSubTypes.Default, new DropDownCategories.SkipData());
            }
            else
            {
                AdjustBox(DropdownModes.Keys.First(), new DropDownCategories.SkipData());
            }
            // The handler receives the selected option's position in the full mode list.
            if (eventFunction != null)
            {
                (ComboItem as DropdownBox).DropDownChange += (s, e)=>EventFunction(s, 
                    new DropdownChangedEventArgs(DropdownModes[currentMode].IndexOf((ComboItem as ComboBox).SelectedItem?.ToString())));
            }

        }

        internal override void AdjustBox(BaseComboSubTypes mode, DropDownCategories.SkipData skipData)
        {
            // Asking for the current mode, or for one the table lacks, leaves the box unchanged.
            if (currentMode != mode && DropdownModes.ContainsKey(mode))
            {
                currentMode = mode;
                DropdownBox comboItem = ComboItem as DropdownBox;
                comboItem.Clear();
                bool skipTypes = skipData.skipTypes != null;
                hidingOptions = skipTypes;
                for (int i = 0; i < DropdownModes[mode].Count; i++)
                {
                    if (!skipTypes || !skipData.skipTypes.Contains(i))
                    {
                        comboItem.AddItem(DropdownModes[mode][i], i);

                    }
                }
                // Selects the first option that was not skipped.
                comboItem.SelectedItem = DropdownModes[mode].Where((o, i) => !skipTypes || !skipData.skipTypes.Contains(i)).FirstOrDefault();
            }
        }

        internal void AdjustDropdowns(DropDownCategories.SkipData skipData)
        {
            DropdownBox comboItem = ComboItem as DropdownBox;
            comboItem.Clear();
            bool skipTypes = skipData.skipTypes != null;
            for (int i = 0; i < DropdownModes[currentMode].Count; i++)
            {
                if (!skipTypes || !skipData.skipTypes.Contains(i))
                {
                    comboItem.AddItem(DropdownModes[currentMode][i], i);

                }
            }
            // Example: with options A, B, C and skipped positions {0}, B is selected; if every
            // position is skipped, null is selected.
            comboItem.SelectedItem = DropdownModes[currentMode].Where((o, i) => !skipTypes || !skipData.skipTypes.Contains(i)).FirstOrDefault();
            hidingOptions = true;
        }

        internal void ResetDropdowns()
        {
            if (!hidingOptions)
            {
                return;
            }
            hidingOptions = false;
            DropdownBox comboItem = ComboItem as DropdownBox;
            comboItem.Clear();
            for (int i = 0; i < DropdownModes[currentMode].Count; i++)
            {
                comboItem.AddItem(DropdownModes[currentMode][i], i);
            }
            comboItem.SelectedItem = DropdownModes[currentMode].First();
            return;
        }



        /// <summary>
        /// Returns the selected option's text, so an option must be selected.
        /// </summary>
        internal string GetState() => (ComboItem as ComboBox).SelectedItem.ToString();

        internal override Control GetComboItem() => base.GetComboItem();
        internal ComboBox GetComboBox() => ComboItem as ComboBox;
    }
}
