/*
 * Holds the record counts, duration, final variance and error code and message of one reduction
 * run.
 */
namespace RalvaBex.DataReducer
{
    public class DataReducerResult
    {
        public int ProcessedRecords { get; set; }
        public int ReducedRecords { get; set; }
        public double Duration { get; set; }
        public int errCode { get; set; }
        public string errMsg { get; set; }
        public double FinalVariance { get; set; }

        /// <summary>
        /// Overwrites every property from source, so any code holding a reference to this instance
        /// sees the new values without the reference being replaced.
        /// </summary>
        public void Copy(DataReducerResult source) {
            ProcessedRecords = source.ProcessedRecords;
            ReducedRecords = source.ReducedRecords;
            Duration = source.Duration;
            errCode = source.errCode;
            errMsg = source.errMsg;
            FinalVariance = source.FinalVariance;
        }
    }
}
