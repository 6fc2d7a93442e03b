using static CyvaLix.Database;
using RalvaBex.DataTypes.QueryTypes;
using RalvaBex.DropDownHandler;

namespace RalvaBex
{
    /// <summary>
    /// What one view asks to plot: the axis columns, the data part, the range texts of the
    /// dropdowns and the options around them. A class, so a query kept in a QueryState sees later
    /// changes (e.g. to Selection). OscSelection and AnalogChannelSelection stay null when the view
    /// has no such box.
    /// </summary>
    public class Query
    {
        public Column X { get; set; }
        public Column Y { get; set; }
        public Column Z { get; set; }
        public DataPart Dpart { get; set; }
        public int Dselect { get; set; }
        public int Dcycle { get; set; }
        public string CycleSelection { get; set; }
        public string TaskSelection { get; set; }
        public string ChannelSelection { get; set; }
        public string ParSelection { get; set; }
        public string OscSelection { get; set; }
        public string AnalogChannelSelection { get; set; }
        public int View { get; set; }
        public DropdownProjection DropdownProjection { get; set; }
        public DataType DataType { get; set; }
        public bool DataSet { get; set; }
        public QuerySelection Selection { get; set; }
        public bool SkipY2 { get; set; }
        public bool SigViewEnabled { get; set; }
        /// <summary>
        /// The points came from the reduced point_small table.
        /// </summary>
        public bool BigQuery { get; set; }
        /// <summary>
        /// Export query: never read the reduced set.
        /// </summary>
        public bool OutputQuery { get; set; }
        public double TransformA { get; set; }
        public double TransformB { get; set; }
        public double TransformC { get; set; }
        public TransformType TransformType { get; set; }
        public ImpedancePlotType ImpedancePlotType { get; set; }
        public bool UseVolume { get; set; }
        public double Volume { get; set; }
        public bool UseMass { get; set; }
        public double Mass { get; set; }

        public Query(Column x, Column y, Column z, DataPart dPart, int dSelect, int dCycle, string cycleSelection, string taskSelection, string channelSelection, int view, string parSelection, DropdownProjection dropdownProjection)
        {
            X = x;
            Y = y;
            Z = z;
            Dpart = dPart;
            Dselect = dSelect;
            Dcycle = dCycle;
            CycleSelection = cycleSelection;
            TaskSelection = taskSelection;
            ChannelSelection = channelSelection;
            View = view;
            ParSelection = parSelection;
            DropdownProjection = dropdownProjection;
        }

        /// <summary>
        /// Copies every member, the Selection included.
        /// </summary>
        public Query(Query other)
        {
            X = other.X;
            Y = other.Y;
            Z = other.Z;
            Dpart = other.Dpart;
            Dselect = other.Dselect;
            Dcycle = other.Dcycle;
            CycleSelection = other.CycleSelection;
            TaskSelection = other.TaskSelection;
            ChannelSelection = other.ChannelSelection;
            ParSelection = other.ParSelection;
            OscSelection = other.OscSelection;
            AnalogChannelSelection = other.AnalogChannelSelection;
            View = other.View;
            DropdownProjection = other.DropdownProjection;
            DataType = other.DataType;
            DataSet = other.DataSet;
            Selection = other.Selection;
            SkipY2 = other.SkipY2;
            SigViewEnabled = other.SigViewEnabled;
            BigQuery = other.BigQuery;
            OutputQuery = other.OutputQuery;
            TransformA = other.TransformA;
            TransformB = other.TransformB;
            TransformC = other.TransformC;
            TransformType = other.TransformType;
            ImpedancePlotType = other.ImpedancePlotType;
            UseVolume = other.UseVolume;
            Volume = other.Volume;
            UseMass = other.UseMass;
            Mass = other.Mass;
        }
    }
}
