using Shared;

namespace RalvaBex
{
    /// <summary>
    /// Raised when a measurement is added.
    /// </summary>
    public delegate void MeasurementAdded(MeasurementAddedEventArgs e);

    /// <summary>
    /// FileName is relative to the measurement path; Id 0 means no measurement.
    /// </summary>
    public class MeasurementAddedEventArgs : System.EventArgs
    {
        public string SerialNumber;
        public string FileName;
        public int Id;
    }

}
