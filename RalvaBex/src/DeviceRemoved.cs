/*
 * Defines the callback for a removed device, identified only by its serial number.
 */
using Shared;

namespace RalvaBex
{
    public delegate void DeviceRemoved(DeviceRemovedEventArgs e);

    public class DeviceRemovedEventArgs : System.EventArgs
    {
        public string SerialNumber;
    }


}
