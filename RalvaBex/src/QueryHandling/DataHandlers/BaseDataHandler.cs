/*
 * Reads per-measurement battery data (active mass and density) from the ".calc" companion of a
 * measurement's ".idf" file and caches it, and builds SQL column expressions that scale charge by
 * that mass or by mass/density. GetBatteryData fills the batteryData cache on a miss through
 * QueryBatteryData, so GetMass, GetDensity and GetSQLColumn all read the same cached pair.
 * FillBatteryDataTable writes the batterydata table that QueryBatteryData later reads, converting
 * BCcontrol method parameters by their unit codes. The remaining members map column and
 * data-meaning enums to storage columns and axis letters, and GetData returns false here so that
 * derived handlers can override it.
 */
using RalvaBex.Configs;
using RalvaBex.Handlers;
using CyvaLix;
using static CyvaLix.Database;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;

using static RalvaBex.DatabaseHandler;

namespace RalvaBex.QueryHandling.DataHandlers
{
    internal class BaseDataHandler
    {
        /// <summary>
        /// Gives access to PlotWindowHandler, which answers the mass and volume flags and receives
        /// the mass and density settings pushed by GetBatteryData.
        /// </summary>
        protected ProcessHandler ProcessHandler;

        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keyed by file path and measurement id. Entries are only added, never removed or
        /// refreshed here, so a pair cached as (0, 0) before FillBatteryDataTable has run stays (0,
        /// 0) for the life of this handler.
        /// </summary>
        protected Dictionary<(string file, int id), (double mass, double density)> batteryData = new Dictionary<(string file, int id), (double mass, double density)>();

        public BaseDataHandler(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
        }

        /// <summary>
        /// The base version reads nothing and returns false.
        /// </summary>
        internal virtual bool GetData(SelectedDatabase db, Query query, DataTypes.QueryTypes.QuerySelection selection, (DataStorage data, DataLUT lut) data)
        {
            return false;
        }

        /// <summary>
        /// CreateLUT must run before GetIDList, because the id list is taken from the lookup table
        /// that CreateLUT populates from the database.
        /// </summary>
        protected List<int> GetIDList(SelectedDatabase db, Query query, (DataStorage storage, DataLUT lut) data)
        {
            // Populate LUT of part id's and experiment numbers
            data.lut.CreateLUT(db);
            // Extract list of id's (prefiltered by user)
            return data.lut.GetIDList(query);
        }

        /// <summary>
        /// Both sides are compared with upper(), so "BatteryData" matches "batterydata". It returns
        /// false both when the table is absent and when the query throws, which is only logged, so
        /// callers cannot tell the two apart.
        /// </summary>
        protected bool CheckTableExistance(SQLiteConnection conn, string tableName)
        {
            bool ret = false;
            try
            {
                string checktaleQuery = "SELECT name FROM sqlite_master WHERE type = 'table' AND upper(name) = upper(@tableName)";
                using (var counter = new SQLiteCommand(checktaleQuery, conn))
                {
                    counter.Parameters.AddWithValue("@tableName", tableName);
                    using (var counterData = counter.ExecuteReader())
                        ret = counterData.HasRows;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, "Exception in ExistsTable looking for table " + tableName);
            }
            return ret;
        }

        /// <summary>
        /// Passes skipSetting true, so reading the mass never pushes values into the plot window;
        /// on a cache miss it still opens the calc file.
        /// </summary>
        public double GetMass(int view, SelectedDatabase db)
        {
            return GetBatteryData(view, db, true).mass;
        }

        public double GetDensity(int view, SelectedDatabase db)
        {
            return GetBatteryData(view, db, true).density;
        }

        public bool MassEnabled(int view)
        {
            return ProcessHandler.PlotWindowHandler.MassEnabled(view);
        }

        public bool VolEnabled(int view)
        {
            return ProcessHandler.PlotWindowHandler.VolEnabled(view);
        }

        /// <summary>
        /// On a cache miss it loads the pair first. Only when db.Number is 1 and skipSetting is
        /// false does it push density as the volume setting and mass as the mass setting for this
        /// view; other databases just return the cached pair.
        /// </summary>
        protected (double mass, double density) GetBatteryData(int view, SelectedDatabase db, bool skipSetting = false)
        {
            if (!batteryData.ContainsKey((db.File, db.MeasurementID)))
            {
                QueryBatteryData(db);
            }

            if (db.Number == 1 && !skipSetting)
            {
                ProcessHandler.PlotWindowHandler.SetVolSet(view, batteryData[(db.File, db.MeasurementID)].density);
                ProcessHandler.PlotWindowHandler.SetMassSet(view, batteryData[(db.File, db.MeasurementID)].mass);
            }

            return batteryData[(db.File, db.MeasurementID)];
        }

        /// <summary>
        /// Must only be called on a cache miss, as GetBatteryData does, because the Add at the end
        /// throws if the key is already present.
        /// </summary>
        protected void QueryBatteryData(SelectedDatabase db)
        {
            double mass = 0;
            double density = 0;

            try
            {
                // string.Replace swaps every ".idf" in the path, not only the extension.
                SQLiteConnection conn = OpenDB(db.File.Replace(".idf", ".calc"));

                if (CheckTableExistance(conn, "batterydata"))
                {
                    string massAndDensityQuery = $"SELECT activemass, density FROM batterydata WHERE measurement_id = {db.MeasurementID}";

                    RunQueryReader(conn, massAndDensityQuery, delegate (SQLiteDataReader reader)
                    {
                        // Only the first row is used; if no row matches, mass and density stay 0.
                        if (reader.Read())
                        {
                            mass = reader.GetDouble(0);
                            density = reader.GetDouble(1);
                        }
                    });
                }

                CloseDB(conn);
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Exception in Opening Calc Database");
            }

            // The Add sits outside the try, so after any failure (0, 0) is cached and later calls
            // do not query again.
            batteryData.Add((db.File, db.MeasurementID), (mass, density));
        }

        /// <summary>
        /// Returns SQL expression text for the column. Charge columns are divided by 3600, and the
        /// per-mass and per-volume forms embed the cached mass and density as literals.
        /// FormattableString.Invariant keeps the decimal point, so a mass of 0.5 gives
        /// "IFNULL((IFNULL(Qc,0)/3600)/0.5,0)" and never "0,5" under a comma culture. With mass 0.5
        /// and density 2.5, QcV divides by (0.5/2.5) = 0.2. A mass of 0 makes SQLite divide by
        /// zero, which yields NULL, and the outer IFNULL then turns it into 0.
        /// </summary>
        protected string GetSQLColumn(Database.Column column, SelectedDatabase db, int view)
        {
            switch (column)
            {
                case Database.Column.EnergyCharge:
                    return "Uc";
                case Database.Column.EnergyDischarge:
                    return "Ud";
                case Database.Column.Capacitance:
                    return "IFNULL(Cd,0)";
                case Database.Column.Capacitance2:
                    // A NULL Ec is replaced by 1 before dividing, so rows without Ec yield the
                    // bare Qc value.
                    return "IFNULL(IFNULL(Qc,0)/IFNULL(Ec,1),0)";
                case Database.Column.Qc:
                    return "IFNULL(Qc,0)/3600";
                case Database.Column.Qd:
                    return "IFNULL(Qd,0)/3600";
                case Database.Column.QcG:
                    return FormattableString.Invariant($"IFNULL((IFNULL(Qc,0)/3600)/{GetMass(view, db)},0)");
                case Database.Column.QdG:
                    return FormattableString.Invariant($"IFNULL((IFNULL(Qd,0)/3600)/{GetMass(view, db)},0)");
                case Database.Column.QcV:
                    return FormattableString.Invariant($"IFNULL((IFNULL(Qc,0)/3600)/({GetMass(view, db)}/{GetDensity(view, db)}),0)");
                case Database.Column.QdV:
                    return FormattableString.Invariant($"IFNULL((IFNULL(Qd,0)/3600)/({GetMass(view, db)}/{GetDensity(view, db)}),0)");
                case Database.Column.EnergyEfficiency:
                    return "IFNULL(ABS(Ud/Uc*100),0)";
                case Database.Column.ChargeEfficiency:
                    return "IFNULL(Qd/Qc*100,0)";
                // Any column not listed, UserCycle included, becomes the constant expression "0".
                default:
                    return "0";
            }
        }

        /// <summary>
        /// Maps a database column to its storage column. UserCycle has a mapping here but falls to
        /// "0" in GetSQLColumn; unlisted columns give Undefined.
        /// </summary>
        protected DataColumn GetDataColumn(Database.Column column)
        {
            switch (column)
            {
                case Database.Column.EnergyCharge:
                    return DataColumn.Uc;
                case Database.Column.EnergyDischarge:
                    return DataColumn.Ud;
                case Database.Column.Capacitance:
                    return DataColumn.Cd;
                case Database.Column.Capacitance2:
                    return DataColumn.Cd2;
                case Database.Column.Qc:
                    return DataColumn.Qc;
                case Database.Column.Qd:
                    return DataColumn.Qd;
                case Database.Column.QcG:
                    return DataColumn.QcG;
                case Database.Column.QdG:
                    return DataColumn.QdG;
                case Database.Column.QcV:
                    return DataColumn.QcV;
                case Database.Column.QdV:
                    return DataColumn.QdV;
                case Database.Column.UserCycle:
                    return DataColumn.UserCycle;
                case Database.Column.EnergyEfficiency:
                    return DataColumn.EnergyEfficiency;
                case Database.Column.ChargeEfficiency:
                    return DataColumn.ChargeEfficiency;
                default:
                    return DataColumn.Undefined;
            }
        }

        /// <summary>
        /// Picks the storage axis that holds E for a data meaning. Only XYZ_T_Im_Em puts it on Z,
        /// three meanings put it on Y, and everything else uses X.
        /// </summary>
        public DataColumn GetE(Database.DataMeaningType datameaning)
        {
            switch (datameaning)
            {
                case Database.DataMeaningType.XYZ_T_Im_Em:
                    return DataColumn.Z;
                case Database.DataMeaningType.XYZ_Ia_Em_Im:
                case Database.DataMeaningType.XYZ_T_Em_Im:
                case Database.DataMeaningType.XYZ_T_Em:
                    return DataColumn.Y;
                default:
                    return DataColumn.X;
            }
        }

        /// <summary>
        /// Picks the storage axis that holds I. XYZ_Ia_Em_Im is listed explicitly but gives X, the
        /// same as the default.
        /// </summary>
        public DataColumn GetI(Database.DataMeaningType datameaning)
        {
            switch (datameaning)
            {
                case Database.DataMeaningType.XYZ_Ea_Im_Em:
                case Database.DataMeaningType.XYZ_T_Im_Em:
                case Database.DataMeaningType.XYZ_Ea_Im_I2m:
                case Database.DataMeaningType.XYZ_T_Im_I2m:
                case Database.DataMeaningType.XYZ_Ea_Iac:
                case Database.DataMeaningType.XYZ_Ea_Im:
                    return DataColumn.Y;
                case Database.DataMeaningType.XYZ_Ia_Em_Im:
                    return DataColumn.X;
                case Database.DataMeaningType.XYZ_T_Em_Im:
                    return DataColumn.Z;
                default:
                    return DataColumn.X;
            }
        }

        /// <summary>
        /// Z and every other value, Undefined included, map to "z".
        /// </summary>
        public string DataColumnToString(DataColumn column)
        {
            switch (column)
            {
                case DataColumn.X:
                    return "x";
                case DataColumn.Y:
                    return "y";
                case DataColumn.Z:
                default:
                    return "z";
            }
        }

        private string GetMethodParam(SQLiteConnection connection, int measurementId, string param)
        {
            string value = "";
            try
            {
                using (var MpartTableMethod = new SQLiteCommand("SELECT v FROM method WHERE k=@k AND measurement_id=@mi", connection))
                {
                    MpartTableMethod.Parameters.AddWithValue("@k", param);
                    MpartTableMethod.Parameters.AddWithValue("@mi", measurementId);
                    var val = MpartTableMethod.ExecuteScalar();
                    if (val != null && val != DBNull.Value)
                    {
                        value = Convert.ToString(val);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, "GetMethodParam exception");
            }
            return value;
        }

        protected bool FillBatteryDataTable(SelectedDatabase db, bool reset = false)
        {
            bool done = false;

            try
            {
                bool check = false;
                if (!reset)
                {
                    int numbatterydata = 0;
                    string batterydataTableCount = $"SELECT count(*) FROM batterydata WHERE measurement_id={db.MeasurementID}";

                    // The count is read from the .calc file, while the BCcontrol count below is
                    // read from the .idf file.
                    object batterydataCount = RunQuery(db.File.Replace(".idf", ".calc"), batterydataTableCount);
                    if (batterydataCount != null && batterydataCount != DBNull.Value)
                    {
                        numbatterydata = Convert.ToInt32(batterydataCount);
                    }

                    if (numbatterydata > 0)
                    {
                        check = true;
                    }
                }

                if (!check)
                {
                    double activemass = 0;
                    double density = 0;
                    double area = 0;
                    double crate = 0;

                    bool hasBCcontrol = false;
                    int numBCcontrol = 0;

                    string BCcontrolCount = $"SELECT count(*) FROM method WHERE k='BCcontrol' AND measurement_id={db.MeasurementID}";

                    object BCcontrolDataCount = RunQuery(db.File, BCcontrolCount);
                    if (BCcontrolDataCount != null && BCcontrolDataCount != DBNull.Value)
                    {
                        numBCcontrol = Convert.ToInt32(BCcontrolDataCount);
                    }

                    if (numBCcontrol > 0)
                    {
                        hasBCcontrol = true;
                    }

                    // Without BCcontrol rows all four values stay 0 and are still written.
                    if (hasBCcontrol)
                    {
                        SQLiteConnection conn = OpenDB(db.File);

                        string activemassunit = GetMethodParam(conn, db.MeasurementID, "BCcontrol.ActiveMassUnit");
                        activemass = Convert.ToDouble(GetMethodParam(conn, db.MeasurementID, "BCcontrol.ActiveMass"), CultureInfo.InvariantCulture);
                        // Unit code "2" divides by 1000, "0" multiplies by 1000, and "1" or any
                        // other code leaves the value as is. For example, ActiveMass "500" with
                        // unit "2" becomes 0.5.
                        switch (activemassunit)
                        {
                            case "2":
                                activemass /= 1000;
                                break;
                            case "0":
                                activemass *= 1000;
                                break;
                            case "1":
                            default:
                                break;
                        }

                        string densityunit = GetMethodParam(conn, db.MeasurementID, "BCcontrol.DensityUnit");
                        density = Convert.ToDouble(GetMethodParam(conn, db.MeasurementID, "BCcontrol.Density"), CultureInfo.InvariantCulture);
                        // Density code "0" multiplies by 1e6, so 1.2 becomes 1200000, while code
                        // "2" divides by 1000.
                        switch (densityunit)
                        {
                            case "2":
                                density /= 1000;
                                break;
                            case "0":
                                density *= 1e6;
                                break;
                            case "1":
                            default:
                                break;
                        }

                        string areaunit = GetMethodParam(conn, db.MeasurementID, "BCcontrol.AreaUnit");
                        area = Convert.ToDouble(GetMethodParam(conn, db.MeasurementID, "BCcontrol.Area"), CultureInfo.InvariantCulture);
                        // Area code "2" divides by 100 and "0" multiplies by 10000, so 3 becomes
                        // 30000.
                        switch (areaunit)
                        {
                            case "2":
                                area /= 100;
                                break;
                            case "0":
                                area *= 10000;
                                break;
                            case "1":
                            default:
                                break;
                        }

                        string crateunit = GetMethodParam(conn, db.MeasurementID, "BCcontrol.CrateUnit");
                        crate = Convert.ToDouble(GetMethodParam(conn, db.MeasurementID, "BCcontrol.Crate"), CultureInfo.InvariantCulture);
                        // Codes "3" and "0" both divide by 3600, so 7200 becomes 2, while code "2"
                        // divides by 1000.
                        switch (crateunit)
                        {
                            case "3":
                                crate /= 3600;
                                break;
                            case "2":
                                crate /= 1000;
                                break;
                            case "0":
                                crate /= 3600;
                                break;
                            case "1":
                            default:
                                break;
                        }

                        CloseDB(conn);
                    }

                    SQLiteConnection writeConn = OpenDB(db.File.Replace(".idf", ".calc"));

                    string query = "";

                    // The UPDATE changes zero rows when no row exists yet, and then done stays
                    // false.
                    if (reset)
                    {
                        query = "UPDATE batterydata SET activemass=@m,density=@d,area=@a,crate=@c WHERE measurement_id=@mi";
                    }
                    else
                    {
                        // INSERT OR IGNORE changes zero rows when the insert is ignored, which
                        // also leaves done false.
                        query = "INSERT OR IGNORE INTO batterydata (measurement_id,activemass,density,area,crate) VALUES (@mi,@m,@d,@a,@c)";
                    }

                    using (SQLiteCommand batterydataWriterMassUpdate = new SQLiteCommand(query, writeConn))
                    {
                        batterydataWriterMassUpdate.Parameters.Add("@mi", DbType.Int32).Value = db.MeasurementID;
                        batterydataWriterMassUpdate.Parameters.Add("@m", DbType.Double).Value = activemass;
                        batterydataWriterMassUpdate.Parameters.Add("@d", DbType.Double).Value = density;
                        batterydataWriterMassUpdate.Parameters.Add("@a", DbType.Double).Value = area;
                        batterydataWriterMassUpdate.Parameters.Add("@c", DbType.Double).Value = crate;

                        // Success means exactly one row changed.
                        if(batterydataWriterMassUpdate.ExecuteNonQuery() == 1)
                        {
                            done = true;
                        }
                    }
                    CloseDB(writeConn);
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Exception in FillBatteryDataTable");
            }

            return done;
        }
    }
}
