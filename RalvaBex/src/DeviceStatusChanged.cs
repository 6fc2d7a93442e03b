/*
 * Defines the callback for a device status change, carrying the device's serial number and its
 * status.
 */
using Shared;

namespace RalvaBex
{
    public delegate void DeviceStatusChanged(DeviceStatusEventArgs e);

    public class DeviceStatusEventArgs : System.EventArgs
    {
        public string SerialNumber;
        public ThriftDataServerManager.DeviceStatus Status;
    }


}
