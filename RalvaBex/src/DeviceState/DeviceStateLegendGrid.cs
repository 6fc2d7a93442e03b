/*
 * Builds a read-only colour key for the device states: each state except Error becomes one cell
 * showing its configured label and colours, three cells to a row. The constructor fills the grid
 * once, after InitializeComponent has created it. The Resize handler wired in the designer then
 * keeps the three columns splitting the control's width.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RalvaBex.DeviceState
{
    public partial class DeviceStateLegendGrid : UserControl
    {
        #region Constructors

        public DeviceStateLegendGrid()
        {
            InitializeComponent();
            FillLegend();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Cells fill left to right and wrap after the third column, so five shown states would
        /// land at row 0 columns 0 to 2, then row 1 columns 0 and 1. A row is added only when the
        /// current row index is past the last existing row.
        /// </summary>
        private void FillLegend()
        {
            // Clear
            datagridLegend.Rows.Clear();
            datagridLegend.Columns.Clear();

            // Add columns
            var numColumns = 3;
            for (var i = 0; i < numColumns; i++)
            {
                var colName = "Column" + i;
                datagridLegend.Columns.Add(colName, colName);
            }

            // Add Rows and Data
            var colIndex = 0;
            var rowIndex = 0;
            var entries = (DeviceStateService.DeviceStateEnum[])Enum.GetValues(typeof(DeviceStateService.DeviceStateEnum));
            foreach (var entry in entries)
            {
                // Skip Error (it has no display config)
                if (entry == DeviceStateService.DeviceStateEnum.Error)
                    continue;

                // Setup Rows
                if (datagridLegend.Rows.Count < (rowIndex + 1))
                {
                    datagridLegend.Rows.Add();
                }
                var config = DevicestatusDisplayConfigManager.GetDisplayConfig(entry);
               
                var cell = datagridLegend.Rows[rowIndex].Cells[colIndex];
                cell.Value = config.Label;
                cell.Style.ForeColor = config.FontColor;
                cell.Style.BackColor = config.BGColor;
                // Selection colours match the normal ones, so a selected cell looks the same as an
                // unselected one.
                cell.Style.SelectionForeColor = config.FontColor;
                cell.Style.SelectionBackColor = config.BGColor;

                // Increment
                colIndex++;
                if (colIndex >= datagridLegend.Columns.Count)
                {
                    colIndex = 0;
                    rowIndex++;
                }
            }

            datagridLegend.RowHeadersVisible = false;
            datagridLegend.ColumnHeadersVisible = false;
            datagridLegend.ReadOnly = true;
            // A disabled grid cannot be clicked or focused, so the legend stays a static display.
            datagridLegend.Enabled = false;
        }

        private void GridLegend_Resize(object sender, EventArgs e)
        {
            var numCells = datagridLegend.Columns.Count;
            // Integer division by three: a 210-pixel grid gives 70-pixel columns, and any
            // remainder is left unused.
            var width = datagridLegend.Width / 3;
            for (var i = 0; i < numCells; i++)
            {
                datagridLegend.Columns[i].Width = Convert.ToInt32(width);
            }
        }

        #endregion Methods
    }
}
