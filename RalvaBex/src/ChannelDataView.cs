/*
 * Shows one measurement's points from a database opened through DatabaseHandler, one page at a
 * time, in a grid and a chart. LoadData opens the file and counts the points, UpdatePageCount
 * turns that count into MaxPage, and UpdateData fetches the page in CurrentPage into an array that
 * feeds both DataGrid and ChartData before ShowGraph rebuilds the series. Page buttons and the
 * page text box change CurrentPage and call UpdateData. The rows-per-page spinner only previews
 * the new page count until Update applies it. RowsPerPage, CurrentPage, MaxPage and NumberOfPoints
 * are the state these paths share.
 */
using CyvaLix;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace RalvaBex
{
    public partial class ChannelDataView : Form
    {
        /// <summary>
        /// Value returned by DatabaseHandler.Open; 0 means the open failed, and LoadData then
        /// leaves the view unchanged.
        /// </summary>
        private int ActiveHash = 0;
        private int MeasID = 0;
        /// <summary>
        /// Point count from the last database query; the spinner preview and the Update button
        /// reuse it without querying again.
        /// </summary>
        private uint NumberOfPoints = 0;
        /// <summary>
        /// Pages count from 1, so MaxPage is also the last valid page; it is 0 when there are no
        /// points.
        /// </summary>
        private uint MaxPage = 0;

        private readonly System.Collections.Generic.Dictionary<string, SeriesChartType> ChartTypes =
            new System.Collections.Generic.Dictionary<string, SeriesChartType>
            {
                {"Line" ,SeriesChartType.Line},
                {"Point", SeriesChartType.Point},
                {"Column", SeriesChartType.Column}
            };

        /// <summary>
        /// Entries are used by ShowGraph as chart value member names, so they must match members of
        /// the paged data. Each combo box gets its own list because WinForms combo boxes bound to
        /// the same list instance share one selected position.
        /// </summary>
        private readonly System.Collections.Generic.List<string> ListChartColumnX =
            new System.Collections.Generic.List<string>
            {
                "Time",
                "Current",
                "Potential",
                "Frequency",
                "Z1",
                "Z2"
            };

        private readonly System.Collections.Generic.List<string> ListChartColumnY =
            new System.Collections.Generic.List<string>
            {
                "Time",
                "Current",
                "Potential",
                "Frequency",
                "Z1",
                "Z2"
            };

        /// <summary>
        /// The extra "None" entry makes ShowGraph skip the secondary series.
        /// </summary>
        private readonly System.Collections.Generic.List<string> ListChartColumnY2 =
            new System.Collections.Generic.List<string>
            {
                "None",
                "Time",
                "Current",
                "Potential",
                "Frequency",
                "Z1",
                "Z2"
            };

        private UInt32 RowsPerPage = 100;
        private UInt32 CurrentPage = 0;

        public ChannelDataView()
        {
            InitializeComponent();

            // Setting the value raises ValueChanged; because it equals RowsPerPage, the handler
            // disables Update and hides the page estimate.
            SpinEditRowsPerPage.Value = RowsPerPage;

            ComboBoxChartType.DataSource = ChartTypes.Keys.ToList();
            ComboBoxChartType.SelectedIndexChanged += ChartTypeSelectionChanged;

            ComboBoxX.DataSource = ListChartColumnX;
            ComboBoxY.DataSource = ListChartColumnY;
            ComboBoxY2.DataSource = ListChartColumnY2;

            // Defaults are X = Time, Y = Current and Y2 = Potential. The handlers are attached
            // afterwards, so these assignments and the data binding above do not call ShowGraph
            // before any data is loaded.
            ComboBoxX.SelectedIndex = 0;
            ComboBoxY.SelectedIndex = 1;
            ComboBoxY2.SelectedIndex = 3;

            ComboBoxX.SelectedIndexChanged += ComboBoxX_SelectedIndexChanged;
            // All three axis boxes share one handler, since any axis change needs the series
            // rebuilt.
            ComboBoxY.SelectedIndexChanged += ComboBoxX_SelectedIndexChanged;
            ComboBoxY2.SelectedIndexChanged += ComboBoxX_SelectedIndexChanged;
        }

        private void ChartTypeSelectionChanged(object sender, EventArgs e)
        {
            // Changes the type of the existing series in place; their bindings are left as they
            // are.
            for (int i = 0; i < ChartData.Series.Count; i++)
                ChartData.Series[i].ChartType = ChartTypes[ComboBoxChartType.SelectedValue.ToString()];
        }

        public void LoadData(string DBFile, int MeasID)
        {
            ActiveHash = DatabaseHandler.Open(DBFile, false);
            if (ActiveHash != 0)
            {
                TextFile.Text = System.IO.Path.GetFileName(DBFile);
                TextMeasID.Text = MeasID.ToString();
                this.MeasID = MeasID;

                // Opening starts on the last page: 250 points at 100 rows per page gives MaxPage
                // 3, so page 3 is fetched first.
                UpdatePageCount();
                CurrentPage = MaxPage;
                UpdateData();
            }
        }

        private void UpdatePageCount(bool useCurrentPointCount = false)
        {
            if (!useCurrentPointCount)
                CyvaLix.Database.GetNumberOfPointsInMeasurement(
                    ActiveHash,
                    (uint)MeasID,
                    ref NumberOfPoints);

            // Ceiling counts a partial last page: 250 / 100 = 2.5 becomes 3, and 0 points gives 0.
            MaxPage = (UInt32)(Math.Ceiling((double)NumberOfPoints / RowsPerPage));
            TextNumPages.Text = MaxPage.ToString();
        }

        private void UpdateData()
        {
            // Buffer sized for a full page; fetched reports how many entries were filled.
            CyvaLix.Database.PointPagedData[] PageData = new CyvaLix.Database.PointPagedData[RowsPerPage];
            Int32 fetched = 0;
            CyvaLix.Database.GetPointPagedData(
                ActiveHash,
                MeasID,
                CurrentPage,
                CurrentPage,
                RowsPerPage,
                PageData,
                ref fetched);
            // When nothing is fetched, grid and chart keep the previous page, but the buttons and
            // page text below still follow CurrentPage.
            if (fetched > 0)
            {
                // A short last page, such as 50 entries out of 100, is copied into a smaller array
                // so grid and chart see only the filled entries.
                if (fetched < RowsPerPage)
                {
                    CyvaLix.Database.PointPagedData[] TempData = new CyvaLix.Database.PointPagedData[fetched];
                    Array.Copy(PageData, TempData, fetched);
                    PageData = TempData;
                }
                DataGrid.DataSource = PageData;

                ChartData.DataSource = PageData;

                ShowGraph();
            }

            ButtonPrevPage.Enabled = ButtonFirstPage.Enabled = CurrentPage > 1;
            ButtonNextPage.Enabled = ButtonLastPage.Enabled = CurrentPage < MaxPage;
            textPageNumber.Text = CurrentPage.ToString();
        }

        private void ShowGraph()
        {
            string x = ComboBoxX.SelectedValue.ToString();
            string y = ComboBoxY.SelectedValue.ToString();
            string y2 = ComboBoxY2.SelectedValue.ToString();

            // SelectedItem and SelectedValue give the same string here because the source is a
            // plain list of strings.
            SeriesChartType type = ChartTypes[ComboBoxChartType.SelectedItem.ToString()];

            // Series and log flags are reset on every call, so settings from an earlier axis
            // choice do not carry over.
            ChartData.Series.Clear();

            ChartData.ChartAreas[0].AxisX.IsLogarithmic = false;
            ChartData.ChartAreas[0].AxisY.IsLogarithmic = false;
            ChartData.ChartAreas[0].AxisY2.IsLogarithmic = false;

            Series MainSeries = ChartData.Series.Add("DataSeries");
            MainSeries.XValueMember = x;
            MainSeries.YValueMembers = y;
            MainSeries.YAxisType = AxisType.Primary;
            MainSeries.ChartType = type;

            if (y2.ToUpper()!="NONE")
            {
                Series Y2Series = ChartData.Series.Add("DataSeriesY2");
                Y2Series.YAxisType = AxisType.Secondary;
                Y2Series.XValueMember = x;
                Y2Series.YValueMembers = y2;
                Y2Series.ChartType = type;

                // The secondary axis draws no line or grid of its own and follows the primary axis
                // on whether it starts from zero.
                ChartData.ChartAreas[0].AxisY2.LineColor = System.Drawing.Color.Transparent;
                ChartData.ChartAreas[0].AxisY2.MajorGrid.Enabled = false;
                ChartData.ChartAreas[0].AxisY2.Enabled = AxisEnabled.True;
                ChartData.ChartAreas[0].AxisY2.IsStartedFromZero = ChartData.ChartAreas[0].AxisY.IsStartedFromZero;
            }

            // Frequency on X and Z1 on either Y axis are drawn on a logarithmic scale.
            if (x.ToUpper() == "FREQUENCY")
            {
                ChartData.ChartAreas[0].AxisX.IsLogarithmic = true;
            }

            if (y.ToUpper() == "Z1")
            {
                ChartData.ChartAreas[0].AxisY.IsLogarithmic = true;
            }

            if (y2.ToUpper() == "Z1")
            {
                ChartData.ChartAreas[0].AxisY2.IsLogarithmic = true;
            }
        }

        private class CustomDataGridView : DataGridView
        {
            /// <summary>
            /// DoubleBuffered is protected, so a subclass is needed to switch it on and reduce
            /// flicker when the grid redraws.
            /// </summary>
            public CustomDataGridView() => DoubleBuffered = true;
        }

        private void ChannelDataView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close only hides the form, so the same instance can be shown and loaded
            // again; other close reasons go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void ComboBoxX_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowGraph();
        }

        private void SpinEditRowsPerPage_ValueChanged(object sender, EventArgs e)
        {
            if (Convert.ToUInt32(SpinEditRowsPerPage.Value) != RowsPerPage)
            {
                // Preview only: 250 points at 30 rows gives ceil(8.33) = 9. RowsPerPage itself
                // changes only when Update is clicked.
                UInt32 EstimatedPages = Convert.ToUInt32(Math.Ceiling(NumberOfPoints / Convert.ToDouble(SpinEditRowsPerPage.Value)));
                LabelPageCalc.Text = string.Format("(Maximum page after update = {0})", EstimatedPages);

                LabelPageCalc.Visible = true;
                ButtonUpdate.Enabled = true;
            }
            else
            {
                ButtonUpdate.Enabled = false;
                LabelPageCalc.Visible = false;
            }
        }

        private void ButtonUpdate_Click(object sender, EventArgs e)
        {
            RowsPerPage = Convert.ToUInt32(SpinEditRowsPerPage.Value);

            // Reuses the cached point count instead of querying the database again.
            UpdatePageCount(useCurrentPointCount: true);

            // Keeps the page valid when pages grow: page 9 of 9 at 30 rows becomes page 3 at 100
            // rows.
            if (CurrentPage > MaxPage)
                CurrentPage = MaxPage;
            UpdateData();

            ButtonUpdate.Enabled = false;
            LabelPageCalc.Visible = false;
        }

        private void ButtonPrevPage_Click(object sender, EventArgs e)
        {
            // No bounds check here; UpdateData disables this button at page 1 and the Next and
            // Last buttons at MaxPage.
            CurrentPage--;
            UpdateData();
        }

        private void ButtonNextPage_Click(object sender, EventArgs e)
        {
            CurrentPage++;
            UpdateData();
        }

        private void ButtonFirstPage_Click(object sender, EventArgs e)
        {
            CurrentPage = 1;
            UpdateData();
        }

        private void ButtonLastPage_Click(object sender, EventArgs e)
        {
            CurrentPage = MaxPage;
            UpdateData();
        }

        private void TextPageNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and control keys reach the text box; Return and Escape are control
            // characters, so they pass and are handled below.
            if (!char.IsControl(e.KeyChar) && !char.IsNumber(e.KeyChar))
                e.Handled = true;

            if (e.KeyChar == (char)Keys.Return)
                UpdateFromPageNumberText();

            if (e.KeyChar == (char)Keys.Escape)
                textPageNumber.Text = CurrentPage.ToString();
        }

        private void UpdateFromPageNumberText()
        {
            if (UInt32.TryParse(textPageNumber.Text, out UInt32 newPage))
            {
                // Clamps to 1..MaxPage: with MaxPage 3, typing 7 gives 3 and typing 0 gives 1.
                // Unparsable text, such as an empty box, keeps CurrentPage, and UpdateData
                // rewrites the text in every case.
                CurrentPage = Math.Max(Math.Min(MaxPage, newPage), 1);
            }
            UpdateData();
        }

        private void TextPageNumber_Leave(object sender, EventArgs e)
        {
            // Leaving the box commits the typed page, just as pressing Return does.
            UpdateFromPageNumberText();
        }
    }
}
