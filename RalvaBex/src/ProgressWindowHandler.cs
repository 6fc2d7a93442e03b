/*
 * Drives a hidden ProgressWindow for the data reducer. Setting TotalRecords sets the bar's maximum
 * and the minimum step, and each Step adds to the bar's value. Both updates go through
 * Progress<int>, so they are posted to the synchronization context that was current when the
 * handler was built. The window stays hidden until ShowWindow is called.
 */
using System;
using System.Windows.Forms;
using System.Data.SQLite;

namespace RalvaBex
{
    internal class ProgressWindowHandler : DataReducer.IDataReducerProgress
    {
        readonly ProgressWindow ProgressWindow;

        public ProgressWindowHandler()
        {
            ProgressWindow = new ProgressWindow() { Visible = false };
            Progress = new Progress<int>((int progress) =>
            {
                // Adds rather than assigns, so the bar shows the running total of all reported
                // steps.
                ProgressWindow.ProgressBar.Value += progress;
                ProgressWindow.ProgressBar.Refresh();
            });

        TotalRecordsFunc = new Progress<int>((int progress) => ProgressWindow.ProgressBar.Maximum = progress);
        }

        public string WindowTitle { get => ProgressWindow.Text; set => ProgressWindow.Text = value; }

        public string UserText { get => ProgressWindow.ActionLabel.Text; set => ProgressWindow.ActionLabel.Text = value; }

        int _TotalRecords;
        public int TotalRecords { get => _TotalRecords; set => SetTotalRecords(value); }

        readonly IProgress<int> Progress;
        readonly IProgress<int> TotalRecordsFunc;

        void SetTotalRecords(int value)
        {
            _TotalRecords = value;
            TotalRecordsFunc.Report(_TotalRecords);
            // One two-hundredth of the total, so 1000 records give 5 and fewer than 200 records
            // give 0.
            MinimumStep = value / 200;
        }

        public int MinimumStep { get; set; }

        public void Step(int StepSize) => Progress.Report(StepSize);

        public void ShowWindow(IWin32Window owner) => ProgressWindow.Show(owner);

        public void CloseWindow() => ProgressWindow.Close();
    }
}
