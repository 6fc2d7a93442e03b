/*
 * Keeps a live table of the measuring devices known to a data server manager (DSM), reached over
 * Thrift on localhost:9090. Each device's current measurement state and task number are derived
 * from its newest measurement database. StartService must run first: it starts a ServerThread
 * listener on a free loopback port, loads the device list, reads each measuring device's latest
 * file name from index.sqlite, and registers that port with the DSM so the DSM can push status,
 * device and measurement changes. Those pushed events update the shared DeviceList and
 * ActiveChannelsCount before they are re-raised. A WinForms timer then re-reads the newest point
 * of each measuring device's file and raises state and task events only when a value differs.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using Thrift.Transport;
using Thrift.Protocol;
using System.Linq;
using System.Windows.Forms;
using NLog;
using ThriftDataServerManager;
using RalvaBex.ToolHandling;
using Timer = System.Windows.Forms.Timer;

namespace RalvaBex.DeviceState
{
    public class DeviceStateService
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Thrift client, protocol and socket are created once and shared by every DSM call. Each
        /// caller opens the transport on demand when it is not already open.
        /// </summary>
        private readonly DataServerManagerService.Client clientDSM;
        /// <summary>
        /// Keyed by device serial number. It is written by PopulateDeviceList, by the event
        /// handlers and by the timer path, so callers of the getters receive the same
        /// DeviceStateInfo objects.
        /// </summary>
        private readonly Dictionary<string, DeviceStateInfo> DeviceList;

        private readonly TSocket transportDSM;
        private readonly TBinaryProtocol protocolDSM;

        /// <summary>
        /// Stays null until StartListenerThread succeeds, and StopService uses this to decide
        /// whether there is anything to shut down.
        /// </summary>
        private ServerThread serverObject;
        private readonly Timer updateTimer;
        private Thread serverThread;
        private UpdateIntervalModeEnum _updateIntervalMode;

        public bool Registered { get; private set; }
        public UpdateIntervalModeEnum UpdateIntervalMode {
            get { return _updateIntervalMode; }
            set { SetUpdateIntervalMode(value); }
        }
        /// <summary>
        /// Counts devices whose DeviceStatus.Measuring is true. It is incremented in
        /// PopulateDeviceList and adjusted on each Measuring transition in DoOnDeviceStatusChanged.
        /// In automatic mode it picks the timer interval, and when it is zero the timer ticks read
        /// no files.
        /// </summary>
        public int ActiveChannelsCount { get; private set; }

        /// <summary>
        /// Example: in AutomaticIntervals mode with two measuring channels the timer fires every
        /// 100 ms, and with none every 900 ms. In ManualIntervals mode it always uses
        /// UpdateIntervalManual. Changes take effect at the next SetTimerInterval call.
        /// </summary>
        public int UpdateIntervalIdle = 900; //in ms
        public int UpdateIntervalActive = 100; //in ms
        public int UpdateIntervalManual = 900; //in ms

        /// <summary>
        /// The first four events relay ServerThread events after the local DeviceList has been
        /// updated. The last two are raised by this class when a derived state or task number
        /// changes.
        /// </summary>
        public event DeviceStatusChanged OnDeviceStatusChanged;
        public event MeasurementAdded OnMeasurementAdded;
        public event DeviceAdded OnDeviceAdded;
        public event DeviceRemoved OnDeviceRemoved;
        public event DeviceStateChanged OnDeviceStateChanged;
        public event DeviceTaskChanged OnDeviceTaskChanged;

        public enum UpdateIntervalModeEnum
        {
            AutomaticIntervals,
            ManualIntervals,
            Disabled,
        }

        /// <summary>
        /// Error is what GetStatus returns when the measurement file yields no row.
        /// SetLastDeviceState treats it as "no new information" rather than storing it.
        /// </summary>
        public enum DeviceStateEnum
        {
            Error,
            Idle,
            OVL,
            EIS,
            OCPorRest,
            Charging,
            DisCharging
        }

        /// <summary>
        /// Per-device record. MeasFile is a name relative to the measurement path. TaskNo is -1
        /// when no task is active. A nonzero DbHash means a DatabaseHandler handle is currently
        /// open for the file.
        /// </summary>
        public class DeviceStateInfo
        {
            public DeviceInfo DeviceInfo;
            public DeviceStatus DeviceStatus;
            public DeviceStateEnum DeviceState;
            public string MeasFile;
            public int MeasId;
            public int TaskNo;
            public int DbHash;
        }

        public DeviceStateService()
        {
            // Setting UpdateIntervalMode below goes through SetUpdateIntervalMode, which in
            // AutomaticIntervals mode enables the timer, so the timer runs before StartService is
            // called. Ticks do nothing while ActiveChannelsCount is 0.
            updateTimer = new Timer();
            updateTimer.Tick += new EventHandler(OnUpdateTimerTick);
            updateTimer.Interval = UpdateIntervalIdle;
            updateTimer.Enabled = false;

            UpdateIntervalMode = UpdateIntervalModeEnum.AutomaticIntervals;

            ActiveChannelsCount = 0;

            DeviceList = new Dictionary<string, DeviceStateInfo>();

            // Only objects are created here. No connection is made until a method opens
            // transportDSM.
            transportDSM = new TSocket("localhost", 9090);
            protocolDSM = new TBinaryProtocol(transportDSM);
            clientDSM = new DataServerManagerService.Client(protocolDSM);
        }

        /// <summary>
        /// The timer is disabled while the files are read and re-armed by SetTimerInterval
        /// afterwards, so the next interval is counted from the end of this work. Only devices with
        /// Measuring set are polled, and they are copied to a list first so handlers raised during
        /// the loop do not iterate DeviceList directly.
        /// </summary>
        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            updateTimer.Enabled = false;
            if (ActiveChannelsCount > 0)
            {
                string MeasPath = GetMeasurementPath();
                List<DeviceStateInfo> TmpList = new List<DeviceStateInfo>(DeviceList.Values.Where(x => x.DeviceStatus.Measuring));

                for (int i = 0; i < TmpList.Count; i++)
                {
                    DeviceStateInfo TmpItem = TmpList[i];
                    SetLastDeviceState(TmpItem, MeasPath);
                }
            }
            SetTimerInterval();
        }

        /// <summary>
        /// Same pattern as the tick handler, but it only records each measuring device's latest
        /// measurement file and id, so the first state read in StartService has a file to open.
        /// </summary>
        private void SetInitalMeasurementFiles()
        {
            updateTimer.Enabled = false;
            if (ActiveChannelsCount > 0)
            {
                string MeasPath = GetMeasurementPath();
                List<DeviceStateInfo> TmpList = new List<DeviceStateInfo>(DeviceList.Values.Where(x => x.DeviceStatus.Measuring));

                for (int i = 0; i < TmpList.Count; i++)
                {
                    DeviceStateInfo TmpItem = TmpList[i];
                    SetLastMeasurementFile(TmpItem, MeasPath);
                }
            }
            SetTimerInterval();
        }

        /// <summary>
        /// Single quotes in the serial number are doubled so it stays inside the SQL string
        /// literal. ORDER BY start_time DESC LIMIT 1 keeps only the newest measurement. If no row
        /// matches, MeasFile and MeasId keep their previous values. Any exception is logged and
        /// swallowed.
        /// </summary>
        private void SetLastMeasurementFile(DeviceStateInfo item, string measpath)
        {
            try
            {
                string serialNumber = (item.DeviceInfo.SerialNumber ?? string.Empty).Replace("'", "''");
                string sql = $"SELECT file, measurement_id FROM measurements WHERE serialnumber='{serialNumber}' ORDER BY start_time DESC LIMIT 1";
                DatabaseHandler.RunQueryReader(measpath + "index.sqlite", sql, reader =>
                {
                    while (reader.Read())
                    {
                        item.MeasFile = reader.GetValue(0).ConvertObjectInput<string>();
                        item.MeasId = reader.GetValue(1).ConvertObjectInput<int>();
                    }
                });
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in GetFilenameLastMeasurementForRow");
            }
        }

        /// <summary>
        /// Disabled leaves the timer off until the mode changes. The other two modes always
        /// re-enable it, which also restarts the interval count.
        /// </summary>
        private void SetTimerInterval()
        {
            switch (_updateIntervalMode)
            {
                case UpdateIntervalModeEnum.AutomaticIntervals:
                    updateTimer.Interval = (ActiveChannelsCount > 0) ? UpdateIntervalActive : UpdateIntervalIdle;
                    updateTimer.Enabled = true;
                    break;
                case UpdateIntervalModeEnum.ManualIntervals:
                    updateTimer.Interval = UpdateIntervalManual;
                    updateTimer.Enabled = true;
                    break;
                case UpdateIntervalModeEnum.Disabled:
                    updateTimer.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// The order matters. The listener must exist before its port can be registered with the
        /// DSM. The device list must be loaded before measurement files are looked up. The
        /// immediate tick gives every measuring device an initial state before pushed events start
        /// arriving. A failure in the first two steps returns false without registering anything.
        /// </summary>
        public bool StartService()
        {
            Registered = StartListenerThread();

            if (Registered)
            {
                Registered = PopulateDeviceList();
            }

            if (Registered)
            {
                SetInitalMeasurementFiles();
                // Called directly rather than waiting for the first interval. It also re-arms the
                // timer that SetInitalMeasurementFiles just set.
                OnUpdateTimerTick(updateTimer, new EventArgs());
                RegisterEventListeners();
                RegisterDeviceStatusListener();
            }
            return Registered;
        }

        /// <summary>
        /// Lets the public getters start the service lazily, and retry it after an earlier failed
        /// start, on each call while Registered is false.
        /// </summary>
        private void CheckRegistration()
        {
            if (!Registered)
            {
                StartService();
            }
        }

        /// <summary>
        /// Deregisters from the DSM before stopping the listener thread, so the DSM stops pushing
        /// to the port first. Join blocks until ServerThread.DoWork returns. serverObject and
        /// Registered are left as they are.
        /// </summary>
        public void StopService()
        {
            if (serverObject != null)
            {
                DeRegisterDeviceStatusListener();
                DeRegisterEventListeners();

                serverObject.RequestStop();
                serverThread.Join();
            }
        }

        /// <summary>
        /// Returns a new list, but the DeviceStateInfo entries are the same objects held in
        /// DeviceList.
        /// </summary>
        public List<DeviceStateInfo> GetAvailableDevices()
        {
            CheckRegistration();
            return new List<DeviceStateInfo>(DeviceList.Values.ToList());
        }

        public List<DeviceStateInfo> GetActiveDevices()
        {
            CheckRegistration();
            return new List<DeviceStateInfo>(DeviceList.Values.Where(x => x.DeviceStatus.Measuring));
        }

        /// <summary>
        /// Opens the shared transport when it is closed and asks the DSM for the root folder. Other
        /// methods join file names to this path by plain concatenation.
        /// </summary>
        public string GetMeasurementPath()
        {
            CheckRegistration();
            if (Registered)
            {
                if (!transportDSM.IsOpen)
                {
                    transportDSM.Open();
                }
            }
            return clientDSM.GetMeasurementPath();
        }

        /// <summary>
        /// An unknown serial number yields a fresh default DeviceStatus instead of null.
        /// </summary>
        public DeviceStatus GetDeviceStatus(string SerialNo)
        {
            DeviceStatus result;
            if (DeviceList.ContainsKey(SerialNo))
            {
                result = DeviceList[SerialNo].DeviceStatus;
            }
            else
            {
                result = new DeviceStatus();
            }
            return result;
        }

        /// <summary>
        /// Returns -1 for an unknown serial number, the same value used for "no active task".
        /// </summary>
        public int GetDeviceActiveTask(string SerialNo)
        {
            int result = -1;
            if (DeviceList.ContainsKey(SerialNo))
            {
                result = DeviceList[SerialNo].TaskNo;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds DeviceList from the DSM. Each device's status is fetched separately and every
        /// entry starts as Idle. A DSM that is not running, a connection failure, or a duplicate
        /// serial number (Dictionary.Add throws) stops the loop, is logged and returns false.
        /// </summary>
        private bool PopulateDeviceList()
        {
            bool flag = true;
            DeviceList.Clear();
            try
            {
                if (!ToolHandling.ToolHandler.IsDSMRunning())
                {
                    throw new Exception("No DSM running");
                }

                if (!transportDSM.IsOpen)
                {
                    transportDSM.Open();
                }

                foreach (DeviceInfo deviceInfo in clientDSM.GetAllDevices())
                {
                    DeviceStatus deviceStatus = clientDSM.GetDeviceStatus(deviceInfo.SerialNumber);
                    DeviceList.Add(deviceInfo.SerialNumber, new DeviceStateInfo
                    {
                        DeviceInfo = deviceInfo,
                        DeviceStatus = deviceStatus,
                        DeviceState = DeviceStateEnum.Idle
                    });
                    if (deviceStatus.Measuring)
                    {
                        ActiveChannelsCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                flag = false;
                logger.Error(ex, "Error in PopulateDeviceList");
            }
            return flag;
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused loopback port. The listener is stopped at
        /// once and only the port number is handed to ServerThread. When a listener already exists,
        /// nothing is started and the result is still true.
        /// </summary>
        private bool StartListenerThread()
        {
            bool flag = false;
            try
            {
                if (serverObject == null)
                {
                    // Start a thread that will listen to Device Status Service
                    TcpListener socket = new TcpListener(IPAddress.Loopback, 0);
                    socket.Start();
                    int port = ((IPEndPoint)socket.LocalEndpoint).Port;
                    socket.Stop();

                    serverObject = new ServerThread(port);
                    serverThread = new Thread(serverObject.DoWork);
                    serverThread.Start();
                }
                flag = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in StartListenerThread");
            }
            return flag;
        }

        /// <summary>
        /// Removing the handlers first keeps repeated calls from subscribing twice. Delegates built
        /// from the same instance method compare equal, so the -= lines remove earlier
        /// subscriptions and do nothing when none exist.
        /// </summary>
        private void RegisterEventListeners()
        {
            DeRegisterEventListeners();

            serverObject.OnDeviceStatusChanged += new DeviceStatusChanged(DoOnDeviceStatusChanged);
            serverObject.OnMeasurementAdded += new MeasurementAdded(DoOnMeasurementAdded);
            serverObject.OnDeviceAdded += new DeviceAdded(DoOnDeviceAdded);
            serverObject.OnDeviceRemoved += new DeviceRemoved(DoOnDeviceRemoved);
        }

        private void DeRegisterEventListeners()
        {
            serverObject.OnDeviceStatusChanged -= new DeviceStatusChanged(DoOnDeviceStatusChanged);
            serverObject.OnMeasurementAdded -= new MeasurementAdded(DoOnMeasurementAdded);
            serverObject.OnDeviceAdded -= new DeviceAdded(DoOnDeviceAdded);
            serverObject.OnDeviceRemoved -= new DeviceRemoved(DoOnDeviceRemoved);
        }

        private void DoOnDeviceRemoved(DeviceRemovedEventArgs e)
        {
            DeviceList.Remove(e.SerialNumber);
            
            OnDeviceRemoved?.Invoke(e);
            
            if (DeviceList.TryGetValue(e.SerialNumber, out DeviceStateInfo device))
            {
                if (device.DbHash > 0)
                {
                    DatabaseHandler.Close(device.DbHash);
                    device.DbHash = 0;
                }
            }
        }

        /// <summary>
        /// For a known serial number, only DeviceInfo and DeviceStatus are replaced, so the derived
        /// DeviceState, MeasFile and TaskNo survive. A new device starts as Idle. Neither branch
        /// changes ActiveChannelsCount.
        /// </summary>
        private void DoOnDeviceAdded(DeviceAddedEventArgs e)
        {
            if (DeviceList.TryGetValue(e.DeviceInfo.SerialNumber, out DeviceStateInfo dev))
            {
                dev.DeviceInfo = e.DeviceInfo;
                dev.DeviceStatus = e.DeviceStatus;
                DeviceList[e.DeviceInfo.SerialNumber] = dev;
            }
            else
            {
                DeviceList.Add(e.DeviceInfo.SerialNumber, new DeviceStateInfo
                {
                    DeviceInfo = e.DeviceInfo,
                    DeviceStatus = e.DeviceStatus,
                    DeviceState = DeviceStateEnum.Idle
                });
            }
            
            OnDeviceAdded?.Invoke(e);
        }

        /// <summary>
        /// Points the device at its new measurement file. Any open handle on the old file is closed
        /// and DbHash reset, so the next SetLastDeviceState opens the new file. The event is
        /// forwarded even for unknown serial numbers.
        /// </summary>
        private void DoOnMeasurementAdded(MeasurementAddedEventArgs e)
        {
            if (DeviceList.TryGetValue(e.SerialNumber, out DeviceStateInfo device))
            {
                device.MeasFile = e.FileName;
                device.MeasId = e.Id;
                if (device.DbHash > 0)
                {
                    DatabaseHandler.Close(device.DbHash);
                }
                device.DbHash = 0;
                DeviceList[e.SerialNumber] = device;
            }
            OnMeasurementAdded?.Invoke(e);
        }

        /// <summary>
        /// Only a change in Measuring moves ActiveChannelsCount, so repeated identical status
        /// events do not double-count. When measuring stops, the device is reset to Idle with task
        /// -1 and both derived events fire before the status fields are copied. The event is
        /// re-raised for every serial number, known or not.
        /// </summary>
        private void DoOnDeviceStatusChanged(DeviceStatusEventArgs e)
        {
            if (DeviceList.TryGetValue(e.SerialNumber, out DeviceStateInfo device))
            {
                if (device.DeviceStatus.Measuring != e.Status.Measuring)
                {
                    if (e.Status.Measuring)
                    {
                        ActiveChannelsCount++;
                    }
                    else
                    {
                        ActiveChannelsCount--;
                        device.DeviceState = DeviceStateEnum.Idle;
                        device.TaskNo = -1;
                        OnDeviceStateChanged?.Invoke(new DeviceStateEventArgs { SerialNumber = e.SerialNumber, State = device.DeviceState, MeasFile = device.MeasFile });
                        OnDeviceTaskChanged?.Invoke(new DeviceTaskEventArgs { SerialNumber = e.SerialNumber, Task = device.TaskNo });
                    }
                }
                // Fields are copied onto the existing DeviceStatus object instead of replacing it,
                // so references handed out earlier by GetDeviceStatus see the update.
                device.DeviceStatus.Measuring = e.Status.Measuring;
                device.DeviceStatus.IsBatchMode = e.Status.IsBatchMode;
                device.DeviceStatus.Connection = e.Status.Connection;
            }
            OnDeviceStatusChanged?.Invoke(e);
        }

        /// <summary>
        /// Applying the mode immediately restarts or stops the timer, so a change to Disabled takes
        /// effect without waiting for a tick.
        /// </summary>
        private void SetUpdateIntervalMode(UpdateIntervalModeEnum value)
        {
            _updateIntervalMode = value;
            SetTimerInterval();
        }

        /// <summary>
        /// Gives the DSM the port that ServerThread listens on, so status pushes reach
        /// DoOnDeviceStatusChanged. A failure is only logged, and StartService still reports
        /// success.
        /// </summary>
        private void RegisterDeviceStatusListener()
        {
            try
            {
                if (!transportDSM.IsOpen)
                {
                    transportDSM.Open();
                }
                clientDSM.RegisterAsClient(serverObject.PortNo);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "RegisterDeviceStatusListener: Could not register, check GarteniaDSM version.");
            }
        }

        private void DeRegisterDeviceStatusListener()
        {
            if (serverObject != null)
            {
                try
                {
                    if (!transportDSM.IsOpen)
                    {
                        transportDSM.Open();
                    }
                    clientDSM.DeRegisterAsClient(serverObject.PortNo);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "DeRegisterDeviceStatusListener: Could not deregister, check GarteniaDSM version.");
                }
            }
        }

        /// <summary>
        /// Reads only the newest point (highest point_id). The measurement part's level is used to
        /// build keys such as 'Tasks.Label[2]' for the method table. A missing label defaults to
        /// 'CH'. currentTask receives the level, or -1 when the file has no point, in which case
        /// the result stays Error.
        /// </summary>
        public DeviceStateEnum GetStatus(string file, ref int currentTask)
        {
            string sql = 
                @"SELECT 
                            (p.statusbyte & 32) == 32 as eovl,
                            (p.statusbyte & 4) == 4 as iovl,
                            IFNULL(m_label.v, 'CH') as label,
                            IFNULL(m_mode.v, '') as mode,
                            IFNULL(m_tech.v, '') as tech,
                            mp.level

                            FROM 
                            point p
                            LEFT JOIN measurementpart mp ON mp.measurementpart_id = p.measurementpart_id
                            LEFT JOIN method m_label ON m_label.k = 'Tasks.Label['||mp.level||']'
                            LEFT JOIN method m_mode ON m_mode.k = 'Tasks.Mode[' || mp.level ||']'
                            LEFT JOIN method m_tech ON m_tech.k = 'Tasks.Tech[' || mp.level ||']'
                            ORDER BY
                                p.point_id DESC
                            LIMIT 1";

            DeviceStateEnum result = DeviceStateEnum.Error;
            int task = -1;
            DatabaseHandler.RunQueryReader(file, sql,
                reader =>
                {
                    if (reader.Read())
                    {
                        // Each SQLite comparison yields 0 or 1. If either eovl or iovl is 1, the
                        // device is reported as OVL no matter what the labels say.
                        bool overvol = (reader.GetInt32(0) == 1) || (reader.GetInt32(1) == 1);
                        string label = reader.GetString(2);
                        string mode = reader.GetString(3);
                        string tech = reader.GetString(4);
                        task = reader.GetInt32(5);
                        // Later checks overwrite earlier ones, so the priority is OVL, then EIS,
                        // then OCPorRest, then DisCharging, then Charging. Example: label "DCH1"
                        // with mode "OCP" ends as OCPorRest. "DCH" does not start with "CH", so it
                        // never matches the Charging check. If no check matches, the result stays
                        // Error.
                        if (label.StartsWith("CH"))
                        {
                            result = DeviceStateEnum.Charging;
                        }

                        if (label.StartsWith("DCH"))
                        {
                            result = DeviceStateEnum.DisCharging;
                        }

                        if (mode.StartsWith("OCP") || label.StartsWith("N"))
                        {
                            result = DeviceStateEnum.OCPorRest;
                        }

                        if (tech.StartsWith("EIS"))
                        {
                            result = DeviceStateEnum.EIS;
                        }

                        if (overvol)
                        {
                            result = DeviceStateEnum.OVL;
                        }
                    }
                });
            currentTask = task;

            return result;
        }

        /// <summary>
        /// Opens the file only to check that DatabaseHandler can open it (a nonzero handle). The
        /// query itself runs through GetStatus by path. The handle is always closed afterwards and
        /// DbHash reset. Events fire only when the state or task number differs from the stored
        /// value, and an Error result leaves both unchanged.
        /// </summary>
        private void SetLastDeviceState(DeviceStateInfo device, string MeasPath)
        {
            if (!string.IsNullOrEmpty(device.MeasFile))
            {
                string MeasFile = MeasPath + device.MeasFile;

                device.DbHash = DatabaseHandler.Open(MeasFile);
                if (device.DbHash != 0)
                {
                    int TaskNo = 0;
                    DeviceStateEnum MeasStatus = GetStatus(MeasFile, ref TaskNo);
                    if (MeasStatus != DeviceStateEnum.Error)
                    {
                        if (device.DeviceState != MeasStatus)
                        {
                            device.DeviceState = MeasStatus;
                            OnDeviceStateChanged?.Invoke(new DeviceStateEventArgs { SerialNumber = device.DeviceInfo.SerialNumber, State = MeasStatus, MeasFile = device.MeasFile, ID = device.MeasId });
                        }

                        if (device.TaskNo != TaskNo)
                        {
                            device.TaskNo = TaskNo;
                            OnDeviceTaskChanged?.Invoke(new DeviceTaskEventArgs { SerialNumber = device.DeviceInfo.SerialNumber, Task = device.TaskNo });
                        }
                    }
                    DatabaseHandler.Close(device.DbHash);
                    device.DbHash = 0;
                }
            }
        }

        /// <summary>
        /// An unknown serial number reports Idle, not Error.
        /// </summary>
        public DeviceStateEnum GetDeviceState(string SerialNo)
        {
            DeviceStateEnum result = DeviceStateEnum.Idle;
            if (DeviceList.TryGetValue(SerialNo, out DeviceStateInfo device))
            {
                result = device.DeviceState;
            }
            return result;
        }

        /// <summary>
        /// ID carries the measurement id only when raised from SetLastDeviceState. The Idle reset
        /// in DoOnDeviceStatusChanged leaves it at 0.
        /// </summary>
        public class DeviceStateEventArgs : EventArgs
        {
            public string SerialNumber;
            public DeviceStateEnum State;
            public string MeasFile;
            public int ID;
        }

        public class DeviceTaskEventArgs : EventArgs
        {
            public string SerialNumber;
            public int Task;
        }

        public delegate void DeviceStateChanged(DeviceStateEventArgs e);
        public delegate void DeviceTaskChanged(DeviceTaskEventArgs e);
    }
}
