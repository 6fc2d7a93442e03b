using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RalvaBex.Configs;
using RalvaBex.Handlers;
using RalvaBex.Panels;
using RalvaBex.Properties;
using Xunit;

namespace RalvaBex.Tests
{
    /// <summary>
    /// Starts the program once, as Program.Main does, on a UI thread of its own with the sample
    /// measurement folder; tests run their steps on that thread. PanelManager keeps its panels
    /// for the whole process, so every test that needs the running program shares this one. Tests
    /// that make controls join its collection too: Mono posts every WinForms synchronization
    /// context to the thread that made the first control, which must be the program's.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        public string Folder { get; } = SampleFolder.Create();
        public BaseForm Form { get; private set; }
        public ProcessHandler ProcessHandler => Form.ProcessHandler;
        private readonly Thread thread;

        public ProgramFixture()
        {
            File.Delete(StringConfig.StringLookup[StringEnum.WorkspaceFile]);
            Settings.Default.MeasurementPath = Folder;
            Settings.Default.Save(); // a first start's settings upgrade reloads the saved settings
            Exception failure = null;
            thread = new Thread(() =>
            {
                try { new ProcessHandler(new string[0]); }
                catch (Exception e) { failure = e; }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            var watch = Stopwatch.StartNew();
            while ((Form = PanelManager.GetStandAlonePanel(StandAlonePanelEnum.Base) as BaseForm) == null || !Form.IsHandleCreated || !Form.Visible)
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(60) || !thread.IsAlive)
                    throw new TimeoutException("The main window did not open", failure);
                Thread.Sleep(100);
            }
        }

        /// <summary>Runs the step on the UI thread; a step the UI thread does not finish in a minute fails.</summary>
        public T Run<T>(Func<T> step)
        {
            var result = Form.BeginInvoke(step);
            Assert.True(result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)), "the UI thread did not answer");
            return (T)Form.EndInvoke(result);
        }

        public void Run(Action step) => Run(() => { step(); return true; });

        /// <summary>Waits until the condition, evaluated on the UI thread, holds.</summary>
        public void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!Run(condition))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "timed out waiting");
                Thread.Sleep(100);
            }
        }

        public PanelMeasurements Measurements => PanelManager.GetDockPanel<PanelMeasurements>(DockPanelEnum.Measurements);

        public string[] ListedFiles() => Run(() => Measurements.DataGridMeasurements.Rows.Cast<DataGridViewRow>()
            .Select(r => r.Cells["File"].Value.ToString()).OrderBy(f => f).ToArray());

        public void Dispose()
        {
            Form.BeginInvoke((Action)Form.Close);
            thread.Join(TimeSpan.FromSeconds(30));
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
