/*
 * Carries the inputs of one reduction run, with a result object created per request so the caller
 * can read the outcome from the request itself.
 */
using MathNet.Numerics.LinearAlgebra;

namespace RalvaBex.DataReducer
{
    public class DataReducerRequest
    {
        public string FileName { get; set; }
        public int MeasurementID { get; set; }


        public IDataReducerProgress DataReducerProgress { get; set; }
        public double RangePerc { get; set; }
        public DataReducerResult Result { get; set; } = new DataReducerResult();
        public int Target { get; set; }
        public int Minimum { get; set; }
        public bool SkipIfReduced { get; set; }
    }
}
