using Shared;

namespace RalvaBex
{
    /// <summary>
    /// Raised when a device is added.
    /// </summary>
    public delegate void DeviceAdded(DeviceAddedEventArgs e);


}
