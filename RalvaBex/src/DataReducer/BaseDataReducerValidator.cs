/*
 * Checks a data-reduction request before work starts and stops at the first failed rule: the
 * connection must be non-null, the measurement ID at least 1 and the range percentage at least
 * 0.01. A failed check writes its code and message into the caller's result through PopulateError,
 * so the result holds only the first failure. Every check is virtual, so a subclass can replace
 * any one of them.
 */
using System.Data.SQLite;

namespace RalvaBex.DataReducer
{
    public class BaseDataReducerValidator
    {
        protected virtual void PopulateError(DataReducerError error, DataReducerResult result)
        {
            var thisError = DataReducerErrors.GetError(error);
            result.errCode = thisError.errCode;
            result.errMsg = thisError.errMsg;
        }

        public virtual bool ValidateRequest(DataReducerRequest request, SQLiteConnection conn, DataReducerResult result) {
            var isValid = ValidateConnection(conn, result);
            // The && short-circuits, so later checks are skipped once one fails; a null connection
            // with MeasurementID 0 leaves errCode 1, not 2.
            isValid = isValid && ValidateMeasID(request.MeasurementID, result);
            isValid = isValid && ValidateDelta(request.RangePerc, result);

            return isValid;
        }

        protected virtual bool ValidateConnection(SQLiteConnection connection, DataReducerResult result) {
            var valid = connection != null;
            if (connection == null) {
                PopulateError(DataReducerError.dreConnectionIsNull, result);
            }

            return valid;
        }

        protected virtual bool ValidateMeasID(int MeasID, DataReducerResult result)
        {
            var valid = MeasID >= 1;
            if (!valid)
            {
                PopulateError(DataReducerError.dreMeasIDLessThanOne, result);
            }

            return valid;
        }

        protected virtual bool ValidateDelta(double Delta, DataReducerResult result)
        {
            // A value of exactly 0.01 passes, while 0.0099 and any zero or negative value fail
            // with code 3.
            var valid = Delta >= 0.01;
            if (!valid)
            {
                PopulateError(DataReducerError.dreDeltaLessThanOne, result);
            }

            return valid;
        }
    }
}
