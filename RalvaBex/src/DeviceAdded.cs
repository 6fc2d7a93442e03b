/*
 * Defines the callback for an added device, whose arguments carry that device's info and its
 * status.
 */
using Shared;

namespace RalvaBex
{
    public delegate void DeviceAdded(DeviceAddedEventArgs e);

    public class DeviceAddedEventArgs : System.EventArgs
    {
        public ThriftDataServerManager.DeviceInfo DeviceInfo;
        public ThriftDataServerManager.DeviceStatus DeviceStatus;
    }


}
