/*
 * Checks the paged point viewer on the sample file's measurement 1: loading fills the grid and
 * chart, the chart type combo restyles every series, paging shows the next rows, and an unreadable
 * file leaves everything empty. xUnit builds a new instance for each test, so each test gets its
 * own sample folder and a freshly shown view, which Dispose releases. The class joins the Program
 * collection because it creates WinForms controls.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;
using static CyvaLix.Database;

namespace RalvaBex.Tests
{
    /// <summary>The paged raw-point viewer on the sample CV measurement (12 points, times 1 to 12).</summary>
    [Collection("Program")]
    public class ChannelDataViewTests : System.IDisposable
    {
        private readonly string folder = SampleFolder.Create();
        private readonly ChannelDataView view = new ChannelDataView();

        public ChannelDataViewTests() => view.Show();

        public void Dispose() => view.Dispose();

        /// <summary>
        /// Searches nested controls too, and Single throws when a name matches no control or more
        /// than one, so a renamed or duplicated control fails the test here.
        /// </summary>
        private T Find<T>(string name) where T : Control => (T)view.Controls.Find(name, true).Single();

        /// <summary>
        /// Casts the grid's data source to the point array; a null source gives null, and a source
        /// of any other type throws InvalidCastException.
        /// </summary>
        private PointPagedData[] GridPoints => (PointPagedData[])Find<DataGridView>("DataGrid").DataSource;

        [Fact]
        public void LoadShowsThePointsInTheGridAndOneSeriesOfThemInTheChart()
        {
            view.LoadData(folder + "cv.idf.sqlite", 1);
            // With the first Y2 entry picked, the chart is expected to hold one series, while a
            // plain load gives two, as ChartTypeChangesEverySeries shows.
            Find<ComboBox>("ComboBoxY2").SelectedIndex = 0;

            Assert.Equal(Enumerable.Range(1, 12).Select(t => (double)t), GridPoints.Select(p => p.Time));
            Assert.Equal(12, Find<DataGridView>("DataGrid").Rows.Count);
            var chart = Find<Chart>("ChartData");
            // The chart is bound explicitly so its series points exist before their X and Y values
            // are compared with the grid rows.
            chart.DataBind();
            var series = Assert.Single(chart.Series);
            Assert.Equal(GridPoints.Select(p => p.Time), series.Points.Select(p => p.XValue));
            Assert.Equal(GridPoints.Select(p => p.Current), series.Points.Select(p => p.YValues[0]));
        }

        [Fact]
        public void ChartTypeChangesEverySeries()
        {
            view.LoadData(folder + "cv.idf.sqlite", 1);
            Find<ComboBox>("ComboBoxChartType").SelectedItem = "Column";

            var chart = Find<Chart>("ChartData");
            Assert.Equal(2, chart.Series.Count);
            Assert.All(chart.Series, s => Assert.Equal(SeriesChartType.Column, s.ChartType));
        }

        [Fact]
        public void NextPageShowsTheFollowingPoints()
        {
            view.LoadData(folder + "cv.idf.sqlite", 1);
            Find<NumericUpDown>("SpinEditRowsPerPage").Value = 5;
            // Setting the spin edit alone is not relied on; the Update click applies the
            // five-rows-per-page size.
            Find<Button>("ButtonUpdate").PerformClick();
            Assert.Equal(new[] { 1.0, 2, 3, 4, 5 }, GridPoints.Select(p => p.Time));

            Find<Button>("ButtonNextPage").PerformClick();

            Assert.Equal(new[] { 6.0, 7, 8, 9, 10 }, GridPoints.Select(p => p.Time));
            Assert.Equal(1.0, GridPoints[0].RelativeTime);
            // Twelve points at five per page make pages of 5, 5 and 2 rows, so 3 pages.
            Assert.Equal("3", Find<Label>("TextNumPages").Text);
        }

        [Fact]
        public void FileThatCannotBeOpenedLoadsNothing()
        {
            // The file has the measurement-file suffix but is plain text, so opening it as SQLite
            // fails; LoadData must absorb that, leaving no grid source, the ID label at "0" and no
            // series.
            File.WriteAllText(folder + "broken.idf.sqlite", "not a database");
            view.LoadData(folder + "broken.idf.sqlite", 1);

            Assert.Null(Find<DataGridView>("DataGrid").DataSource);
            Assert.Equal("0", Find<Label>("TextMeasID").Text);
            Assert.Empty(Find<Chart>("ChartData").Series);
        }
    }
}
