/*
 * Declares data shapes nested in the partial static Database class, with no behavior.
 * SignalViewData is a flat struct of values for one point row, and its fields mirror many pointfra
 * entries in ColumnTable. StringCallBack is a single-string callback delegate. TaskDistribution
 * groups counters with integer-keyed dictionaries of task id lists and ImpedanceBreakdown lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Data.SQLite;
using System.Collections.Concurrent;

namespace CyvaLix
{
    public static partial class Database
    {
        #region structs, classes, delegates

        /// <summary>
        /// A struct, so assignment copies every field. A default instance has zeros and null
        /// strings.
        /// </summary>
        public struct SignalViewData
        {
            public UInt32 PointID;
            public double Frequency;
            public double Cr;
            public double Status;
            public double GainX;
            public double GainY;
            public double Config2;
            public double LastEDC;
            public double LastIDC;
            public double Ocp;
            public double Date1;
            public double Date2;
            public double BCR;
            public double Z1;
            public double Z2;
            public double F15;
            public double F16;
            public double CosX;
            public double SinX;
            public double CosY;
            public double SinY;
            public double Duration;
            public double F22;
            public double F23;
            public double Cos3x;
            public double Sin3x;
            public double Cos3y;
            public double Sin3y;
            public double Data1;
            public double Data2;
            public double FraQuality;
            public double Ohr;
            public double Dummy;
            public double Phase;
            public double Zabs;
            public string Date;
            public string CrString;
            public string StatusString;
        }

        /// <summary>
        /// Takes one string and returns nothing.
        /// </summary>
        public delegate void StringCallBack(string s);

        #endregion

        #region dataRelated

        /// <summary>
        /// The dictionary fields are references. default(TaskDistribution) leaves them null, and a
        /// copy of the struct still shares the same dictionaries with the original.
        /// </summary>
        public struct TaskDistribution
        {
            public int StatusToken;
            public int Cycles;
            public int TotalTasks;
            public Dictionary<int, List<int>> TasksPerCycleDistribution;
            public Dictionary<int, List<int>> ChargeTasksPerCycle;
            public Dictionary<int, List<int>> DisChargeTasksPerCycle;
            public Dictionary<int, List<ImpedanceBreakdown>> ImpedanceDistribution;
            public Dictionary<int, List<ImpedanceBreakdown>> ImpedanceBreakdown;
        }
        #endregion
    }
}
