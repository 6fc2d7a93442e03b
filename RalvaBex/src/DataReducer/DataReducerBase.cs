/*
 * Declares data-reducer error codes, an error record that pairs a numeric code with a message, two
 * reducer kinds, a progress-reporting contract and a per-level range record; nothing here runs any
 * logic.
 */
using System.Data.SQLite;
using System.Windows.Forms;
using RalvaBex.Exporters;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics;

namespace RalvaBex.DataReducer
{
    public enum DataReducerError
    {
        dreErrorNotFoundInList,
        dreConnectionIsNull,
        dreMeasIDLessThanOne,
        dreDeltaLessThanOne
    }

    public struct DataReducerErrorInfo
    {
        /// <summary>
        /// Being a plain int, this field needs an explicit cast to hold a DataReducerError value,
        /// where dreErrorNotFoundInList is 0.
        /// </summary>
        public int errCode;
        public string errMsg;
    }

    public enum DataReducerType
    {
        drBaseDataReducer,
        drCodeDataReducer
    };


    public interface IDataReducerProgress
    {
        int TotalRecords { get; set; }
        int MinimumStep { get; }
        void Step(int StepSize);
    }

    /// <summary>
    /// Holds the Y and Z ranges and the point count for one level of a cycle within a measurement.
    /// </summary>
    internal struct LevelRange
    {
        public int MeasurementID;
        public int UserCycle;
        public int Cycle;
        public int Level;
        public double RangeY;
        public double RangeZ;
        public int PointCount;
    }

}
