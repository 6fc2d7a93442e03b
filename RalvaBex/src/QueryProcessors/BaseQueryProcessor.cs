using System;
using NLog;
using System.Collections.Generic;
using System.Linq;
using CyvaLix;
using static CyvaLix.Database;
using RalvaBex.DataTransform;
using RalvaBex.Handlers;
using RalvaBex.Configs;
using RalvaBex.Graph;
using static RalvaBex.Graph.GraphPanel;
using RalvaBex.DataTypes.QueryTypes;

namespace RalvaBex.QueryProcessors
{
    /// <summary>
    /// Base class for all query processors.
    /// Contains all shared methodes an variables accros all QueryProcessors.
    /// </summary>
    class BaseQueryProcessor
    {
        #region Variables

        protected List<SelectedDatabase> SelectedDBs;
        protected LineInfoManagers.BaseLineInfoManager LineInfoManager;
        protected ProcessHandler ProcessHandler;

        protected readonly int MAXLINES = 64;

        protected Dictionary<string, int> prevCycles = new Dictionary<string, int>();
        protected Dictionary<string, int> prevTasks = new Dictionary<string, int>();
        protected Dictionary<string, PartInfo> prevInfo = new Dictionary<string, PartInfo>();

        /// <summary>
        /// Equality and hashing use all three fields, so two PartInfo values with the same cycle,
        /// level and charge cycle match as dictionary keys and compare equal with ==.
        /// </summary>
        protected struct PartInfo
        {
            public int cycle;
            public int level;
            public int chargeCycle;

            /// <summary>
            /// A null or a boxed value of any other type is never equal to a PartInfo.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is PartInfo)
                {
                    PartInfo p = (PartInfo)obj;
                    return Equals(p);
                }

                return false;
            }

            public bool Equals(PartInfo p)
            {
                return (this.cycle == p.cycle) && (this.level == p.level) && (this.chargeCycle == p.chargeCycle);
            }

            public override int GetHashCode()
            {
                // The tuple hash is built from the same three fields that Equals compares, so
                // equal values always hash alike.
                return (cycle, level, chargeCycle).GetHashCode();
            }

            /// <summary>
            /// Both operators go through Equals, so == and Equals cannot disagree.
            /// </summary>
            public static bool operator ==(PartInfo lhs, PartInfo rhs)
            {
                return lhs.Equals(rhs);
            }

            public static bool operator !=(PartInfo lhs, PartInfo rhs)
            {
                return !(lhs == rhs);
            }
        }

        #endregion
        public BaseQueryProcessor(ProcessHandler ProcessHandler)
        {
            // The static handler members are read once here, so the processor keeps the objects
            // they referenced when it was built.
            this.LineInfoManager = ToolHandling.ToolHandler.lineInfoManager;
            this.SelectedDBs = DataHandling.DataHandler.SelectedDBs;
            this.ProcessHandler = ProcessHandler;
        }

        #region protected methodes

        /// <summary>
        /// Top level processing method.
        /// </summary>
        /// <param name="db">Database to process.</param>
        /// <param name="q">Query to process.</param>
        /// <param name="selection">Selection to process.</param>
        internal virtual void ProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            // The order is fixed. The base AfterProcessQuery overrides the analog axis text after
            // DoProcessQuery has produced the plot, so overrides of AfterProcessQuery should call
            // base to keep that step.
            BeforeProcessQuery(db, q, selection);
            DoProcessQuery(db, q, selection);
            AfterProcessQuery(db, q, selection);
        }

        /// <summary>
        /// Methode to be called after the query has finished processing.
        /// </summary>
        /// <param name="db">Database of the query.</param>
        /// <param name="q">Query</param>
        /// <param name="selection">Selection of the query</param>
        protected virtual void AfterProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
            this.SetUnits(db, q.View, q.X, q.Y, q.Z);
        }

        /// <summary>
        /// Methode to be called before the query has started processing.
        /// </summary>
        /// <param name="db">Database of the query.</param>
        /// <param name="q">Query</param>
        /// <param name="selection">Selection of the query</param>
        protected virtual void BeforeProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
        }

        /// <summary>
        /// Method to be implimented by the lowest class in the chain to do the actual processing of the query.
        /// </summary>
        /// <param name="db">Database to process.</param>
        /// <param name="q">Query to process.</param>
        /// <param name="selection">Selection to process.</param>
        internal virtual void DoProcessQuery(SelectedDatabase db, Query q, QuerySelection selection)
        {
        }

        /// <summary>
        /// Creates a default datatransformlist without any data
        /// </summary>
        /// <param name="dbHash">Database Has of the query.</param>
        /// <param name="measurementId">MeasurementID of the query.</param>
        /// <returns>The datatransformlist.</returns>
        protected CyvaLix.DataTransform.Interfaces.IDataTransformList GetDefaultDatatransformList(int dbHash, int measurementId)
        {
            return DatatransformService.GetDefaultDatatransformList(dbHash, measurementId);
        }

        /// <summary>
        /// Only Analog1 and Analog2 axes get a unit and label from the database. If no axis uses
        /// either, the plot text is left untouched. Otherwise every non-analog axis is sent as an
        /// empty string.
        /// </summary>
        protected void SetUnits(SelectedDatabase db, int ViewNo, Column x, Column y, Column z)
        {
            string xUnit = string.Empty;
            string xLabel = string.Empty;
            string yUnit = string.Empty;
            string yLabel = string.Empty;
            string zUnit = string.Empty;
            string zLabel = string.Empty;

            var plotted = new Column[] { x, y, z };
            if (Array.IndexOf(plotted, Column.Analog1) >= 0 ||
                Array.IndexOf(plotted, Column.Analog2) >= 0)
            {
                int dbHash;
                // The database hash is only opened when at least one analog axis needs it, and it
                // is reused for all three axes.
                Database.OpenDBHashSingleID(db.File, db.MeasurementID, out dbHash);
                if (x == Column.Analog1 || x == Column.Analog2)
                {
                    xUnit = Database.GetUnitString(x, dbHash, db.MeasurementID);
                    xLabel = this.FillAnalogLabel(Database.GetAnalogLabelString(x, dbHash, db.MeasurementID), x);
                }
                if (y == Column.Analog1 || y == Column.Analog2)
                {
                    yUnit = Database.GetUnitString(y, dbHash, db.MeasurementID);
                    yLabel = this.FillAnalogLabel(Database.GetAnalogLabelString(y, dbHash, db.MeasurementID), y);
                }
                if (z == Column.Analog1 || z == Column.Analog2)
                {
                    zUnit = Database.GetUnitString(z, dbHash, db.MeasurementID);
                    zLabel = this.FillAnalogLabel(Database.GetAnalogLabelString(z, dbHash, db.MeasurementID), z);
                }
                ProcessHandler.PlotWindowHandler.OverridePlotText(ViewNo, db.MeasurementID, xLabel, xUnit, yLabel, yUnit, zLabel, zUnit);
            }
        }


        /// <summary>
        /// Only the exact, case-sensitive generic label gets a channel suffix. Example: "Analog
        /// input" on Analog2 becomes "Analog input 2". Any other label is returned unchanged.
        /// </summary>
        protected string FillAnalogLabel(string label, Column col)
        {
            if (label == "Analog input")
            {
                if (col == Column.Analog1)
                    return label + " 1";
                if (col == Column.Analog2)
                    return label + " 2";
            }
            return label;
        }

        /// <summary>
        /// Seperates the measurement data based on the measurement technique.
        /// </summary>
        /// <param name="technique">The technique of the measurement</param>
        /// <param name="data">The data of the measurement</param>
        /// <param name="recordcount">The number of rekords</param>
        /// <param name="cycleIndices">The information of the cycle indices</param>
        /// <returns>For each cycle, the points and task number of that cycle</returns>
        protected Dictionary<int, (List<GarteniaPoint>, int)> SplitImpedance(string technique,
                                                                                         GarteniaPoint[] data,
                                                                                         int recordcount,
                                                                                         int[][] cycleIndices)
        {
            // The technique decides the split rule. Both rules return splits keyed from 1 upward
            // in record order.
            if (DataTypeConfigs.GetImpedanceDrawCase(technique))
            {
                return SplitMeasurementByImpedancePotentialScan(data, recordcount, cycleIndices);
            }
            else
            {
                return SplitMeasurementByImpedance(data, recordcount, cycleIndices);
            }
        }

        /// <summary>
        /// Expects recordcount to be no larger than data or cycleIndices, and each index row to
        /// hold at least five entries. A recordcount of 0 gives an empty dictionary.
        /// </summary>
        private Dictionary<int, (List<GarteniaPoint>, int)> SplitMeasurementByImpedance(GarteniaPoint[] data,
                                                                                     int recordcount,
                                                                                     int[][] cycleIndices)
        {
            Dictionary<int, (List<GarteniaPoint>, int)> splitsets = new Dictionary<int, (List<GarteniaPoint>, int)>();
            int splitnr = 0;
            int prevcycle = -1;
            int prevscancycle = -1;
            int prevfreqcycle = -1;
            int prevfreqtask = -1;
            int prevfreqscancycle = -1;
            for (int i = 0; i < recordcount; i++)
            {
                // A new split starts when any of the five indices rises above its last stored
                // value. A drop alone does not start one. Example: rows (0,1,1,1,1), (0,1,1,1,1),
                // (0,1,1,2,1) give split 1 with two points and split 2 with one.
                if (prevcycle == -1 ||
                    cycleIndices[i][0] > prevfreqscancycle ||
                    cycleIndices[i][1] > prevcycle ||
                    cycleIndices[i][2] > prevscancycle ||
                    cycleIndices[i][3] > prevfreqcycle ||
                    cycleIndices[i][4] > prevfreqtask)
                {
                    // All five stored indices are replaced together, not only the one that rose.
                    prevfreqscancycle = cycleIndices[i][0];
                    prevcycle = cycleIndices[i][1];
                    prevscancycle = cycleIndices[i][2];
                    prevfreqcycle = cycleIndices[i][3];
                    prevfreqtask = cycleIndices[i][4];

                    ++splitnr;
                    // The number stored with each split is index 2 of its first record.
                    splitsets.Add(splitnr, (new List<GarteniaPoint>(), cycleIndices[i][2]));
                }
                splitsets[splitnr].Item1.Add(data[i]);
            }
            return splitsets;
        }

        /// <summary>
        /// Splits only when index 0 rises. The stored number is still index 2 of the split's first
        /// record. A first record whose index 0 is below 0 opens no split, so the add below finds
        /// no key and throws.
        /// </summary>
        private Dictionary<int, (List<GarteniaPoint>, int)> SplitMeasurementByImpedancePotentialScan(GarteniaPoint[] data,
                                                                                                  int recordcount,
                                                                                                  int[][] cycleIndices)
        {
            Dictionary<int, (List<GarteniaPoint>, int)> splitsets = new Dictionary<int, (List<GarteniaPoint>, int)>();
            int splitnr = 0;
            int prevscancycle = -1;
            for (int i = 0; i < recordcount; i++)
            {
                if (cycleIndices[i][0] > prevscancycle)
                {
                    prevscancycle = cycleIndices[i][0];
                    ++splitnr;
                    splitsets.Add(splitnr, (new List<GarteniaPoint>(), cycleIndices[i][2]));
                }
                splitsets[splitnr].Item1.Add(data[i]);
            }
            return splitsets;
        }

        /// <summary>
        /// Returns a string containing the min and max value if they are different from each other \n
        /// otherwise only returns one of them
        /// </summary>
        /// <param name="baseValue"> Label</param>
        /// <param name="lowerBound">\b minimal value </param>
        /// <param name="upperBound">\b maximum value</param>
        /// <returns> string containing the min and max value if they are different from each other \n
        /// otherwise only returns one of them</returns>
        protected string MinMaxString(string baseValue, int lowerBound, int upperBound)
        {
            // Equal bounds give " name 3" and a wider range gives " name [1-4]", both with a
            // leading space. An upper bound below the lower returns baseValue alone, without the
            // space.
            if (upperBound-lowerBound == 0)
            {
                return string.Format(" {0} {1}", baseValue, lowerBound);
            }
            else if (upperBound - lowerBound >= 1)
            {
                return string.Format(" {0} [{1}-{2}]", baseValue, lowerBound, upperBound);
            }
            else
            {
                return baseValue;
            }
        }

        /// <summary>
        /// Returns the simple text representation of the query.
        /// </summary>
        /// <param name="q">The query.</param>
        /// <param name="db">The database.</param>
        /// <param name="selection">The selection.</param>
        /// <returns>The simple text.</returns>
        protected virtual string GetSimpleText(Query q, SelectedDatabase db, QuerySelection selection)
        {
            return string.Empty;
        }

        /// <summary>
        /// A plot type not listed below sends empty labels and units. ZZ and YY send a single
        /// space, not an empty string, as the second Y label.
        /// </summary>
        protected void SetTitles(Query q, int view, int dbNumber, int plot)
        {
            string XLabel = "";
            string XUnit = "";
            string YLabel = "";
            string YUnit = "";
            string Y2Label = "";
            string Y2Unit = "";
            switch (q.ImpedancePlotType)
            {
                case ImpedancePlotType.ZPhi:
                    XLabel = "log₁₀(frequency)";
                    YLabel = "log₁₀|Z|";
                    Y2Label = "-phase";
                    XUnit = "Hz";
                    YUnit = "Ohm";
                    Y2Unit = "Degrees";
                    break;
                case ImpedancePlotType.RsCs:
                    XLabel = "log₁₀(frequency)";
                    YLabel = "Rs";
                    Y2Label = "Cs";
                    XUnit = "Hz";
                    YUnit = "Ohm";
                    Y2Unit = "F";
                    break;
                case ImpedancePlotType.ZZ:
                    XLabel = "Z'";
                    YLabel = "-Z\"";
                    Y2Label = " ";
                    XUnit = "Ohm";
                    YUnit = "Ohm";
                    Y2Unit = "";
                    break;
                case ImpedancePlotType.YY:
                    XLabel = "Y'";
                    YLabel = "-Y\"";
                    Y2Label = " ";
                    XUnit = "S";
                    YUnit = "S";
                    Y2Unit = "";
                    break;
                case ImpedancePlotType.ZFreq:
                    XLabel = "log₁₀(frequency)";
                    YLabel = "Z1";
                    Y2Label = "Z2";
                    XUnit = "Hz";
                    YUnit = "Ohm";
                    Y2Unit = "Ohm";
                    break;
                case ImpedancePlotType.YFreq:
                    XLabel = "log₁₀(frequency)";
                    YLabel = "Y1";
                    Y2Label = "Y2";
                    XUnit = "Hz";
                    YUnit = "S";
                    Y2Unit = "S";
                    break;
            }
            ProcessHandler.PlotWindowHandler.SetTitles(view, dbNumber, plot, XLabel, XUnit, YLabel, YUnit, Y2Label, Y2Unit);
        }
        /// <summary>
        /// Concatenates the x, y and z lists in array order, each independently, so the results are
        /// only equally long if every input is. An empty array gives three empty lists.
        /// </summary>
        protected SplitPoints FuseSplitPoints(SplitPoints[] data)
        {
            SplitPoints retData = new SplitPoints
            {
                x = new List<double>(),
                y = new List<double>(),
                z = new List<double>()
            };

            for (int i = 0; i < data.Length; ++i)
            {
                retData.x.AddRange(data[i].x);
                retData.y.AddRange(data[i].y);
                retData.z.AddRange(data[i].z);
            }

            return retData;
        }
        /// <summary>
        /// The four lists grow in step, one entry per id, so index i of each list refers to ids[i].
        /// Every id must be present in ReverseLookup.
        /// </summary>
        protected PlotMetaData GeneratePlotMetaData(List<int> ids, DataLUT datalut)
        {
            var metaData = new PlotMetaData();
            for (int i = 0; i < ids.Count; ++i)
            {
                // The channel is the larger of the mux and excitation channel numbers. User cycles
                // take ChargeCycle, scan cycles take Cycle, and tasks take Level.
                metaData.channels.Add(Math.Max(datalut.ReverseLookup[ids[i]].MuxChannel, datalut.ReverseLookup[ids[i]].WexChannel));
                metaData.userCycles.Add(datalut.ReverseLookup[ids[i]].ChargeCycle);
                metaData.scanCycles.Add(datalut.ReverseLookup[ids[i]].Cycle);
                metaData.tasks.Add(datalut.ReverseLookup[ids[i]].Level);
            }
            return metaData;
        }
        /// <summary>
        /// Appends one entry to each of the four lists. It never clears, so calling it twice for
        /// one point records that point twice.
        /// </summary>
        protected void UpdatePlotMetaData(PlotMetaData metaData, DataLUT datalut, int i)
        {
            metaData.channels.Add(Math.Max(datalut.ReverseLookup[i].MuxChannel, datalut.ReverseLookup[i].WexChannel));
            metaData.userCycles.Add(datalut.ReverseLookup[i].ChargeCycle);
            metaData.scanCycles.Add(datalut.ReverseLookup[i].Cycle);
            metaData.tasks.Add(datalut.ReverseLookup[i].Level);
        }
        #endregion
    }
}
