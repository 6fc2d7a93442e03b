// Stand-in for the device manager GarteniaDSM: its devices are the serial numbers in the folder's
// index.sqlite; a device is measuring while its newest measurement has no end_time in its
// measurement file. The folder is re-read twice a second and every change is called back to the
// registered clients from that watching thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;
using ThriftDataServerManager;

namespace DataServerManager
{
    class DeviceManager : DataServerManagerService.Iface
    {
        private class Device
        {
            public DeviceInfo Info;
            public bool Measuring;
            public string File;
            public int Id;
        }

        private readonly string folder;
        private readonly object sync = new object();
        private readonly List<int> clients = new List<int>();
        private Dictionary<string, Device> devices;

        public DeviceManager(string folder)
        {
            this.folder = folder;
            devices = Scan();
        }

        public List<DeviceInfo> GetAllDevices()
        {
            Log("GetAllDevices");
            lock (sync)
            {
                return devices.Values.Select(d => d.Info).ToList();
            }
        }

        public DeviceStatus GetDeviceStatus(string serialNumber)
        {
            Log("GetDeviceStatus({0})", serialNumber);
            lock (sync)
            {
                devices.TryGetValue(serialNumber ?? "", out Device device);
                return StatusOf(device);
            }
        }

        public string GetMeasurementPath()
        {
            return folder;
        }

        public void RegisterAsClient(int port)
        {
            Log("RegisterAsClient({0})", port);
            lock (sync)
            {
                if (!clients.Contains(port))
                {
                    clients.Add(port);
                }
            }
        }

        public void DeRegisterAsClient(int port)
        {
            Log("DeRegisterAsClient({0})", port);
            lock (sync)
            {
                clients.Remove(port);
            }
        }

        public void Watch()
        {
            while (true)
            {
                Thread.Sleep(500);
                Dictionary<string, Device> now;
                try
                {
                    now = Scan();
                }
                catch (Exception ex)
                {
                    Log("Cannot read {0}: {1}", folder, ex.Message);
                    continue;
                }
                var calls = new List<Action<DataServerClientService.Client>>();
                List<int> ports;
                lock (sync)
                {
                    foreach (Device d in now.Values)
                    {
                        if (!devices.TryGetValue(d.Info.SerialNumber, out Device old))
                        {
                            calls.Add(c => c.NotifyDeviceAdded(d.Info, StatusOf(d)));
                        }
                        else if (old.Measuring != d.Measuring)
                        {
                            calls.Add(c => c.NotifyDeviceStatusChanged(d.Info.SerialNumber, StatusOf(d)));
                        }
                        if (d.Measuring && (old == null || old.File != d.File || old.Id != d.Id))
                        {
                            calls.Add(c => c.NotifyMeasurementAdded(d.Info.SerialNumber, d.File, d.Id));
                        }
                    }
                    foreach (string serial in devices.Keys.Where(s => !now.ContainsKey(s)))
                    {
                        calls.Add(c => c.NotifyDeviceRemoved(serial));
                    }
                    devices = now;
                    ports = new List<int>(clients);
                }
                if (calls.Count > 0)
                {
                    foreach (int port in ports)
                    {
                        CallBack(port, calls);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the calls over a new connection to 127.0.0.1:port; a client that cannot be reached
        /// for two seconds is dropped.
        /// </summary>
        private void CallBack(int port, List<Action<DataServerClientService.Client>> calls)
        {
            var socket = new TSocket("127.0.0.1", port);
            for (int i = 0; !socket.IsOpen; i++)
            {
                try
                {
                    socket.Open();
                }
                catch (TTransportException)
                {
                    if (i == 10)
                    {
                        Log("Client {0} unreachable, dropped", port);
                        lock (sync)
                        {
                            clients.Remove(port);
                        }
                        return;
                    }
                    Thread.Sleep(200);
                }
            }
            try
            {
                var client = new DataServerClientService.Client(new TBinaryProtocol(socket));
                foreach (var call in calls)
                {
                    try
                    {
                        call(client);
                    }
                    catch (TApplicationException ex)
                    {
                        Log("Client {0} failed a callback: {1}", port, ex.Message);
                    }
                }
            }
            catch (TException ex)
            {
                Log("Client {0}: {1}", port, ex.Message);
            }
            finally
            {
                socket.Close();
            }
        }

        private static DeviceStatus StatusOf(Device device)
        {
            return new DeviceStatus
            {
                Connection = device == null ? ConnectionStatus.DISCONNECTED : ConnectionStatus.CONNECTED,
                Measuring = device != null && device.Measuring,
                IsBatchMode = false
            };
        }

        /// <summary>
        /// One device per serial number in index.sqlite, with its newest measurement.
        /// </summary>
        private Dictionary<string, Device> Scan()
        {
            var result = new Dictionary<string, Device>();
            Query(folder + "index.sqlite",
                "SELECT serialnumber, device_alias, file, measurement_id FROM measurements " +
                "WHERE IFNULL(serialnumber, '') <> '' ORDER BY start_time, measurement_id", null, reader =>
                {
                    while (reader.Read())
                    {
                        string serial = reader.GetString(0);
                        string alias = reader.IsDBNull(1) ? "" : reader.GetString(1);
                        result[serial] = new Device
                        {
                            Info = new DeviceInfo { SerialNumber = serial, DisplaySerialNumber = alias != "" ? alias : serial },
                            File = reader.GetString(2),
                            Id = reader.GetInt32(3)
                        };
                    }
                });
            foreach (Device d in result.Values)
            {
                d.Measuring = IsRunning(d.File, d.Id);
            }
            return result;
        }

        private bool IsRunning(string file, int id)
        {
            bool running = false;
            if (File.Exists(folder + file))
            {
                Query(folder + file, "SELECT end_time FROM measurement WHERE measurement_id = @id", id,
                    reader => running = reader.Read() && reader.IsDBNull(0));
            }
            return running;
        }

        private static void Query(string file, string sql, object id, Action<SqliteDataReader> read)
        {
            using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString()))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                {
                    if (id != null)
                    {
                        command.Parameters.AddWithValue("@id", id);
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        read(reader);
                    }
                }
            }
        }

        private static void Log(string format, params object[] args)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + string.Format(format, args));
        }
    }
}
