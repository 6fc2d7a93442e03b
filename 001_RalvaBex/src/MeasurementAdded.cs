using Shared;

namespace RalvaBex
{
    /// <summary>
    /// Raised when a measurement is added.
    /// </summary>
    public delegate void MeasurementAdded(MeasurementAddedEventArgs e);

}
