/*
 * Maps each reducer error value to a numeric code and a message; the validator reads these to fill
 * a result.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalvaBex.DataReducer
{

    public static class DataReducerErrors
    {
        /// <summary>
        /// Searches the pairs in order and returns the Value of the first matching key; for a key
        /// absent from the map it returns the Value of the default pair.
        /// </summary>
        public static DataReducerErrorInfo GetError(DataReducerError error) =>
            ErrorList.FirstOrDefault(x => x.Key == error).Value;

        /// <summary>
        /// Codes are 1 for a null connection, 2 for the measurement ID and 3 for the range, with
        /// -100 for the not-found entry; the field is public and mutable, so any change is seen by
        /// every later GetError call.
        /// </summary>
        public static Dictionary<DataReducerError, DataReducerErrorInfo> ErrorList = 
            new Dictionary<DataReducerError, DataReducerErrorInfo>() 
            { 
                { DataReducerError.dreErrorNotFoundInList, new DataReducerErrorInfo() { errCode = -100, errMsg = "Error not found in List" } },
                { DataReducerError.dreConnectionIsNull, new DataReducerErrorInfo() { errCode = 1, errMsg = "SQLiteConnection cannot be null" } },
                { DataReducerError.dreMeasIDLessThanOne, new DataReducerErrorInfo() { errCode = 2, errMsg = "Measurement ID must be greater than 0"} },
                { DataReducerError.dreDeltaLessThanOne, new DataReducerErrorInfo(){ errCode = 3, errMsg = "RangePerc must be greater than or equal to 0.01"} }
            };
    }
}
