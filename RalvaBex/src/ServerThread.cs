/*
 * Runs a Thrift thread-pool server for the data server client service, listening only on the
 * loopback address at the port given to the constructor. It re-raises the handler's device and
 * measurement events as its own. DoWork creates the handler, wires its events and then blocks in
 * Serve, so it needs its own thread. RequestStop ends Serve from another thread and needs DoWork
 * to have assigned server first.
 */
using System.Net;
using System.Net.Sockets;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;
using ThriftDataServerManager;
using NLog;

namespace RalvaBex
{
    public class ServerThread
    {
        readonly int internalPortNo;
        public int PortNo => internalPortNo;
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private DataServerClientHandler handler;
        /// <summary>
        /// volatile, so a server assigned on the DoWork thread is seen by the thread that calls
        /// RequestStop.
        /// </summary>
        private volatile TServer server;

        public event DeviceStatusChanged OnDeviceStatusChanged;
        public event MeasurementAdded OnMeasurementAdded;
        public event DeviceAdded OnDeviceAdded;
        public event DeviceRemoved OnDeviceRemoved;

        internal ServerThread(int portNo)
        {
            internalPortNo = portNo;
        }

        internal void DoWork()
        {
            handler = new DataServerClientHandler();
            var processor = new ThriftDataServerManager.DataServerClientService.Processor(handler);
            TServerTransport serverTransport = new TServerSocket(new TcpListener(IPAddress.Loopback, PortNo));

            server = new TThreadPoolServer(processor, serverTransport);

            // These subscriptions must come before Serve, since Serve blocks until the server is
            // stopped.
            handler.OnDeviceStatusChanged += new DeviceStatusChanged(InternalOnDeviceStatusChanged);
            handler.OnMeasurementAdded += new MeasurementAdded(InternalOnMeasurementAdded);
            handler.OnDeviceAdded += new DeviceAdded(InternalOnDeviceAdded);
            handler.OnDeviceRemoved += new DeviceRemoved(InternalOnDeviceRemoved);
            server.Serve();
        }

        internal void RequestStop()
        {
            server.Stop();
        }

        private void InternalOnDeviceStatusChanged(DeviceStatusEventArgs e)
        {
            // The null-conditional call makes an event with no subscribers a no-op; the other
            // forwarders work the same way.
            OnDeviceStatusChanged?.Invoke(e);
        }
        private void InternalOnMeasurementAdded(MeasurementAddedEventArgs e)
        {
            OnMeasurementAdded?.Invoke(e);
        }
        private void InternalOnDeviceAdded(DeviceAddedEventArgs e)
        {
            OnDeviceAdded?.Invoke(e);
        }
        private void InternalOnDeviceRemoved(DeviceRemovedEventArgs e)
        {
            OnDeviceRemoved?.Invoke(e);
        }
    }
}
