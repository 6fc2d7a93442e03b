using Shared;

namespace RalvaBex
{
    /// <summary>
    /// Raised when a device reports a status change.
    /// </summary>
    public delegate void DeviceStatusChanged(DeviceStatusEventArgs e);


}
