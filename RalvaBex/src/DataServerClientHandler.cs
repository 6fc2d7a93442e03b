/*
 * Implements the data server's Thrift callback interface. Each Notify method packs its arguments
 * into the matching event args and raises its event, and does nothing when no handler is attached.
 */
using ThriftDataServerManager;

namespace RalvaBex
{
    /// <summary>
    /// Serves the device manager's callbacks and raises them as events, on the Thrift worker
    /// thread that received the call.
    /// </summary>
    public class DataServerClientHandler : DataServerClientService.Iface
    {
        public event DeviceStatusChanged OnDeviceStatusChanged;
        public event MeasurementAdded OnMeasurementAdded;
        public event DeviceAdded OnDeviceAdded;
        public event DeviceRemoved OnDeviceRemoved;

        public void NotifyDeviceStatusChanged(string serialNumber, DeviceStatus status)
        {
            // A null status is replaced by an empty DeviceStatus, so handlers never get a null
            // Status; NotifyDeviceAdded does the same.
            OnDeviceStatusChanged?.Invoke(new DeviceStatusEventArgs { SerialNumber = serialNumber, Status = status ?? new DeviceStatus() });
        }

        public void NotifyMeasurementAdded(string serialNumber, string fileName, int id)
        {
            OnMeasurementAdded?.Invoke(new MeasurementAddedEventArgs { SerialNumber = serialNumber, FileName = fileName, Id = id });
        }

        public void NotifyDeviceAdded(DeviceInfo deviceInfo, DeviceStatus deviceStatus)
        {
            OnDeviceAdded?.Invoke(new DeviceAddedEventArgs { DeviceInfo = deviceInfo, DeviceStatus = deviceStatus ?? new DeviceStatus() });
        }

        public void NotifyDeviceRemoved(string serialNumber)
        {
            OnDeviceRemoved?.Invoke(new DeviceRemovedEventArgs { SerialNumber = serialNumber });
        }
    }
}
