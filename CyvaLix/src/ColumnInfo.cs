/*
 * Maps each Database.Column to where its value is read from and how it is labelled. ColumnTable is
 * a fixed lookup of table name, SQL field expression and unit text. GetTable, GetField and the
 * one-argument GetUnitString read it and give an empty string for any column without an entry. For
 * Analog1, Analog2 and Temperature, the connection-taking GetUnitString and
 * GetAnalogLabelFromMethod instead read unit or label text from the measurement's method
 * parameters through Database.GetMethodParam. CalculationColumnTable defines virtual columns
 * computed in code from other columns' values: Y1, Y2, ZAbs and Phase, all from Z1 and Z2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;

namespace CyvaLix
{
    /// <summary>
    /// holds where to get the data from, SQLITE data table (left over from original DB), SQL template strings for SQLITE, Unit text
    /// Implements modularity, to be able to read results directly from Results.db  instead of treating them like separate columns
    /// See SQLInfo class and ColumnTable Dictionary. 
    /// </summary>
    static class ColumnInfo
    {

        /// <summary>
        /// Keyed by column, so listing a column twice makes the static initializer throw and leaves
        /// ColumnInfo unusable. Each entry's strings come back through Table, Field and Unit. Field
        /// text goes into SQL and uses aliases such as p, part, pf, pd, calc, cd, bd, har and af,
        /// so it only resolves in a query that binds those aliases. Temperature and Analog2 both
        /// read An2, the three Capacity columns share IFNULL(p.q, 0)/3600 with different unit text,
        /// and the corrosion columns reuse p.x and p.y. IFNULL turns SQLite's NULL from a missing
        /// value or a division by zero into 0.
        /// </summary>
        readonly static Dictionary<Database.Column, Database.SQLInfo> ColumnTable = new Dictionary<Database.Column, Database.SQLInfo>
            {   
                { Database.Column.Zero,                         new Database.SQLInfo 	                ( ""         , "0"                                     , "" )},
                { Database.Column.Default,                      new Database.SQLInfo 	                ( ""         , "0"                                     , "" )},

                //table point start
                { Database.Column.Time,                         new Database.SQLInfo 	                ( "point"  , "p.t"                                  , "s" )},
                { Database.Column.Potential,                    new Database.SQLInfo 	                ( "point"  , ""                                     , "V" )},
                { Database.Column.Ewe,                          new Database.SQLInfo 	                ( "point"  , ""                                     , "V" )},
                { Database.Column.Current,                      new Database.SQLInfo 	                ( "point"  , ""                                     , "A" )},
                { Database.Column.Current2,                     new Database.SQLInfo 	                ( "point"  , ""                                     , "A" )},
                { Database.Column.Charge,                       new Database.SQLInfo 	                ( "point"  , "p.q"                                  , "C" )},
                { Database.Column.PointID,                      new Database.SQLInfo 	                ( "point"  , "p.point_id"                           , "" )},
                { Database.Column.Analog1,                      new Database.SQLInfo                    ( "analog" , "An1"                                  , "V" )},
                { Database.Column.Analog2,                      new Database.SQLInfo                    ( "analog" , "An2"                                  , "V" )},
                { Database.Column.Temperature,                  new Database.SQLInfo                    ( "analog" , "An2"                                  , "V" )},
                //table point END

                //table measurementpart STANDARD METHODS START (treated as separate columns, no longer used in combination with modularity 
                { Database.Column.MeasurementPartID,            new Database.SQLInfo 	                ( "measurementpart" , "part.measurementpart_id"     , "" )},
                { Database.Column.Cycle,                        new Database.SQLInfo 	                ( "measurementpart" , "part.cycle"                  , "" )},
                { Database.Column.Level,                        new Database.SQLInfo 	                ( "measurementpart" , "part.level"                  , "" )},
                { Database.Column.Tstep,                        new Database.SQLInfo 	                ( "measurementpart" , "part.tstep"                  , "" )},
                { Database.Column.SequenceIndex,                new Database.SQLInfo 	                ( "measurementpart" , "part.sequenceindex"          , "" )},
                { Database.Column.SequenceDepth,                new Database.SQLInfo 	                ( "measurementpart" , "part.sequencedepth"          , "" )},
                { Database.Column.UserCycle,                    new Database.SQLInfo 	                ( "measurementpart" , "part.usercycle"              , "Cycle" )},
                //table measurementpart END

                //table point_expanded START
                { Database.Column.OverloadE,                    new Database.SQLInfo 	                ( "point_expanded_status" , "p.eovl"                     , "" )}, 
                { Database.Column.OverloadI,                    new Database.SQLInfo 	                ( "point_expanded_status" , "p.iovl"                     , "" )},  
                { Database.Column.Ext,                          new Database.SQLInfo 	                ( "point_expanded_status" , "p.ext"                      , "" )}, 
                { Database.Column.Flags,                        new Database.SQLInfo 	                ( "point_expanded_status" , "p.flags"                    , "" )}, 
                { Database.Column.CR,                           new Database.SQLInfo 	                ( "point_expanded_status" , "p.cr"                       , "" )}, 
                { Database.Column.BCR,                          new Database.SQLInfo 	                ( "point_expanded_status" , "p.bcr"                      , "" )}, 
                //table point_expanded END

                //table pointfra start
                { Database.Column.Frequency,                    new Database.SQLInfo 	                ( "pointfra" , "pf.f"                                , "Hz" )},
                { Database.Column.Z1,                           new Database.SQLInfo 	                ( "pointfra" , "pf.z1"                               , "Ohm" )},
                { Database.Column.Z2,                           new Database.SQLInfo 	                ( "pointfra" , "pf.z2"                               , "Ohm" )},
                
                { Database.Column.Y1,                           new Database.SQLInfo 	                ( "pointfra" , ""       , "" )},  //field should not be used, calculation column, see calculation column table
                { Database.Column.Y2,                           new Database.SQLInfo 	                ( "pointfra" , ""       , "" )},  //field should not be used, calculation column, see calculation column table
                { Database.Column.ZAbs,                         new Database.SQLInfo 	                ( "" , ""                                            , "" )}, // field not used, calculation column, see calculation column table
                { Database.Column.Phase,                        new Database.SQLInfo 	                ( "" , ""                                            , "" )}, // field not used, calculation column, see calculation column table
                { Database.Column.DeviceStatus,                 new Database.SQLInfo 	                ( "pointfra" , "pf.devicestatus"                     , "" )}, 
                { Database.Column.GainX,                        new Database.SQLInfo 	                ( "pointfra" , "pf.gainx"                            , "" )}, 
                { Database.Column.GainY,                        new Database.SQLInfo 	                ( "pointfra" , "pf.gainy"                            , "" )}, 
                { Database.Column.Config2,                      new Database.SQLInfo 	                ( "pointfra" , "pf.config2"                          , "" )}, 
                { Database.Column.LastEDC,                      new Database.SQLInfo 	                ( "pointfra" , "pf.lastedc"                          , "" )}, 
                { Database.Column.LastIDC,                      new Database.SQLInfo 	                ( "pointfra" , "pf.lastidc"                          , "" )}, 
                { Database.Column.OCP,                          new Database.SQLInfo 	                ( "pointfra" , "pf.ocp"                              , "" )}, 
                { Database.Column.Date1,                        new Database.SQLInfo 	                ( "pointfra" , "pf.date1"                            , "" )}, 
                { Database.Column.Date2,                        new Database.SQLInfo 	                ( "pointfra" , "pf.date2"                            , "" )},                                            
                { Database.Column.CosX,                         new Database.SQLInfo 	                ( "pointfra" , "pf.cosx"                             , "" )},
                { Database.Column.SinX,                         new Database.SQLInfo 	                ( "pointfra" , "pf.sinx"                             , "" )},
                { Database.Column.CosY,                         new Database.SQLInfo 	                ( "pointfra" , "pf.cosy"                             , "" )},
                { Database.Column.SinY,                         new Database.SQLInfo 	                ( "pointfra" , "pf.siny"                             , "" )},
                { Database.Column.Duration,                     new Database.SQLInfo 	                ( "pointfra" , "pf.duration"                         , "s" )},
                { Database.Column.Cos3x,                        new Database.SQLInfo 	                ( "pointfra" , "pf.cos3x"                            , "" )}, 
                { Database.Column.Sin3x,                        new Database.SQLInfo 	                ( "pointfra" , "pf.sin3x"                            , "" )},
                { Database.Column.Cos3y,                        new Database.SQLInfo 	                ( "pointfra" , "pf.cos3y"                            , "" )}, 
                { Database.Column.Sin3y,                        new Database.SQLInfo 	                ( "pointfra" , "pf.sin3y"                            , "" )},
                { Database.Column.Data1,                        new Database.SQLInfo 	                ( "pointfra" , "pf.data1"                            , "" )},
                { Database.Column.Data2,                        new Database.SQLInfo 	                ( "pointfra" , "pf.data2"                            , "" )},
                { Database.Column.FraQuality,                   new Database.SQLInfo 	                ( "pointfra" , "pf.fraquality"                       , "" )},
                { Database.Column.Ohr,                          new Database.SQLInfo 	                ( "pointfra" , "pf.ohr"                              , "" )}, 
                { Database.Column.Dummy,                        new Database.SQLInfo 	                ( "pointfra" , "pf.dummy"                            , "" )},

                { Database.Column.Rs,                           new Database.SQLInfo 	                ( "pointfra" , "pf.Z1"                                         , "Ohm")},
                { Database.Column.Cs,                           new Database.SQLInfo 	                ( "pointfra" , "-1/(pf.z2*pf.f*6.2831853071795862)"            , "F")},
                //table pointfra END

                //table pointdata start
                { Database.Column.OscilIndex,                   new Database.SQLInfo 	                ( "pointdata" , "((pd.ROWID-1)%32)/31.0"              , "")}, 
                { Database.Column.OscilCurrent,                 new Database.SQLInfo 	                ( "pointdata" , "pd.i"                                , "A")},
                { Database.Column.OscilPotential,               new Database.SQLInfo 	                ( "pointdata" , "pd.e"                                , "V")},
                //table pointdata END
           
                //table calculated start
                { Database.Column.Power,                        new Database.SQLInfo 	                ( "calculated" , "calc.power"                         , "W")},
                { Database.Column.DQDE,                         new Database.SQLInfo 	                ( "calculated" , "calc.dQdE"                          , "dE/dQ")},
                //table calculated END

                //table cycledata start
                { Database.Column.EnergyEfficiency,             new Database.SQLInfo 	                ( "cycledata" , "IFNULL(ABS(Ud/Uc*100),0)"            , "%" )},
                { Database.Column.ChargeEfficiency,             new Database.SQLInfo 	                ( "cycledata" , "IFNULL(Qd/Qc*100,0)"                 , "%" )}, 
                { Database.Column.Energy,                       new Database.SQLInfo 	                ( "cycledata" , "cd.U"                                , "J" )},
                { Database.Column.EnergyCharge,                 new Database.SQLInfo 	                ( "cycledata" , "cd.Uc"                               , "J" )}, // replacement for Uc
                { Database.Column.EnergyDischarge,              new Database.SQLInfo 	                ( "cycledata" , "cd.Ud"                               , "J" )}, // replacement for Ud
                { Database.Column.Capacitance,                  new Database.SQLInfo 	                ( "cycledata" , "IFNULL(cd.Cd,0)"                     , "F" )},
                { Database.Column.Capacitance2,                 new Database.SQLInfo 	                ( "cycledata" , "IFNULL(IFNULL(cd.Qc,0)/IFNULL(cd.Ec,1),0)" , "F" )},// calculated capacitance
                { Database.Column.Qc,                           new Database.SQLInfo 	                ( "cycledata" , "IFNULL(cd.Qc,0)/3600"                , "Ah" )}, // IFNULL to 0 for divide by 0-> NULL 
                { Database.Column.Qd,                           new Database.SQLInfo 	                ( "cycledata" , "IFNULL(cd.Qd,0)/3600" , "Ah" )}, // IFNULL to 0 for divide by 0-> NULL  
                { Database.Column.QcG,                          new Database.SQLInfo 	                ( "cycledata" , "IFNULL((IFNULL(cd.Qc,0)/3600)/bd.activemass,0)" , "C/g" )},// IFNULL to 0 for divide by 0-> NULL             
                { Database.Column.QdG,                          new Database.SQLInfo 	                ( "cycledata" , "IFNULL((IFNULL(cd.Qd,0)/3600)/bd.activemass,0)" , "C/g" )},// IFNULL to 0 for divide by 0-> NULL 
                { Database.Column.QcV,                          new Database.SQLInfo 	                ( "cycledata" , "IFNULL((IFNULL(cd.Qc,0)/3600)/(bd.activemass/bd.density),0)" , "C/cm^3" )},// IFNULL to 0 for divide by 0-> NULL  
                { Database.Column.QdV,                          new Database.SQLInfo 	                ( "cycledata" , "IFNULL((IFNULL(cd.Qd,0)/3600)/(bd.activemass/bd.density),0)" , "C/cm^3" )},// IFNULL to 0 for divide by 0-> NULL  
                { Database.Column.Capacity,                     new Database.SQLInfo 	                ( "point"     , "IFNULL(p.q, 0)/3600"                 , "Ah" )},
                { Database.Column.CapacityWeight,               new Database.SQLInfo 	                ( "point"     , "IFNULL(p.q, 0)/3600"                 , "Ah/g" )},
                { Database.Column.CapacityVolume,               new Database.SQLInfo 	                ( "point"     , "IFNULL(p.q, 0)/3600"                 , "Ah/cm^3" )},
                //table cycledata END

                //table harmonics start
                { Database.Column.HarmonicsHarmonic,            new Database.SQLInfo 	                ( "harmonics" , "har.harmonic"                        , "")}, 
                { Database.Column.HarmonicsFrequency,           new Database.SQLInfo 	                ( "harmonics" , "har.frequency"                       , "Hz")}, 
                { Database.Column.HarmonicsEabs,                new Database.SQLInfo 	                ( "harmonics" , "har.Eabs"                            , "V")}, 
                { Database.Column.HarmonicsIabs,                new Database.SQLInfo 	                ( "harmonics" , "har.Iabs"                            , "I")},
                //table harmonics END

                //table analysis_FitData start
                { Database.Column.AnalysisFitDataId,            new Database.SQLInfo 	                ( "analysis_FitData" , "af.analysis_id"      , "")}, 
                { Database.Column.Fdn1,                         new Database.SQLInfo 	                ( "analysis_FitData" , "af.fdn_1"            , "Ohm")}, 
                { Database.Column.Fdn2,                         new Database.SQLInfo 	                ( "analysis_FitData" , "af.fdn_2"            , "Ohm")},
                { Database.Column.Fdn3,                         new Database.SQLInfo 	                ( "analysis_FitData" , "af.fdn_3"            , "Hz")},
                //table analysis_FitData END

                { Database.Column.FitParameter,                 new Database.SQLInfo 	                ( "analysis_data" , ""       , "")},// Only for databinding in datagridview


                //corrosion monitor tasks, uses columns to correct names in SQL result for calculations (no new column properties)
                { Database.Column.CorrosionTime,                new Database.SQLInfo 	                ( "point" , "p.x"       , "s")}, 
                { Database.Column.CorrosionResistance,          new Database.SQLInfo 	                ( "point" , "p.y"       , "Ohm")}, 
                { Database.Column.CorrosionRate,                new Database.SQLInfo 	                ( "point" , "p.z"       , "Corrosion Rate")},              
                { Database.Column.DtDeCorrosion,                new Database.SQLInfo 	                ( "point" , "p.y"       , "Corrosion Rate")}, 
                { Database.Column.DtDe,                         new Database.SQLInfo 	                ( "point" , "p.x"       , "dt/dE")}, 
            };

        /// <summary>
        /// Gets unit string for Column. If other value pair in ColumnTable is not defined, return ""
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static string GetUnitString(Database.Column column)
        {
            // A column absent from ColumnTable gives an empty string instead of throwing. Here the
            // analog columns always get the fixed "V"; the overload that takes a connection reads
            // their unit from the method parameters. E.g. Cs gives "F" and UserCycle gives
            // "Cycle".
            return ColumnTable.ContainsKey(column) ? ColumnTable[column].Unit : "";

        }

        /// <summary>
        /// Support for variable units like analog i/e
        /// Used by ReadDataHarmonics
        /// </summary>
        /// <param name="column"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static string GetUnitString(Database.Column column, SQLiteConnection conn, Int32 MeasID)
        {
            string Unit;
            // Only Analog1, Analog2 and Temperature consult the method parameters through conn and
            // MeasID. Every other column ignores both and reads ColumnTable, like the one-argument
            // overload.
            switch (column)
            {
                // Analog1 passes its own value, so GetAnalogUnitFromMethod reads the plot flag
                // with index [1].
                case Database.Column.Analog1: //an 1ref
                    Unit = GetAnalogUnitFromMethod(Database.Column.Analog1, conn, MeasID);
                    break;
                // Analog2 falls through to the Temperature branch. Both pass the column on and end
                // up on the same [2] flag, which matches ColumnTable mapping both of them to An2.
                case Database.Column.Analog2: // an2 1
                case Database.Column.Temperature: // an2 2
                    Unit = GetAnalogUnitFromMethod(column, conn, MeasID);
                    break;
                default:
                    // Same lookup as GetUnitString(column): a column missing from ColumnTable
                    // gives an empty string.
                    Unit = ColumnTable.ContainsKey(column) ? ColumnTable[column].Unit : "";
                    break;
            }
            return Unit;
        }

        /// <summary>
        /// Table in DB
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static string GetTable(Database.Column column)
        {
            // Returns the table a column belongs to, e.g. "pointfra" for Z1 and "cycledata" for
            // Qc. Entries under "pointdata" derive their value from the row id. OscilIndex is
            // ((ROWID-1)%32)/31.0, so rowids 1, 32 and 33 give 0, 1.0 and 0.
            return ColumnTable.ContainsKey(column) ? ColumnTable[column].Table : "";

        }

        /// <summary>
        /// Columns field in sql
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static string GetField(Database.Column column)
        {
            // Returns an SQL expression, not always a plain column name. E.g. Qc gives
            // "IFNULL(cd.Qc,0)/3600", so a stored 7200.0 reads as 2.0 and a NULL reads as 0. Cs
            // gives -1/(pf.z2*pf.f*2π), so z2 = -100 and f = 10 give about 1.59e-4. Y1, Y2, ZAbs
            // and Phase have empty fields here; their values are computed through
            // CalculationColumnTable.
            return ColumnTable.ContainsKey(column) ? ColumnTable[column].Field : "";

        }

        /// <summary>
        /// Unit string for TA methods (from method param)
        /// </summary>
        /// <returns></returns>
        private static string GetUnitFromMethod(Database.Column column, SQLiteConnection conn, Int32 MeasID, string MethodParam)
        {
            // Reads the named parameter for measurement MeasID from conn. This method is only
            // reached through GetAnalogUnitFromMethod, which chooses the parameter name.
            string Unit = Database.GetMethodParam(conn, MeasID, MethodParam);
            // An empty parameter value falls back to the unit in ColumnTable. So Analog1 with an
            // empty parameter still reports "V".
            if (Unit.Length == 0) // fall back 
            {
                Unit = ColumnInfo.GetUnitString(column);
            }
            return Unit;
        }

        /// <summary>
        /// Does the same read as GetUnitFromMethod but has no fallback. Whatever GetMethodParam
        /// returns, empty text included, is passed back, and the column argument is not used.
        /// </summary>
        private static string GetLabelFromMethod(Database.Column column, SQLiteConnection conn, Int32 MeasID, string MethodParam)
        {
            string Unit = Database.GetMethodParam(conn, MeasID, MethodParam);
            return Unit;
        }
        /// <summary>
        /// Picks which unit parameter to read in two steps. First it reads the per-input plot flag:
        /// [1] for Analog1, [2] for Analog2 and Temperature. If that flag is true, the unit comes
        /// from AnalogInputYUnit2; otherwise it comes from AnalogInputYUnit. E.g. Analog2 with flag
        /// "True" reads AnalogInputYUnit2, and Analog1 with flag "false" reads AnalogInputYUnit. An
        /// empty result in either case falls back to "V".
        /// </summary>
        private static string GetAnalogUnitFromMethod(Database.Column column, SQLiteConnection conn, Int32 MeasID)
        {
            // This default covers columns the switch doesn't handle; they never read a flag and
            // use the shared unit parameter.
            string UseSeparateUnit = "false";
            // The shared unit parameter, replaced by the AnalogInputYUnit2 name only when the
            // per-input flag is true.
            string idxParam = "Data Options.AnalogInputYUnit";
            switch (column)
            {
                case Database.Column.Analog1:
                    UseSeparateUnit = Database.GetMethodParam(conn, MeasID, "Data Options.AnalogInputData.Plot 2[1]");
                    break;
                case Database.Column.Analog2:
                case Database.Column.Temperature:
                    // Analog2 and Temperature check the same [2] flag, so they always resolve to
                    // the same unit parameter.
                    UseSeparateUnit = Database.GetMethodParam(conn, MeasID, "Data Options.AnalogInputData.Plot 2[2]");
                    break;

            }
            // ToUpper makes the test case-insensitive, so "true" and "True" both match. Any other
            // text, such as "1" or an empty value, keeps the shared parameter.
            if (UseSeparateUnit.ToUpper() == "TRUE")
            {
                idxParam = "Data Options.AnalogInputYUnit2";
            }
            // Hands both the read and the fallback to the ColumnTable unit over to
            // GetUnitFromMethod.
            return GetUnitFromMethod(column, conn, MeasID, idxParam);
        }

         /// <summary>
         /// Chooses the label parameter the same way GetAnalogUnitFromMethod chooses the unit,
         /// using AnalogInputYlabel and AnalogInputYlabel2 in place of the unit names. It returns
         /// the parameter value with no fallback, so an empty label stays empty. It is internal
         /// rather than private, so other types in the assembly can call it.
         /// </summary>
         internal static string GetAnalogLabelFromMethod(Database.Column column, SQLiteConnection conn, Int32 MeasID)
        {
            // Columns other than the three analog ones keep "false" and read the shared label
            // parameter.
            string UseSeparateUnit = "false";
            string idxParam = "Data Options.AnalogInputYlabel";
            switch (column)
            {
                case Database.Column.Analog1:
                    UseSeparateUnit = Database.GetMethodParam(conn, MeasID, "Data Options.AnalogInputData.Plot 2[1]");
                    break;
                case Database.Column.Analog2:
                case Database.Column.Temperature:
                    UseSeparateUnit = Database.GetMethodParam(conn, MeasID, "Data Options.AnalogInputData.Plot 2[2]");
                    break;

            }
            // Only a flag reading true, in any letter case, selects AnalogInputYlabel2.
            if (UseSeparateUnit.ToUpper() == "TRUE")
            {
                idxParam = "Data Options.AnalogInputYlabel2";
            }
             // GetLabelFromMethod returns the parameter as read, without the ColumnTable fallback
             // used for units.
             return GetLabelFromMethod(column, conn, MeasID, idxParam);
        }

        /// <summary>
        /// ColumnInfo for calculation columns. In order to use the modularity, one can define calculation columns 
        /// in this list that acceps column values from several columns in a table rows and returns a single value in a new virtual column
        /// used for Y1 and Y2 (since they are not directly present in tables, but rather derived from Z1 and Z2 columns)
        /// </summary>
        public static readonly Dictionary<Database.Column, CalculationColumnInfo> CalculationColumnTable = new Dictionary<Database.Column, CalculationColumnInfo>
            {                 
                //complex admittances
                { Database.Column.Y1,           new CalculationColumnInfo           {DesitnationColumn  = Database.Column.Y1, 
                                                                                     SourceColums       = new Database.Column[] { Database.Column.Z1, Database.Column.Z2},
                                                                                     Calculation        =  
                                  values => {return values[0] / (Math.Pow(values[0],2) + Math.Pow(values[1],2));}}
                },

                { Database.Column.Y2,           new CalculationColumnInfo           {DesitnationColumn  = Database.Column.Y2, 
                                                                                     SourceColums       = new Database.Column[] { Database.Column.Z1, Database.Column.Z2},
                                                                                     Calculation        =  
                                  values => {return values[1] / (Math.Pow(values[0],2) + Math.Pow(values[1],2));}}
                },
                { Database.Column.ZAbs,   new CalculationColumnInfo                 {DesitnationColumn  = Database.Column.ZAbs, 
                                                                                     SourceColums       = new Database.Column[] { Database.Column.Z1, Database.Column.Z2},
                                                                                     Calculation        =  values => 
                                  {return Math.Sqrt(Math.Pow(values[0],2) + Math.Pow(values[1],2));}}
                },
                { Database.Column.Phase,   new CalculationColumnInfo                {DesitnationColumn  = Database.Column.Phase, 
                                                                                     SourceColums       = new Database.Column[] { Database.Column.Z1, Database.Column.Z2},
                                                                                     Calculation        =  values => 
                                  {
                                      // Values arrive in SourceColums order, so values[0] is Z1
                                      // and values[1] is Z2. The other three entries use the same
                                      // order: Y1 = Z1/(Z1²+Z2²), Y2 = Z2/(Z1²+Z2²) and ZAbs =
                                      // sqrt(Z1²+Z2²). E.g. Z1 = 3, Z2 = 4 gives Y1 0.12, Y2 0.16
                                      // and ZAbs 5. Z1 = Z2 = 0 makes Y1 and Y2 NaN, from 0/0.
                                      // Phase works on this x, y pair.
                                      double x = values[0];
                                      double y = values[1];
                                      double CurPhase = 0.0;
                                      // buffer is the reference angle atan(|y/x|), between 0 and
                                      // π/2, and is only set when x is nonzero. angle collects the
                                      // result in radians.
                                      double buffer = 0.0;
                                      double angle = 0.0;
                                      // Guards the division y/x. When x = 0, the angle is set
                                      // directly from the sign of y.
                                      if(x != 0.0)
                                      {
                                          buffer = Math.Atan(Math.Abs(y/x));
                                      } 
                                      else
                                      {
                                          // Gives ±π/2 by the sign of y; e.g. x = 0, y = -2 gives
                                          // -π/2, which is -90°. When y is also 0 this is 0/0, a
                                          // NaN that the origin check below replaces.
                                          angle = 1.5707963267948966 * y / Math.Abs(y);
                                      }
                                      // Sets 0 or π for points on the x axis, but later steps
                                      // overwrite it. For x > 0 the next block sets -buffer, which
                                      // is -0. For x < 0 the block after it sets buffer - π, so x
                                      // = -1, y = 0 ends at -π.
                                      if(y == 0.0) 
                                      { 
                                          if (x > 0.0) 
                                          { 
                                              angle = 0.0; 
                                          } 
                                          else 
                                          { 
                                              angle = 3.141592653589793; 
                                          }
                                      }
                                      // Right half plane: the angle is +buffer above the axis and
                                      // -buffer on or below it. E.g. x = 1, y = 1 gives π/4.
                                      if(x > 0.0)
                                      { 
                                          if(y>0.0) 
                                          { 
                                              angle = buffer; 
                                          } 
                                          else 
                                          { 
                                              angle = -buffer; 
                                          } 
                                      }
                                      // Left half plane: the angle is π - buffer above the axis
                                      // and buffer - π on or below it. E.g. x = -1, y = 1 gives
                                      // 3π/4, which is 135°, and x = -1, y = -1 gives -135°.
                                      // Across all cases, results run from -180 up to but not
                                      // including 180 degrees.
                                      if(x < 0.0){ if(y>0.0) { angle = 3.141592653589793 - buffer; } else { angle = buffer - 3.141592653589793; } }
                                      // Placed last so it overrides the NaN set for x = 0, y = 0;
                                      // the origin reports 0.
                                      if(x == 0.0 && y == 0.0)
                                      { 
                                          angle = 0.0; 
                                      }

                                    // E.g. x = 1, y = -1 gives -π/4, which becomes -45.
                                    CurPhase = angle * 180.0 / 3.141592653589793;  //Radians to Degrees
                                    
                                    return CurPhase;
                                    }}
                },          
            };
    }
}
