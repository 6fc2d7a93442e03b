using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using RalvaBex.DeviceState;
using Xunit;

namespace RalvaBex.Tests
{
    /// <summary>
    /// DeviceStateService against the device manager stand-in (stubs/DataServerManager, built as
    /// GarteniaDSM) serving the sample measurement folder on 127.0.0.1:9090.
    /// </summary>
    [Collection("Program")]
    public class DeviceStateTests : IDisposable
    {
        private readonly string folder = SampleFolder.Create();
        private Process dsm;

        [Fact]
        public void RegistersListsTheFoldersDevicesAndHearsAMeasurementEnd()
        {
            // The CV measurement of A10001 is still running: its file has no end_time.
            Execute(folder + "cv.idf.sqlite", "UPDATE measurement SET end_time = NULL");
            // The manager starts only after end_time has been cleared, so A10001 counts as
            // measuring from the first scan.
            StartManager();
            var service = new DeviceStateService();
            var changed = new ManualResetEventSlim();
            DeviceStatusEventArgs status = null;
            // The handler stores the arguments before setting the event, so status is filled
            // whenever Wait returns true.
            service.OnDeviceStatusChanged += e => { status = e; changed.Set(); };
            try
            {
                Assert.True(service.StartService());
                // The manager's listing order is not relied on, so the serials are sorted before
                // comparing.
                Assert.Equal(new[] { "A10001", "B20002" }, service.GetAvailableDevices().Select(d => d.DeviceInfo.SerialNumber).OrderBy(s => s));
                Assert.Equal("A10001", service.GetActiveDevices().Single().DeviceInfo.SerialNumber);
                Assert.Equal(DeviceStateService.DeviceStateEnum.Charging, service.GetDeviceState("A10001"));

                // Setting end_time marks the measurement finished; the status event must arrive
                // within 10 seconds.
                Execute(folder + "cv.idf.sqlite", "UPDATE measurement SET end_time = '2026-01-05 10:02:00'");
                Assert.True(changed.Wait(10000));
                Assert.Equal("A10001", status.SerialNumber);
                Assert.False(status.Status.Measuring);
                Assert.Equal(DeviceStateService.DeviceStateEnum.Idle, service.GetDeviceState("A10001"));
                Assert.Empty(service.GetActiveDevices());
            }
            finally
            {
                // The service is stopped even when an assertion fails.
                service.StopService();
            }
        }

        [Fact]
        public void WithoutAManagerTheServiceIsNotRegistered()
        {
            var service = new DeviceStateService();
            // No manager is started in this test, so registration fails.
            Assert.False(service.StartService());
            Assert.False(service.Registered);
            service.StopService();
        }

        private void StartManager()
        {
            // The manager is found four directories above the test assembly's folder, under the
            // stub's Debug build output, which must be built first.
            var exe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(DeviceStateTests).Assembly.Location), "../../../../stubs/DataServerManager/bin/Debug/GarteniaDSM"));
            // The folder is quoted so a path with spaces stays one argument; the port must match
            // the one polled below.
            dsm = Process.Start(new ProcessStartInfo(exe, "\"" + folder + "\" 9090") { UseShellExecute = false, RedirectStandardOutput = true });
            dsm.OutputDataReceived += (s, e) => { };
            // Standard output is redirected and drained asynchronously so the child never blocks
            // on a full pipe.
            dsm.BeginOutputReadLine();
            // Polls the port every 100 ms; once i reaches 50 the filter fails and the
            // SocketException escapes, so the manager gets about 5 seconds to start listening.
            for (var i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 9090))
                        return;
                }
                catch (SocketException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static void Execute(string file, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // dsm is null in tests that never start the manager.
            if (dsm != null && !dsm.HasExited)
            {
                dsm.Kill();
                dsm.WaitForExit();
            }
        }
    }
}
