/*
 * Holds in-memory state for a database session. GarteniaDatabaseInfo owns a main and a second
 * SQLite connection, plus two concurrent dictionaries keyed by internal measurement id: one maps
 * to MeasurementData and one to CycliScanData. MeasurementData carries method and technique names,
 * progress counters and a concurrent map of MixedModeStage flags. It turns the method and
 * technique names into numeric ids on every read. CycleData is a plain holder of numeric values
 * and point ids.
 */
using System;
using System.Data.SQLite;
using System.Collections.Concurrent;

namespace CyvaLix
{
    class CycliScanData
    {
        public string Action { get; set; }
        public string Mode { get; set; }
        public string Tech { get; set; }
    }

    /// <summary>
    /// measurement session data 
    /// </summary>
    class MeasurementData
    {
        public string Method { get; set; }
        public string Technique { get; set; }
        public Database.DataMeaningType DataMeaning { get; set; }
        public ExtraDataParts DataParts { get; set; }
        public int NumberOfAnalogInputs { get; set; }
        public bool Finished { get; set; }
        public int LastCalculatedPointID { get; set; }
        public int LastCalculatedHarmonicPointID { get; set; }
        public int LastCalculatedUserCycle { get; set; }
        public bool MultiChannel { get; set; }
        /// <summary>
        /// Parsed on every read. Gives -1 when Method is null or matches no Database.Method name.
        /// Enum.TryParse also accepts numeric text, so "2" yields 2.
        /// </summary>
        public int MethodId
        {
            get
            {
                int Id = -1;
                Database.Method method;
                if (Enum.TryParse(Method, out method))
                {
                    Id = (int)method;
                }
                return Id;
            }
        }

        public int TechniqueId
        {
            get
            {
                int Id = -1;
                // Looked up in Database.TechniqueTable on every read. Gives -1 when Technique is
                // not a key.
                if (Database.TechniqueTable.ContainsKey(Technique))
                {
                    Id = Database.TechniqueTable[Technique].Id;
                }
                return Id;
            }
        }
        /// <summary>
        /// A concurrent map, so stages can be added from several threads. Each MeasurementData
        /// instance starts with its own empty map.
        /// </summary>
        public ConcurrentDictionary<int, MixedModeStage> MixedModeStages = new ConcurrentDictionary<int, MixedModeStage>();
    }

    class MixedModeStage
    {
        // iust do store CA CP 
        public bool EISScanI { get; set; }
        public bool EISScanE { get; set; }
        /// <summary>
        /// Computed rather than stored; true when EISScanE or EISScanI is set.
        /// </summary>
        public bool EISScan { get { return EISScanE || EISScanI; } }
    }




 public   class CycleData
    {
        public double Qc0 { get; set; }
        public double Qd0 { get; set; }
        public double Qc1 { get; set; }
        public double Qd1 { get; set; }
        public double Ec0 { get; set; }
        public double Ed0 { get; set; }
        public double Ec1 { get; set; }
        public double Ed1 { get; set; }
        public double U { get; set; }
        public int Pointid_c0 { get; set; }
        public int Pointid_c1 { get; set; }
        public int Pointid_d0 { get; set; }
        public int Pointid_d1 { get; set; }
    }

    /// <summary>
    /// Over all DB info
    /// </summary>
    class GarteniaDatabaseInfo
    {

        public SQLiteConnection DBConnection { get; set; } // Main DB Connnection
        public SQLiteConnection DBConnectionCalc { get; set; } // secundary DB Connection for calculations

        /// <summary>
        /// Derived from the count of Measurement: two or more entries mean batch, while zero or one
        /// do not.
        /// </summary>
        public bool IsBatch { get { return Measurement.Count > 1; } }

        // Key is intern  measurementid, value MeasurementData
        public ConcurrentDictionary<int, MeasurementData> Measurement = new ConcurrentDictionary<int, MeasurementData>();

        //Key is intern  measurementid, value CycliScanData
        public ConcurrentDictionary<int, CycliScanData> CycliScanTasks = new ConcurrentDictionary<int, CycliScanData>();
    }



}
