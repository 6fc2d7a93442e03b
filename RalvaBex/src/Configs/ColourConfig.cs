/*
 * Applies a dark-mode palette to WinForms controls. RecursiveColouring walks a control collection
 * and sets either the fore or the back colour on a fixed set of control kinds. It descends only
 * into some container kinds. Any DataGridView it meets is passed to ColourDataGridView, which
 * styles the grid from ColourLookup and ignores the colour argument.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.Configs
{
    internal static class ColourConfig
    {
        /// <summary>
        /// ColourDataGridView reads four of these keys through the indexer, so removing any of
        /// those four entries makes grid styling throw.
        /// </summary>
        internal static readonly Dictionary<ColourEnum, System.Drawing.Color> ColourLookup = new Dictionary<ColourEnum, System.Drawing.Color>()
        {
            {ColourEnum.DarkModeBackColour, System.Drawing.Color.FromArgb(66,69,73) },
            {ColourEnum.DarkModeTextColour, System.Drawing.Color.White },
            {ColourEnum.DarkModeGridHeaderBackColour, System.Drawing.Color.FromArgb(192,224,255) },
            {ColourEnum.DarkModeGridHeaderTextColour, System.Drawing.Color.Black },
            {ColourEnum.DarkModeGridBackColour, System.Drawing.Color.FromArgb(222,232,255) },
            {ColourEnum.DarkModeGridTextColour, System.Drawing.Color.Black },
            {ColourEnum.DarkModeGridHoverColour, System.Drawing.Color.FromArgb(122,232,255) },
        };

        /// <summary>
        /// colourType chooses whether colour goes to ForeColor or BackColor, and one call sets only
        /// that one property. Setting both therefore takes two calls, one per ColourType.
        /// </summary>
        internal static void RecursiveColouring(Control.ControlCollection controlCollection, Color colour, ColourType colourType, bool hideDataGridViewSelection = false)
        {
            foreach (Control control in controlCollection)
            {
                if (control is Label || control is CheckBox || control is RadioButton || control is GroupBox || control is TableLayoutPanel || control is TextBox ||
                    control is TabControl || control is ToolStrip || control is TabPage)
                {
                    if (colourType == ColourType.ForeColour)
                    {
                        control.ForeColor = colour;
                    }
                    else
                    {
                        control.BackColor = colour;
                    }
                    // Only these four kinds are descended into. A TabPage is coloured when reached
                    // through a TabControl, but its own children are not visited. Panels and other
                    // container kinds are skipped along with everything inside them.
                    if (control is GroupBox || control is TableLayoutPanel || control is ToolStrip || control is TabControl)
                    {
                        RecursiveColouring(control.Controls, colour, colourType, hideDataGridViewSelection);
                    }
                }
                // This check is separate from the list above, so grids get the fixed palette
                // colours whichever colour and colourType the caller passed.
                if (control is DataGridView)
                {
                    ColourDataGridView((control as DataGridView), hideDataGridViewSelection);
                }
            }
        }

        internal static void ColourDataGridView(DataGridView DataGridView, bool hideDataGridViewSelection = false)
        {
            DataGridView.BackgroundColor = ColourLookup[ColourEnum.DarkModeGridBackColour];
            DataGridView.DefaultCellStyle.ForeColor = ColourLookup[ColourEnum.DarkModeGridTextColour];
            DataGridView.DefaultCellStyle.BackColor = ColourLookup[ColourEnum.DarkModeGridBackColour];
            DataGridView.ColumnHeadersDefaultCellStyle.BackColor = ColourLookup[ColourEnum.DarkModeGridHeaderBackColour];
            DataGridView.ColumnHeadersDefaultCellStyle.ForeColor = ColourLookup[ColourEnum.DarkModeGridHeaderTextColour];
            // Header cells ignore custom ColumnHeadersDefaultCellStyle colours while visual styles
            // are enabled, so this must be false for the header colours above to show.
            DataGridView.EnableHeadersVisualStyles = false;

            // Making the selection colours equal to the normal cell colours leaves selected cells
            // looking the same as unselected ones.
            if (hideDataGridViewSelection)
            {
                DataGridView.DefaultCellStyle.SelectionBackColor = ColourLookup[ColourEnum.DarkModeGridBackColour];
                DataGridView.DefaultCellStyle.SelectionForeColor = ColourLookup[ColourEnum.DarkModeGridTextColour];
            }
        }
    }
}
