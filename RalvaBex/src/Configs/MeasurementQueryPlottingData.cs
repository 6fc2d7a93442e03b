/*
 * Holds the types that describe what to plot for a query and decides how each query is processed.
 * QueryState pairs a query with its dropdown settings, and DrawOperation bundles what one draw
 * needs: process kind, database, query, selection and processor id. GetProcessType sorts a query
 * into a QueryProcess by looking at its axes. CharToColumn turns a one-character column code into
 * a Column through ColumnConfig.
 */
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.DropDownHandler;
using RalvaBex.QueryProcessors;
using RalvaBex.ToolHandling;
using static CyvaLix.Database;
using NLog;
using System;

namespace RalvaBex.Configs
{
    internal static class MeasurementQueryPlottingData
    {
        internal struct QueryState
        {
            public Query Query;
            // The state of the dropdowns linked to this query
            public DropdownState DropdownState;
        }

        public struct DrawOperation
        {
            public QueryProcess QueryProcess;
            public SelectedDatabase Measurement;
            public Query Query;
            public QuerySelection Selection;
            public QueryProcessorIds QueryProcessorId;
        }

        public enum QueryProcess
        {
            General,
            Oscil,
            gEis,
            gEisFit,
            gEisFitPar,
            gPoint,
            line,
            capacity,
        }

        public enum DataContainerType
        {
            Line,
            EIS,
            EISFit,
            EISFitPar,
            Osc,
            PointID,
            Error,
        }

        /// <summary>
        /// Compared by value across all five dropdown settings. GetHashCode hashes a tuple of the
        /// same five fields, so equal states hash equally and the struct works as a dictionary or
        /// set key.
        /// </summary>
        public struct DropdownState
        {
            public DropdownMode Mode;
            public DropdownShowBasic BasicShow;
            public DropdownShowMultiCycle MultiShow;
            public DropdownPart Part;
            public DropdownProjection Projection;

            public override bool Equals(object obj)
            {
                if (obj is DropdownState)
                {
                    // After unboxing, data has type DropdownState, so this call resolves to the
                    // typed Equals overload below and does not recurse back into this method.
                    var data = (DropdownState) obj;
                    return Equals(data);
                }

                return false;
            }

            public bool Equals(DropdownState compareState)
            {
                return Mode == compareState.Mode &&
                       BasicShow == compareState.BasicShow &&
                       MultiShow == compareState.MultiShow &&
                       Part == compareState.Part &&
                       Projection == compareState.Projection;
            }

            public override int GetHashCode()
            {
                return (Mode, BasicShow, MultiShow, Part, Projection).GetHashCode();
            }

            public static bool operator ==(DropdownState lhs, DropdownState rhs)
            {
                return lhs.Equals(rhs);
            }

            public static bool operator !=(DropdownState lhs, DropdownState rhs)
            {
                return !(lhs == rhs);
            }
        }

        /// <summary>
        /// Unknown codes are logged and mapped to Column.Zero instead of throwing.
        /// </summary>
        public static Column CharToColumn(char code)
        {
            // The key is looked up twice, once for ContainsKey and once through the indexer.
            if (ColumnConfig.CharToColumnDictonary.ContainsKey(code))
            {
                return (ColumnConfig.CharToColumnDictonary[code]);
            }
            else
            {
                ToolHandler.Log($"Unknown code '{code}', set to zero");
                return Column.Zero;
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins, so X-axis tests take priority over
        /// Y-axis tests. A RawData processor is always General, whatever the axes. Example: X =
        /// Frequency with Y = Fdn1 gives gEisFit, X = Frequency with any other Y gives gEis, and Y
        /// = FitParameter gives gEisFitPar only when X is neither an oscillation column nor
        /// Frequency.
        /// </summary>
        public static QueryProcess GetProcessType(Query q, QueryProcessorIds qpid)
        {
            if (qpid == QueryProcessorIds.RawData) { return QueryProcess.General; }
            if (q.X == Column.OscilIndex || q.X == Column.HarmonicsFrequency)
            {
                return QueryProcess.Oscil;
            }
            else if (q.X == Column.Frequency)
            {
                return q.Y == Column.Fdn1 ? QueryProcess.gEisFit : QueryProcess.gEis;
            }
            else if (q.Y == Column.FitParameter)
            {
                return QueryProcess.gEisFitPar;
            }
            else if (q.X == Column.Capacity || q.X == Column.CapacityWeight || q.X == Column.CapacityVolume)
            {
                return QueryProcess.capacity;
            }
            else if (q.Dpart != DataPart.All && q.DataSet == true)
            {
                return QueryProcess.gPoint;
            }
            else
            {
                return QueryProcess.General;
            }
        }

        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
