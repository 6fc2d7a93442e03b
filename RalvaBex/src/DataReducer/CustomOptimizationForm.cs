/*
 * A modal dialog for one data reduction. OptimizeDB shows it, and only when Reduce is pressed does
 * it build a DataReducerRequest from the three inputs. It then runs CodeDataReducerV1 on the UI
 * thread and reports either the counts from request.Result or its error message.
 */
using System.Windows.Forms;

namespace RalvaBex.DataReducer
{
    /// <summary>
    /// Data reduction with user-chosen settings: asks for the range share, the target point count
    /// and the minimum point count, then reduces one measurement with CodeDataReducerV1.
    /// </summary>
    public class CustomOptimizationForm : Form
    {
        /// <summary>
        /// A whole percent from 1 to 100. OptimizeDB divides it by 100, so the default 10 is sent
        /// as 0.1.
        /// </summary>
        private readonly NumericUpDown RangePercent = new NumericUpDown { Minimum = 1, Maximum = 100, Value = 10 };
        private readonly NumericUpDown Target = new NumericUpDown { Minimum = 0, Maximum = int.MaxValue, Value = 0 };
        private readonly NumericUpDown Minimum = new NumericUpDown { Minimum = 0, Maximum = int.MaxValue, Value = 0 };

        public CustomOptimizationForm()
        {
            Text = "Custom Data Reduction";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // The two columns fill row by row, so each label is followed by its input, and the two
            // buttons share the last row.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
            table.Controls.Add(new Label { Text = "Range (% of the data range)", AutoSize = true });
            table.Controls.Add(RangePercent);
            table.Controls.Add(new Label { Text = "Target points (0 = none)", AutoSize = true });
            table.Controls.Add(Target);
            table.Controls.Add(new Label { Text = "Reduce above points (0 = always)", AutoSize = true });
            table.Controls.Add(Minimum);
            var ok = new Button { Text = "Reduce", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            table.Controls.Add(ok);
            table.Controls.Add(cancel);
            // Enter and Escape press these buttons, and each button's DialogResult closes the
            // dialog with that result.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        public void OptimizeDB(string file, int measurementID)
        {
            if (ShowDialog() != DialogResult.OK)
                return;
            var request = new DataReducerRequest
            {
                FileName = file,
                MeasurementID = measurementID,
                RangePerc = (double)RangePercent.Value / 100.0,
                Target = (int)Target.Value,
                Minimum = (int)Minimum.Value
            };
            // The reduction blocks the UI thread, so the wait cursor shows until it returns.
            Cursor.Current = Cursors.WaitCursor;
            bool result = new CodeDataReducerV1().ReduceMeasurement(request);
            Cursor.Current = Cursors.Default;
            // If the error message is null, an empty box is shown.
            MessageBox.Show(result ? $"Points Processed: {request.Result.ProcessedRecords} \n Resulting Points: {request.Result.ReducedRecords}" : request.Result.errMsg ?? "");
        }
    }
}
