/*
 * Static lookup tables tie the one-character column codes to Column values, unit strings, axis
 * labels and the list of columns offered in the user interface. DataTypeConfigs builds its x/y/z
 * column triples by looking codes up in ColumnConfig.CharToColumnDictonary, so those triples are
 * only as right as that map. GetDataType matches a requested x/y/z combination against the triples
 * to pick the DataType, and GetImpedanceDrawCase answers a yes/no question for a technique name.
 * Every table is a static readonly field, filled once when its class is first used and shared by
 * all callers from then on.
 */
using static CyvaLix.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalvaBex
{
    /// <summary>
    /// A value type, so each copy taken from ColumnInfoList is independent and setting a property
    /// on a copy leaves the list entry unchanged.
    /// </summary>
    struct ColumnInfo
    {

        //since Columns are enumerated, always starting from 1, 0 is the null value for undefined
        public Column Column { get; set; }
        //string identifer used in the technique file for filter list
        public char ColumnChar { get; set; }
        //name of column displayed in user interface
        public string DisplayName;
        /// <summary>
        /// Rebuilt on every read from the two fields, e.g. ColumnChar 'E' and DisplayName
        /// "Potential" give "E: Potential"; a null DisplayName concatenates as empty, giving "E: ".
        /// </summary>
        public String DisplayText { get { return this.ColumnChar + ": " + this.DisplayName; } }
    }

    /// <summary>
    /// Holds four separate static tables, each keyed on its own. Nothing links them, so adding a
    /// Column means editing each table that should know about it by hand.
    /// </summary>
    static class ColumnConfig
    {

        /// <summary>
        /// Maps a file code to its Column. The map is not one-to-one: ' ', 'S' and 's' all map to
        /// Column.Zero, so a Column cannot be turned back into a single code through this table.
        /// Reading a code that is not listed, such as 'Z', through the indexer throws
        /// KeyNotFoundException. Some codes here, e.g. 'i', 'F', '|', '$', '€' and 'D', have no
        /// entry in ColumnInfoList, so they resolve to a Column but are not in the user's column
        /// list.
        /// </summary>
        internal static readonly Dictionary<char, Column> CharToColumnDictonary = new Dictionary<char, Column>() {
            { ' ', Column.Zero},
            {'t', Column.Time},
            { 'E', Column.Potential},
            { 'I', Column.Current},
            {'i', Column.Current2},
            { 'R', Column.Rs},
            { 'c',Column.Cs},
            { 'f', Column. Frequency},
            { '1',Column.Z1},
            { '2',Column.Z2},
            { '5',Column.Y1},
            { '6',Column.Y2},
            { 'z',Column.ZAbs},
            { 'p',Column.Phase},
            {'3',  Column.Fdn1},
              {'4',  Column.Fdn2},
            { 'F', Column.FitParameter},
            {'Q',Column.Charge},
            { 'x', Column.UserCycle},
            { 'X', Column.Cycle},
            { '|', Column.OsPeriod},
            {'k', Column.CorrosionResistance},
              {'K',  Column.CorrosionRate},
            { '$', Column.DtDe},
            { '€', Column.DtDeCorrosion},
            { 'A', Column.Analog},
            { 'B', Column.Analog2 },
            { 'T', Column.Temperature  },
            { 'P', Column.Power },
            { 'U', Column.Energy },
            { '>', Column.EnergyCharge},
            {'<', Column.EnergyDischarge},
            { '(', Column.Qc},
            { ')', Column.Qd},
            { '{', Column.QcG},
            { '}', Column.QdG},
            { '[', Column.QcV},
            { ']', Column.QdV},
            { 'C', Column.Capacitance},
            { ';', Column.Capacitance2},
            { 'e', Column.EnergyEfficiency},
            { 'L', Column.ChargeEfficiency},
            { '*', Column.OscilIndex},
            { 'O', Column.OscilCurrent},
            { 'o', Column.OscilPotential},
            { 'd',Column.DQDE },
            { 'S', Column.Zero},
            { 's', Column.Zero},
            {'D', Column.WorkingElectrodeDevice }
        };

        /// <summary>
        /// Keyed by Column rather than by code, so it also covers Columns that have no code in
        /// CharToColumnDictonary, such as Period, Fdn3, Ewe, Capacity and the Harmonics columns.
        /// The reverse also happens: Cycle has the code 'X' but no entry here, so an indexer lookup
        /// for it throws, and TryGetValue is needed for any Column that may be missing. Time maps
        /// to a clock format string rather than a physical unit.
        /// </summary>
        internal static readonly Dictionary<Column, string> columnToUnitLabelDictionary = new Dictionary<Column, string>() {

						{ Column.Time,	"hh:mm:ss"},
						{ Column.Potential	,	"V"},
						{ Column.Current,"A"},
						{ Column.Current2	,	"A"},
						{ Column.Rs,	"Ohm"},
						{ Column.Period	,	"s"},
						{ Column.Cs,	"F"},
						{ Column. Frequency	,	"Hz"},
						{ Column.Z1	,	"Ohm"},
						{ Column.Z2	,	"Degrees"},
						{ Column.Y1	,	""},
						{ Column.Y2	,	""},
						{ Column.ZAbs	,	""},
						{ Column.Phase	,	""},
						{ Column.Fdn1	,	"Hz"},
						{ Column.Fdn2	,	"Ohm"},
						{ Column.Fdn3	,	"Degrees"},
						{ Column.FitParameter	,	""},
						{ Column.Charge, "Coul"},
						{ Column.OsPeriod	,	"s"},
						{ Column.CorrosionResistance	,	"Ohm"},
						{ Column.CorrosionRate	,	""},
						{ Column.DtDe	,	""},
						{ Column.DtDeCorrosion	,	""},
						{ Column.UserCycle	,	"cycle"},
						{ Column.Analog	,	"V"},
						{ Column.Analog2	,	"V"},
						{ Column.Ewe	,	"V"},
						{ Column.Temperature	,	"deg"},
						{ Column.Power	,	"W"},
						{ Column.Energy	,	"J"},
						{ Column.EnergyCharge	,	"J"},
						{ Column.EnergyDischarge	,	"J"},
						{ Column.Qc	,	"Ah"},
						{ Column.Qd	,	"Ah"},
						{ Column.QcG	,	"Ah/g"},
						{ Column.QdG	,	"Ah/g"},
						{ Column.QcV	,	"Ah/cm^3"},
						{ Column.QdV	,	"Ah/cm^3"},
						{ Column.Capacity,	"Ah"},
						{ Column.CapacityWeight	,	"Ah/g"},
						{ Column.CapacityVolume	,	"Ah/cm^3"},
						{ Column.Capacitance,	"F"},
						{ Column.Capacitance2	,	"F"},
						{ Column.EnergyEfficiency	,	"%"},
						{ Column.ChargeEfficiency	,	"%"},
						{ Column.OscilIndex	,	"T"},
						{ Column.OscilCurrent	,	"A"},
						{ Column.OscilPotential	,	"V"},
						{ Column.HarmonicsFrequency	,	"Hz"},
						{ Column.HarmonicsEabs	,	"V"},
						{ Column.HarmonicsIabs,	"A"},
						{ Column.DQDE	,	"Ah/V"},
						{ Column.WorkingElectrodeDevice	,	""},
						{ Column.Zero	,	""}
					};


        /// <summary>
        /// Axis labels per Column. The Current, Cs, Charge and Capacitance labels depend on
        /// ToolHandler.DisplayOptions, but a static initializer runs only once, when ColumnConfig
        /// is first used. For example, if DisplayOptions is ShowAnalyseTool at that moment, Current
        /// reads "Current density /cm^2" for the rest of the run, even if the option changes later.
        /// Like the unit table, this table has no entry for Cycle.
        /// </summary>
        internal static readonly Dictionary<Column, string> columnLabels = new Dictionary<Column, string>()
        {

						{ Column.Zero	,	""},
						{ Column.Time	,	"time"},
						{ Column.Potential	,	"Potential"},
						{ Column.Current	, ToolHandling.ToolHandler.DisplayOptions == ToolHandling.GUIHandler.DisplayOptions.ShowAnalyseTool? "Current density /cm^2" : "Current"},
						{Column.Current2	,	"WE2 Current"},
						{ Column.Rs	,	"R"},
						{ Column.Period	,	"Time"},
						{ Column.Cs,ToolHandling.ToolHandler.DisplayOptions == ToolHandling.GUIHandler.DisplayOptions.ShowAnalyseTool? "Capacity /cm^2" : "Capacity"},
						{ Column. Frequency	,	"frequency"},
						{ Column.Z1	,	"10log|Z|"},
						{ Column.Z2	,	"-phase"},
						{ Column.Y1	,	"Y1"},
						{ Column.Y2	,	"Y2"},
						{ Column.ZAbs	,	"Iabs"},
						{ Column.Phase	,	"Eabs"},
						{ Column.Fdn1	,	"frequency"},
						{ Column.Fdn2	,	"10log|Z|"},
						{ Column.Fdn3	,	"-phase"},
						{ Column.FitParameter	,	"EISpar"},
						{ Column.Charge , ToolHandling.ToolHandler.DisplayOptions == ToolHandling.GUIHandler.DisplayOptions.ShowAnalyseTool? "Charge density /cm^2" : "Charge"},
						{ Column.OsPeriod	,	"Time"},
						{ Column.CorrosionResistance, "Resistance"},
						{ Column.CorrosionRate, "Corrosion Rate" },
						{ Column.DtDe	,	"dt/dE"},
						{ Column.DtDeCorrosion, "Corrosion Rate" },
						{ Column.UserCycle	,	"Charge Cycle"},
						{ Column.Analog	,	"An1"},
						{ Column.Analog2	,	"An2"},
						{ Column.Ewe	,	"An"},
						{ Column.Temperature	,	"Temperature"},
						{ Column.Power	,	"Power"},
						{ Column.Energy	,	"Energy"},
						{ Column.EnergyCharge	,	"Energy charge"},
						{ Column.EnergyDischarge	,	"Energy discharge"},
						{ Column.Qc	,	"Capacity charge"},
						{ Column.Qd	,	"Capacity discharge"},
						{ Column.QcG	,	"Capacity charge"},
						{ Column.QdG	,	"Capacity discharge"},
						{ Column.QcV	,	"Capacity charge"},
						{ Column.QdV	,	"Capacity discharge"},
						{ Column.Capacity	,	"Capacity"},
						{ Column.CapacityWeight	,	"CapacityWeight"},
						{ Column.CapacityVolume	,	"CapacityVolume"},
						{ Column.Capacitance	, ToolHandling.ToolHandler.DisplayOptions == ToolHandling.GUIHandler.DisplayOptions.ShowAnalyseTool? "Capacitance /cm^2" : "Capacitance"},
						{ Column.Capacitance2	,	"Capacitance2"},
						{ Column.EnergyEfficiency	,	"Energy efficiency"},
						{ Column.ChargeEfficiency	,	"Charge efficiency"},
						{ Column.OscilIndex	,	"Period"},
						{ Column.OscilCurrent	,	"Current"},
						{ Column.OscilPotential	,	"Potential"},
						{ Column.HarmonicsFrequency	,	"Frequency"},
						{ Column.HarmonicsIabs	,	"Current"},
						{ Column.HarmonicsEabs	,	"Potential"},
						{ Column.DQDE	,	"dQ/dE"},
						{ Column.WorkingElectrodeDevice	,	""}
					};

        /// <summary>
        /// Columns offered to the user, in display order. Each entry pairs a file code with a
        /// Column and a UI name. The pairing here is kept separately from CharToColumnDictonary and
        /// must agree with it.
        /// </summary>
        internal static readonly List<ColumnInfo> ColumnInfoList = new List<ColumnInfo>()
        {
            new ColumnInfo() { Column = Column.Time, DisplayName = "Time", ColumnChar = 't'},
            new ColumnInfo() { Column = Column.Potential, DisplayName = "Potential", ColumnChar = 'E' },
            new ColumnInfo() { Column = Column.Current, DisplayName = "Current", ColumnChar = 'I'},
            new ColumnInfo() { Column = Column.Rs, DisplayName = "Rs", ColumnChar = 'R'},
            new ColumnInfo() { Column = Column.Cs, DisplayName = "Cs", ColumnChar = 'c'},
            new ColumnInfo() { Column = Column.Frequency, DisplayName = "Frequency", ColumnChar = 'f'} ,
            new ColumnInfo() { Column = Column.Z1, DisplayName = "Z1", ColumnChar = '1'} ,
            new ColumnInfo() { Column = Column.Z2, DisplayName = "Z2", ColumnChar = '2'} ,
            new ColumnInfo() { Column = Column.Y1, DisplayName = "Y1", ColumnChar = '5'},
            new ColumnInfo() { Column = Column.Y2, DisplayName = "Y2", ColumnChar = '6'},
            new ColumnInfo() { Column = Column.ZAbs, DisplayName = "|Z|", ColumnChar = 'z'},
            new ColumnInfo() { Column = Column.Phase, DisplayName = "Phase", ColumnChar = 'p'} ,
            new ColumnInfo() { Column = Column.Fdn1, DisplayName = "Fit Value 1", ColumnChar = '3'} ,
            new ColumnInfo() { Column = Column.Fdn2, DisplayName = "Fit Value 2", ColumnChar = '4'},
            new ColumnInfo() { Column = Column.CorrosionResistance, DisplayName = "Resistance", ColumnChar = 'k' },
            new ColumnInfo() { Column = Column.CorrosionRate, DisplayName = "Corrosion Rate", ColumnChar = 'K' },
            new ColumnInfo() { Column = Column.Charge, DisplayName = "Charge", ColumnChar = 'Q' },
            new ColumnInfo() { Column = Column.UserCycle, DisplayName = "UserCycle", ColumnChar = 'x' },
            new ColumnInfo() { Column = Column.Cycle, DisplayName = "Cycle", ColumnChar = 'X' },
            new ColumnInfo() { Column = Column.Analog, DisplayName = "Analog1", ColumnChar = 'A' },
            new ColumnInfo() { Column = Column.Analog2, DisplayName = "Analog2", ColumnChar = 'B' },
            new ColumnInfo() { Column = Column.Temperature, DisplayName = "Temperature", ColumnChar = 'T'},
            new ColumnInfo() { Column = Column.Power, DisplayName = "Power", ColumnChar = 'P' },
            new ColumnInfo() { Column = Column.Energy, DisplayName = "Energy", ColumnChar = 'U' },
            new ColumnInfo() { Column = Column.EnergyCharge, DisplayName = "EnergyCharge", ColumnChar = '>'},
            new ColumnInfo() { Column = Column.EnergyDischarge, DisplayName = "EnergyDischarge", ColumnChar = '<'},
            new ColumnInfo() { Column = Column.Qc, DisplayName = "Capacity Charge", ColumnChar = '('} ,
            new ColumnInfo() { Column = Column.Qd, DisplayName = "Capacity DisCharge", ColumnChar = ')'} ,
            new ColumnInfo() { Column = Column.QcG, DisplayName = "Capacity Charge / Mass", ColumnChar = '{'},
            new ColumnInfo() { Column = Column.QdG, DisplayName = "Capacity DisCharge / Mass", ColumnChar = '}'},
            new ColumnInfo() { Column = Column.QcV, DisplayName = "Capacity Charge / Volume", ColumnChar = '['},
            new ColumnInfo() { Column = Column.QdV, DisplayName = "Capacity DisCharge / Volume", ColumnChar = ']'} ,
            new ColumnInfo() { Column = Column.Capacitance, DisplayName = "Capacitance", ColumnChar = 'C'} ,
            new ColumnInfo() { Column = Column.Capacitance2, DisplayName = "Capacitance (special calculation)", ColumnChar = ';'} ,
            new ColumnInfo() { Column = Column.EnergyEfficiency, DisplayName = "EnergyEfficiency", ColumnChar = 'e'} ,
            new ColumnInfo() { Column = Column.ChargeEfficiency, DisplayName = "ChargeEfficiency", ColumnChar = 'L'} ,
            new ColumnInfo() { Column = Column.OscilIndex, DisplayName = "OscilIndex", ColumnChar = '*'} ,
            new ColumnInfo() { Column = Column.OscilCurrent, DisplayName = "OscilCurrent", ColumnChar = 'O'} ,
            new ColumnInfo() { Column = Column.OscilPotential, DisplayName = "OscilPotential", ColumnChar = 'o'} ,
            new ColumnInfo() { Column = Column.DQDE, DisplayName = "dQ/dE", ColumnChar = 'd'} ,
        };
    }

    /// <summary>
    /// Chooses how a set of plotted columns is drawn, by matching the chosen x, y and z columns
    /// against a fixed list of known combinations.
    /// </summary>
    static class DataTypeConfigs
    {
        /// <summary>
        /// Each entry is an x/y/z triple of Columns with the DataType it selects, and z is
        /// Column.Zero when only x and y matter. Searches use FirstOrDefault, so list order decides
        /// which entry wins. The triples are read from CharToColumnDictonary through its indexer
        /// while DataTypeConfigs initializes, so an entry naming an unmapped code throws on the
        /// first use of this class. For example, 'x', '{', '}' resolves to (UserCycle, QcG, QdG).
        /// </summary>
        static readonly List<DataTypeColumnConfig> dataTypeColumnConfigs = new List<DataTypeColumnConfig>() {
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['E'], y= ColumnConfig.CharToColumnDictonary['I'], z = Column.Zero },
            new DataTypeColumnConfig (){ DataType = DataType.gPoint,x =  ColumnConfig.CharToColumnDictonary['I'], y= ColumnConfig.CharToColumnDictonary['E'], z = Column.Zero },
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['t'], y= ColumnConfig.CharToColumnDictonary['I'], z = Column.Zero },
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['t'], y=  ColumnConfig.CharToColumnDictonary['E'], z = Column.Zero },
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['x'], y= ColumnConfig.CharToColumnDictonary['{'], z = ColumnConfig.CharToColumnDictonary['}']},
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['x'], y=  ColumnConfig.CharToColumnDictonary['('],z =  ColumnConfig.CharToColumnDictonary[')']},
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['x'], y=  ColumnConfig.CharToColumnDictonary['['], z =  ColumnConfig.CharToColumnDictonary[']']},
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['x'], y=  ColumnConfig.CharToColumnDictonary['>'], z =  ColumnConfig.CharToColumnDictonary['<']},
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['x'], y=  ColumnConfig.CharToColumnDictonary['C'], z = Column.Zero },
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['x'], y=  ColumnConfig.CharToColumnDictonary['e'], z = Column.Zero  },
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['x'], y=  ColumnConfig.CharToColumnDictonary['L'], z = Column.Zero  },
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['E'], y=  ColumnConfig.CharToColumnDictonary['d'], z = Column.Zero  },

            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['t'], y=  ColumnConfig.CharToColumnDictonary['I'], z = ColumnConfig.CharToColumnDictonary['E']},
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['t'], y=  ColumnConfig.CharToColumnDictonary['Q'], z = ColumnConfig.CharToColumnDictonary['E']},
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['t'], y=  ColumnConfig.CharToColumnDictonary['E'], z = ColumnConfig.CharToColumnDictonary['A']},
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['t'], y=  ColumnConfig.CharToColumnDictonary['E'], z = ColumnConfig.CharToColumnDictonary['B']},
            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['t'], y=  ColumnConfig.CharToColumnDictonary['E'], z = ColumnConfig.CharToColumnDictonary['P']},

            new DataTypeColumnConfig (){ DataType = DataType.gPoint, x =  ColumnConfig.CharToColumnDictonary['t'], y=  ColumnConfig.CharToColumnDictonary['R'], z = ColumnConfig.CharToColumnDictonary['c']},

            new DataTypeColumnConfig (){ DataType = DataType.gEIS, x = ColumnConfig.CharToColumnDictonary['f'], y= ColumnConfig.CharToColumnDictonary['1'], z = ColumnConfig.CharToColumnDictonary['2']},
            new DataTypeColumnConfig (){DataType = DataType.gEISFit, x = ColumnConfig.CharToColumnDictonary['f'], y= ColumnConfig.CharToColumnDictonary['3'], z =ColumnConfig.CharToColumnDictonary['4']},
            new DataTypeColumnConfig (){ DataType = DataType.gOsc, x =  ColumnConfig.CharToColumnDictonary['*'], y= ColumnConfig.CharToColumnDictonary['O'], z = ColumnConfig.CharToColumnDictonary['o']},
            new DataTypeColumnConfig (){DataType = DataType.gEISFitPar, x = ColumnConfig.CharToColumnDictonary['x'], y= ColumnConfig.CharToColumnDictonary['F'], z = Column.Zero },
              new DataTypeColumnConfig (){DataType = DataType.gPoint, x = ColumnConfig.CharToColumnDictonary['t'], y= ColumnConfig.CharToColumnDictonary['R'], z = ColumnConfig.CharToColumnDictonary['K']},
        };



        /// <summary>
        /// The four technique names for which GetImpedanceDrawCase returns true. Keys use the
        /// default string comparer, so matching is exact and case-sensitive: "Constant E" matches,
        /// but "constant e" does not.
        /// </summary>
        private static readonly Dictionary<string, bool> ImpedanceSplitCase = new Dictionary<string, bool>()
{
    {"PotentialScan", true}, {"Constant E", true}, { "Constant I", true }, { "CurrentScan", true }

};

        /// <summary>
        /// Works in two passes over dataTypeColumnConfigs. The first needs all three columns to
        /// match; the second, used only when the first gives gError, ignores the requested z and
        /// looks for an x/y entry stored with z = Column.Zero. Trace: (Frequency, Z1, Z2) matches
        /// exactly and gives gEIS. (Time, Potential, Temperature) has no exact entry, but the
        /// second pass finds (Time, Potential, Zero) and gives gPoint. (Frequency, Z1, Phase) fails
        /// both passes, because the gEIS entry stores z = Z2 rather than Zero, so it falls to the
        /// gPoint default.
        /// </summary>
        internal static DataType GetDataType(Column x, Column y, Column z)
        {

            //match all 3
            DataType dataType = dataTypeColumnConfigs.FirstOrDefault((dtcc) => dtcc.x == x && dtcc.y == y && dtcc.z == z).DataType;

            //match two, non exact z, will return point
            if (dataType == DataType.gError)
            {
                // Passing Column.Zero as z makes this second pass repeat the first exactly, so
                // such a call can only end in the gPoint default when the first pass found
                // nothing.
                dataType = dataTypeColumnConfigs.FirstOrDefault((dtcc) => dtcc.x == x && dtcc.y == y && dtcc.z == Column.Zero).DataType;
                // gError here means neither pass found a matching entry.
                if (dataType == DataType.gError)
                {
                    // Default for any unknown combination, so the method never returns gError from
                    // the fallback.
                    dataType = DataType.gPoint;
                }
            }
            // The result is gError only when a matched entry itself has DataType gError; the listed
            // entries all have a set type.
            return dataType;
        }

        /// <summary>
        /// Returns true only when the technique name is one of the keys in ImpedanceSplitCase and
        /// its stored value is true. Any other name, including the empty string, gives false.
        /// </summary>
        internal static bool GetImpedanceDrawCase(string technique)
        {
            // The && short-circuits, so the indexer runs only after ContainsKey has succeeded and
            // an unknown name cannot throw KeyNotFoundException. A null technique still throws
            // ArgumentNullException from ContainsKey.
            return ImpedanceSplitCase.ContainsKey(technique) && ImpedanceSplitCase[technique];
        }
    }
}
