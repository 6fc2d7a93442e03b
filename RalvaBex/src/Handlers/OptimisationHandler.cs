/*
 * Runs a bulk data reduction over every row of the measurements grid and drives the start/stop
 * buttons and progress bar around it. RunMassReduction switches the buttons, stores the progress
 * bar in a field, and calls InternalMassReduction on a background task. InternalMassReduction
 * splits the grid's rows into chunks of 100 and hands them, with ReduceOperation as the work
 * method, to a ThreadHandler. ReduceOperation builds a file path from each row's cells, reduces
 * existing files through a DataReducer and posts one progress step per row to the UI scheduler.
 * The th field is shared by the start path, CancelOperation and the per-row cancel check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using RalvaBex.Configs;
using RalvaBex.MultiThreading;
using RalvaBex.Panels;
using static RalvaBex.ToolHandling.ToolHandler;

namespace RalvaBex.Handlers
{
    internal class OptimisationHandler
    {
        // ============ Data Reduction ============ //

        public struct OptimisingInfo
        {
            /// <summary>
            /// First grid row index of a chunk, inclusive.
            /// </summary>
            public int StartIndex;
            /// <summary>
            /// Row index one past the chunk's last row, exclusive, capped at the grid's row count.
            /// </summary>
            public int EndIndex;
        }

        /// <summary>
        /// Assigned in RunMassReduction. Background threads only read it for a null check, and all
        /// changes to the control are queued on the UI scheduler.
        /// </summary>
        private ProgressBar ProgressBar;
        /// <summary>
        /// Replaced on each mass reduction. CancelOperation and ReduceOperation's per-row cancel
        /// check both go through it.
        /// </summary>
        private ThreadHandler th;

        /// <summary>
        /// Hides the start button and shows the stop button and progress bar, then awaits the work
        /// on a thread-pool task so the UI thread stays free. Each callback queues its control
        /// changes on _uiScheduler instead of touching the controls directly, so it can be invoked
        /// from any thread.
        /// </summary>
        public async void RunMassReduction(Button startButton, Button endButton, ProgressBar progressBar)
        {
            startButton.Enabled = false;
            startButton.Visible = false;
            endButton.Visible = true;
            progressBar.Visible = true;

            ProgressBar = progressBar;

            await Task.Factory.StartNew(() =>
            {
                InternalMassReduction(() =>
                {
                    // Marks the stop button as stopping and disables it so it cannot be pressed
                    // twice.
                    Task.Factory.StartNew(() =>
                    {
                        endButton.Enabled = false;
                        endButton.Text = "Stopping";
                    }
                    , CancellationToken.None, TaskCreationOptions.None, _uiScheduler);
                },
                () =>
                {
                    // Returns all four controls to their idle state and restores the stop button's
                    // text.
                    Task.Factory.StartNew(() =>
                   {
                       startButton.Enabled = true;
                       startButton.Visible = true;
                       progressBar.Visible = false;
                       endButton.Visible = false;
                       endButton.Text = "Stop";
                       endButton.Enabled = true;
                   }
                    , CancellationToken.None, TaskCreationOptions.None, _uiScheduler);

                });
            });
        }

        /// <summary>
        /// Does nothing before the first mass reduction, because th is still null then.
        /// </summary>
        public void CancelOperation()
        {
            th?.Stop();
        }

        private void InternalMassReduction(Action preCallback, Action callback)
        {
            int ThreadCount = Environment.ProcessorCount;
            DataGridView measurementsGrid = PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements).DataGridMeasurements;
            int maxCount = measurementsGrid.RowCount;
            int increment = 100; // do 100 measurements in one task
            // Rounds up so a partial last chunk still gets a task. For example, 250 rows give
            // ceil(2.5) = 3 chunks: [0,100), [100,200) and [200,250). With 0 rows the result is 0
            // and no inputs are built.
            int steps = (int)Math.Ceiling((double)maxCount / increment); // how many tasks do we need
            
            // Queued on the UI scheduler. Maximum equals the row count, so one PerformStep per row
            // fills the bar.
            Task.Factory.StartNew(() =>
                {
                    ProgressBar.Minimum = 0;
                    ProgressBar.Maximum = maxCount;
                    ProgressBar.Value = 0;
                    ProgressBar.Step = 1;

                }
                , CancellationToken.None, TaskCreationOptions.None, _uiScheduler);

            // Inputs are boxed as object because ReduceOperation takes object and unboxes it back
            // to OptimisingInfo.
            List<object> inputs = new List<object>();
            for (int i = 0; i < steps; i++)
            {
                inputs.Add(
                    new OptimisingInfo
                    {
                        StartIndex = increment * i,
                        EndIndex = Math.Min(maxCount, increment * (i + 1))
                    }
                );
            }

            // Overwrites any previous handler, so CancelOperation afterwards reaches only this
            // run.
            th = new ThreadHandler(ReduceOperation,
                                            inputs,
                                            () => preCallback(),
                                            () => callback());

            th.Start();
        }

        private void UpdateProgress()
        {
            if (ProgressBar != null)
            {
                // ProgressBar is checked again inside the queued task, which runs later on the UI
                // thread.
                Task.Factory.StartNew(() =>
                {
                    if (ProgressBar != null)
                    {
                        ProgressBar.PerformStep();
                        // Prints progress as value/maximum, e.g. 37/250.
                        Console.WriteLine($"{ProgressBar.Value}/{ProgressBar.Maximum}");
                    }
                }
                                 , CancellationToken.None, TaskCreationOptions.None, _uiScheduler);
            }
        }

        /// <summary>
        /// Handles rows from StartIndex up to but not including EndIndex of one chunk, looking the
        /// grid up again on each call.
        /// </summary>
        private void ReduceOperation(object args)
        {
            Console.WriteLine(args.ToString());
            // Unboxing cast; any argument that is not a boxed OptimisingInfo throws
            // InvalidCastException.
            OptimisingInfo optInfo = (OptimisingInfo)args;

            DataGridViewRowCollection rows = PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements).DataGridMeasurements.Rows;

            for (int i = optInfo.StartIndex; i < optInfo.EndIndex; i++)
            {
                // Polled before every row, so a stop takes effect between files. Rows not reached
                // this way add no progress step.
                if (th.Cancel())
                {
                    return;
                }

                string additionalpath = rows[i].Cells["Path_Addition"].Value.ToString();
                // Adds a trailing backslash so the three parts join. For example, Path_Addition
                // "sub" with File "a.dat" yields "...sub\a.dat". An empty Path_Addition adds
                // nothing, and Path is used as is, so it must already end in a separator.
                if (additionalpath.Length > 0 && !additionalpath.EndsWith("\\"))
                {
                    additionalpath = additionalpath + "\\";
                }

                string file = rows[i].Cells["Path"].Value.ToString() +
                               additionalpath +
                               rows[i].Cells["File"].Value.ToString();

                // Missing files are skipped but still count one step, so the bar can reach its
                // maximum.
                if (!File.Exists(file))
                {
                    UpdateProgress();
                    continue;
                }
                FileAttributes attributes = File.GetAttributes(file); // check if it's an archive

                // Only files with the Archive attribute set are reduced (Unix file systems have no
                // such bit, so there every file is). Rows without it still count one progress step.
                if (attributes.HasFlag(FileAttributes.Archive) || Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    this.ReduceData(file, rows[i].Cells["Measurement_ID"].Value.ConvertObjectInput<int>());
                }

                UpdateProgress();
            }
        }

        /// <summary>
        /// Builds the same request as ReduceDataAsync except that SkipIfReduced is false, and runs
        /// it on the caller's thread, which for mass reduction is a worker thread.
        /// </summary>
        private void ReduceData(string file, int id)
        {
            DataReducer.DataReducerRequest drRequest = new DataReducer.DataReducerRequest()
            {
                FileName = file,
                MeasurementID = id,

                RangePerc = 0.1,
                Target = 0,
                Minimum = 0,
                SkipIfReduced = false
            };

            DataReducer.BaseDataReducer dr = new DataReducer.CodeDataReducerV1();
            DateTime start = DateTime.Now;
            _ = dr.ReduceMeasurement(drRequest);
            TimeSpan differenceTime = DateTime.Now.Subtract(start);
        }

        /// <summary>
        /// Builds the same request as ReduceData but with SkipIfReduced true, and runs the
        /// reduction on a thread-pool task so an awaiting UI caller is not blocked.
        /// </summary>
        public async Task ReduceDataAsync(string fileName, int id)
        {
            DataReducer.DataReducerRequest drRequest = new DataReducer.DataReducerRequest
            {
                FileName = fileName,
                MeasurementID = id,
                RangePerc = 0.1,
                Target = 0,
                Minimum = 0,
                SkipIfReduced = true
            };

            DataReducer.BaseDataReducer dr = new DataReducer.CodeDataReducerV1();
            DateTime start = DateTime.Now;
            bool result = false;
            await Task.Factory.StartNew(() =>
                                {
                                    result = dr.ReduceMeasurement(drRequest);
                                });
            TimeSpan differenceTime = DateTime.Now.Subtract(start);
        }

        // ============ Data Reduction ============ //
    }
}
