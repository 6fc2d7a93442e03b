/*
 * Reads per-point records from an SQLite measurement database, reached through a hash-keyed
 * connection, and shapes them into display structures and flat XYZ arrays. The metadata readers
 * follow one path: look up the connection, read the '_BoostType' value from the method table, run
 * one query on pointfra or point_expanded_status, then derive phase, magnitude, date text,
 * current-range text and status text through the private helpers near the end. The bulk readers
 * build SELECT text with the point ids formatted in. They either hand it to the shared QueryXYZ,
 * QueryXYZNew or ExecuteScalar helpers, or fill the caller's array in two passes, first over
 * pointfra and then over pointdata. GetKeyMethodParameterNames and the two GetDatabaseVersion
 * overloads stand apart from this path: one returns a fixed parameter list per method and
 * technique id, the other reads the version stored in the metadata table.
 */
#pragma warning disable SYSLIB0011
#pragma warning disable SYSLIB0001
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Data;
using NLog;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System.Numerics;

namespace CyvaLix
{
    public static partial class Database
    {
        private static List<MethodParameterUnit> GetKeyMethodParameterNames(int methodId, int techniqueId)
        {
            logger.ConditionalTrace("> GetKeyMethodParameterNames {0}, {1}", methodId, techniqueId);
            // The title entry goes in first, so callers can rely on index 0 being "Title" whatever
            // the ids are.
            List<MethodParameterUnit> names = new List<MethodParameterUnit>
            {
                new MethodParameterUnit("Title", "", false)
            };

            // Methods 0 and 1 share one block. Inside it, the technique id picks current units (A,
            // A/s) over potential units (V, V/s), and the method id picks start/end over the two
            // vertex names.
            switch (methodId)
            {
                case 0: //Linear scan
                case 1: //Cyclic Scan
                    {
                        // Only technique 3 switches methods 0 and 1 to current-based names. Any
                        // other technique id, including ones not listed anywhere, falls through to
                        // the potential-based names.
                        if (techniqueId == 3) //GCV
                        {
                            if (methodId == 0)
                            {
                                names.Add(new MethodParameterUnit("Iscanrate", "A/s", true));
                                names.Add(new MethodParameterUnit("I start", "A", true));
                                names.Add(new MethodParameterUnit("I end", "A", true));
                                names.Add(new MethodParameterUnit("I step", "A", true));
                            }
                            else
                            {
                                names.Add(new MethodParameterUnit("Iscanrate", "A/s", true));
                                names.Add(new MethodParameterUnit("Ivertex 1", "A", true));
                                names.Add(new MethodParameterUnit("Ivertex 2", "A", true));
                                names.Add(new MethodParameterUnit("I step", "A", true));
                            }
                        }
                        else
                        {
                            if (methodId == 0)
                            {
                                names.Add(new MethodParameterUnit("Scanrate", "V/s", true));
                                names.Add(new MethodParameterUnit("E start", "V", true));
                                names.Add(new MethodParameterUnit("E end", "V", true));
                                names.Add(new MethodParameterUnit("E step", "V", true));
                            }
                            else
                            {
                                names.Add(new MethodParameterUnit("Scanrate", "V/s", true));
                                names.Add(new MethodParameterUnit("Vertex 1", "V", true));
                                names.Add(new MethodParameterUnit("Vertex 2", "V", true));
                                names.Add(new MethodParameterUnit("E step", "V", true));
                            }
                        }
                    }
                    break;
                // "Interval time" is added before the technique switch, so it is present for every
                // technique of this method, even one the switch does not match.
                case 2: //Electrochemical Cell
                    {
                        names.Add(new MethodParameterUnit("Interval time", "s", false));

                        switch (techniqueId)
                        {
                            case 0://Constant E
                                names.Add(new MethodParameterUnit("Levels", "", false));
                                names.Add(new MethodParameterUnit("Cycles", "", false));
                                break;
                            case 1://Constant I
                                names.Add(new MethodParameterUnit("I_levels", "", false));
                                names.Add(new MethodParameterUnit("Cycles", "", false));
                                break;
                            case 2:
                                names.Add(new MethodParameterUnit("Stages", "", false));
                                names.Add(new MethodParameterUnit("Cycles", "", false));
                                break;
                            // Technique 3 adds only one entry after "Interval time", unlike the
                            // other cases here, which add a count and "Cycles".
                            case 3://GCP
                                names.Add(new MethodParameterUnit("Equilibration time", "s", false));
                                break;
                            case 4://Programmable
                                names.Add(new MethodParameterUnit("Tasks", "", false));
                                names.Add(new MethodParameterUnit("Cycles", "", false));
                                break;
                        }
                    }
                    break;
                case 3://Potentiostatic Impedance
                    switch (techniqueId)
                    {
                        case 0://Potentiostatic EIS
                            names.Add(new MethodParameterUnit("Interval time", "s", false));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("Nsamples", "", false));
                            break;
                        case 1://Single Sine
                            names.Add(new MethodParameterUnit("Scanrate", "V/s", true));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("E end", "V", true));
                            names.Add(new MethodParameterUnit("E step", "V", true));
                            break;
                        case 2://FFT
                            names.Add(new MethodParameterUnit("Frequency", "Hz", true));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("E end", "V", true));
                            names.Add(new MethodParameterUnit("E step", "V", true));
                            break;
                        case 3://Scan FSRA
                            names.Add(new MethodParameterUnit("Scanrate", "V/s", true));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("E end", "V", true));
                            names.Add(new MethodParameterUnit("E step", "V", true));
                            names.Add(new MethodParameterUnit("Frequency", "Hz", true));
                            break;
                        case 4://Potentiostatic deposition
                            names.Add(new MethodParameterUnit("Deposition", "s", false));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("E end", "V", true));
                            break;
                        case 5://Potentiostatic impedance
                            names.Add(new MethodParameterUnit("Frequency", "Hz", true));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("Interval time", "s", false));
                            names.Add(new MethodParameterUnit("Run time", "s", false));
                            break;
                        case 6://Potential Pulse
                            names.Add(new MethodParameterUnit("Scanrate", "V/s", true));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("E end", "V", true));
                            names.Add(new MethodParameterUnit("E step", "V", true));
                            names.Add(new MethodParameterUnit("Pulse time", "s", false));
                            break;
                        case 7://Staircase Voltammetry
                            // "Levels" carries the unit V/s here, while method 2 uses the same
                            // name with no unit.
                            names.Add(new MethodParameterUnit("Levels", "V/s", true));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("E end", "V", true));
                            names.Add(new MethodParameterUnit("E step", "V", true));
                            break;
                    }
                    break;
                // Techniques 0 and 2 take the potential-based frequency set. Every other technique
                // id, including unlisted ones, takes the I_Frequencies set with amplitudes in
                // amperes.
                case 4://Galvanostatic Impedance
                    if (techniqueId == 0 || techniqueId == 2) //Galvanostatic EIS or FFT
                    {
                        names.Add(new MethodParameterUnit("Frequencies", "", false));
                        names.Add(new MethodParameterUnit("E start", "V", true));
                        // The bracketed suffixes are kept as part of the parameter name text.
                        names.Add(new MethodParameterUnit("Frequencies.freq[1]", "Hz", true));
                        names.Add(new MethodParameterUnit("Frequencies.freq[N]", "Hz", true));
                        names.Add(new MethodParameterUnit("Frequencies.amp[1]", "V", true));
                    }
                    else
                    {
                        names.Add(new MethodParameterUnit("I_Frequencies", "", false));
                        names.Add(new MethodParameterUnit("I start", "A", true));
                        names.Add(new MethodParameterUnit("I_Frequencies.freq[1]", "Hz", true));
                        names.Add(new MethodParameterUnit("I_Frequencies.freq[N]", "Hz", true));
                        names.Add(new MethodParameterUnit("I_Frequencies.amp[1]", "A", true));
                    }
                    break;
                case 5://Analysis
                    switch (techniqueId)
                    {
                        // Techniques 0 and 4 share a list, and so do techniques 1, 2 and 3,
                        // through case fall-through.
                        case 0://EIS analysis
                        case 4://Galvanostatic impedance analysis
                            names.Add(new MethodParameterUnit("Interval", "s", false));
                            names.Add(new MethodParameterUnit("Run time", "s", false));
                            break;
                        case 1://Single Sine Analysis
                        case 2://FFT Analysis
                        case 3://Scan FSRA
                            names.Add(new MethodParameterUnit("Scanrate", "V/s", true));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("E end", "V", true));
                            names.Add(new MethodParameterUnit("E step", "V", true));
                            break;
                        case 5://Galvanostatic sine analysis
                            names.Add(new MethodParameterUnit("Scanrate", "V/s", true));
                            names.Add(new MethodParameterUnit("Vertex 1", "V", true));
                            names.Add(new MethodParameterUnit("Ivertex", "A", true));
                            names.Add(new MethodParameterUnit("E step", "V", true));
                            break;
                        case 6://Potential pulse Analysis
                            names.Add(new MethodParameterUnit("Repeat interval", "s", false));
                            names.Add(new MethodParameterUnit("E start", "V", true));
                            names.Add(new MethodParameterUnit("E end", "V", true));
                            names.Add(new MethodParameterUnit("E step", "V", true));
                            names.Add(new MethodParameterUnit("Duration", "s", false));
                            break;
                    }
                    break;
                default:
                    logger.ConditionalDebug("Unknown method id {0}", methodId);
                    break;
            }
            logger.ConditionalTrace("< GetKeyMethodParameterNames {0}", names.Count);
            return names;
        }

        /// <summary>
        /// Determines database version; 0 if status invalid, ViScanData v1 and above actually provides the version number
        /// </summary>
        /// <param name="db">sqlite connection</param>
        /// <returns>db version</returns>
        private static int GetDatabaseVersion(SQLiteConnection db)
        {
            // Note: This function/method should never need to account for database version.
            int dbVersion = 5; // Start with V5 to avoid tooling problem in ViScanData where DatabaseVersion is not set.
            // Three outcomes: no matching row keeps the starting value 5; a readable value
            // replaces it; any exception, such as a failed query or text Convert.ToInt32 cannot
            // parse, sets 0 and logs the file name.
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT value FROM metadata where UPPER(key) = UPPER('DatabaseVersion')", db))
                {
                    object res = cmd.ExecuteScalar();
                    // ExecuteScalar returns null when the query yields no row, which is why 5
                    // survives for databases without the key.
                    if (res != null) dbVersion = Convert.ToInt32(res);
                }
            }
            catch (Exception ex)
            {
                dbVersion = 0;
                logger.Error(ex, "Exception db={0}:", db.FileName);
            }
            return dbVersion;
        }

        /// <summary>
        /// Determines database version with a known (managed) SQLite connection
        /// </summary>
        /// <param name="dBHash">connection identifier</param>
        /// <returns>db version</returns>
        private static int GetDatabaseVersion(int dBHash)
        {
            // Note: This function/method should never need to account for database version.
            int dbVersion = 5; // Start with V5 to avoid tooling problem in ViScanData where DatabaseVersion is not set.
            try
            {
                SQLiteConnection dbConnection = GetConnection(dBHash);
                if (dbConnection != null)
                {
                    return GetDatabaseVersion(dbConnection);
                }
            }
            catch (Exception ex)
            {
                dbVersion = 0;
                logger.Error(ex, "Exception db={0}:", dBHash);
            }
            return dbVersion;
        }

        /// <summary>
        /// Fills data[0] in place with the pointfra record of one point and returns true only when
        /// a row was found and fully read. If there is no row, data is left untouched and the
        /// result is false. Any exception, including an empty data array or a failing column read,
        /// is logged and also gives false. The measurementId argument does not take part in the
        /// query.
        /// </summary>
        public static bool GetSignalViewMetadata(int dBHash, int measurementId, uint pointid,
                                          [MarshalAs(UnmanagedType.LPArray), In, Out]
                                          SignalViewData[] data)
        {
            logger.ConditionalTrace("> GetSignalViewMetadata {0}", pointid);
            bool retVal = false;
            try
            {
                // Retrieve metadata of the point
                SQLiteConnection dbConnection = GetConnection(dBHash);
                if (dbConnection != null)
                {
                    // The column order here fixes the reader indexes 0 to 12 used below, so adding
                    // or moving a column means renumbering every GetDouble call.
                    string metadataQuery = string.Format(@"SELECT
pf.f,
pf.cr,
pf.devicestatus,
pf.gainx,
pf.gainy,
pf.config2,
pf.date1,
pf.date2,
pf.z1,
pf.z2,
pf.fraquality,
pf.ohr,
pf.bcr
FROM pointfra pf
WHERE pf.point_id = {0}", pointid);

                    // The boost type shifts how the current-range byte is labelled in
                    // GetCurrentRangeText. A missing '_BoostType' entry counts as 0, meaning no
                    // shift.
                    object res = RunQuery(dbConnection, "SELECT v FROM method WHERE k='_BoostType'");
                    int boosterType = 0;
                    if (res != null) boosterType = Convert.ToInt32(res);
                    using (SQLiteCommand cmd = new SQLiteCommand(metadataQuery, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Only the first row is read; point_id is expected to select at most
                            // one pointfra record.
                            if (reader.Read())
                            {
                                data[0].PointID = pointid;
                                data[0].Frequency = reader.GetDouble(0);
                                data[0].Cr = reader.GetDouble(1);
                                data[0].Status = reader.GetDouble(2);
                                data[0].GainX = reader.GetDouble(3);
                                data[0].GainY = reader.GetDouble(4);
                                data[0].Config2 = reader.GetDouble(5);
                                data[0].Date1 = reader.GetDouble(6);
                                data[0].Date2 = reader.GetDouble(7);
                                data[0].Z1 = reader.GetDouble(8);
                                data[0].Z2 = reader.GetDouble(9);
                                data[0].FraQuality = reader.GetDouble(10);
                                data[0].Ohr = reader.GetDouble(11);
                                data[0].BCR = reader.GetDouble(12);

                                // The value is truncated to an int and shifted right by four bits,
                                // so only the bits above the low nibble remain. For example, a BCR
                                // of 53 (0x35) gives 3.
                                int scanRate = ((int)data[0].BCR) >> 4;
                                // The phase and magnitude treat Z1 and Z2 as the two parts of a
                                // complex value. For Z1 = 3 and Z2 = 4, Zabs is 5 and the phase is
                                // about 53.13 degrees.
                                data[0].Phase = ArgDegrees(data[0].Z1, data[0].Z2);
                                data[0].Zabs = Math.Sqrt(Math.Pow(data[0].Z1, 2) + Math.Pow(data[0].Z2, 2));

                                // Date1 plus a tenth of Date2 is read as an OLE Automation date, a
                                // day count with a fractional part. For example, Date1 = 100 and
                                // Date2 = 5 give 100.5, half a day past day 100, formatted to
                                // seconds.
                                data[0].Date = DateTime.FromOADate(data[0].Date1 + (data[0].Date2 / 10)).ToString("yyyy-MM-dd HH:mm:ss");
                                // The range label is followed by the shifted BCR value in
                                // parentheses. For example, "10mA (3)".
                                data[0].CrString = string.Format("{0} ({1})", GetCurrentRangeText((uint)data[0].Cr, boosterType), scanRate);
                                data[0].StatusString = GetStatusString((int)data[0].Status);
                                retVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetSignalViewMetadata");
            }
            logger.ConditionalTrace("< GetSignalViewMetadata {0}", retVal.ToString());
            return retVal;
        }

        /// <summary>
        /// Passing 0 as the lower bound returns every point of the measurement whose point_id is
        /// above 0.
        /// </summary>
        public static List<SignalViewData> GetAllSignalViewMetadata(int dBHash, int measurementId)
        {
            return GetSignalViewMetadataInner(dBHash, measurementId, 0);
        }

        /// <summary>
        /// Returns only points whose id is strictly greater than from, so a caller can pass the
        /// last id it already holds to fetch newer points.
        /// </summary>
        public static List<SignalViewData> GetSpecificSignalViewMetadata(int dBHash, int measurementId, int from)
        {
            return GetSignalViewMetadataInner(dBHash, measurementId, from);
        }

        /// <summary>
        /// Joins pointfra through point and measurementpart to keep only points of the given
        /// measurement with point_id above from, and builds one SignalViewData per row. It uses the
        /// same derived fields as GetSignalViewMetadata. If an exception occurs partway, the error
        /// is logged and the points read so far are still returned, so a short list does not prove
        /// the end of the data.
        /// </summary>
        public static List<SignalViewData> GetSignalViewMetadataInner(int dBHash, int measurementId, int from)
        {
            logger.ConditionalTrace("> GetSignalViewMetadata {0}");
            List<SignalViewData> data = new List<SignalViewData>();
            try
            {
                // Retrieve metadata of the point
                SQLiteConnection dbConnection = GetConnection(dBHash);
                if (dbConnection != null)
                {
                    // Compared with the single-point query, point_id is column 0 here, so every
                    // other column index is one higher.
                    string metadataQuery = string.Format(@"SELECT pf.point_id,
                                pf.f,
                                pf.cr,
                                pf.devicestatus,
                                pf.gainx,
                                pf.gainy,
                                pf.config2,
                                pf.date1,
                                pf.date2,
                                pf.z1,
                                pf.z2,
                                pf.fraquality,
                                pf.ohr,
                                pf.bcr FROM pointfra as pf
INNER JOIN point ON point.point_id = pf.point_id
INNER JOIN measurementpart mp ON point.measurementpart_id = mp.measurementpart_id WHERE mp.measurement_id = {0} AND point.point_id>{1}", measurementId, from);

                    object res = RunQuery(dbConnection, "SELECT v FROM method WHERE k='_BoostType'");
                    int boosterType = 0;
                    if (res != null) boosterType = Convert.ToInt32(res);
                    using (SQLiteCommand cmd = new SQLiteCommand(metadataQuery, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // These values are read into locals first because they feed both
                                // the stored fields and the derived Phase, Zabs, Date, CrString
                                // and StatusString in the initializer below.
                                double cr = reader.GetDouble(2);
                                double devicestatus = reader.GetDouble(3);
                                double z1 = reader.GetDouble(9);
                                double z2 = reader.GetDouble(10);
                                double date1 = reader.GetDouble(7);
                                double date2 = reader.GetDouble(8);
                                double bcr = reader.GetDouble(13);
                                // Same low-nibble drop as the single-point reader. For example,
                                // 0x35 gives 3.
                                int scanRate = ((int)bcr) >> 4;
                                data.Add(new SignalViewData
                                {
                                    PointID = (uint)reader.GetInt32(0),
                                    Frequency = reader.GetDouble(1),
                                    Cr = cr,
                                    Status = devicestatus,
                                    GainX = reader.GetDouble(4),
                                    GainY = reader.GetDouble(5),
                                    Config2 = reader.GetDouble(6),
                                    Date1 = date1,
                                    Date2 = date2,
                                    Z1 = z1,
                                    Z2 = z2,
                                    FraQuality = reader.GetDouble(11),
                                    Ohr = reader.GetDouble(12),
                                    BCR = bcr,
                                    Phase = ArgDegrees(z1, z2),
                                    Zabs = Math.Sqrt(Math.Pow(z1, 2) + Math.Pow(z2, 2)),
                                    Date = DateTime.FromOADate(date1 + (date2 / 10)).ToString("yyyy-MM-dd HH:mm:ss"),
                                    CrString = string.Format("{0} ({1})", GetCurrentRangeText((uint)cr, boosterType), scanRate),
                                    StatusString = GetStatusString((int)devicestatus)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetSignalViewMetadata");
            }
            logger.ConditionalTrace("< GetSignalViewMetadata {0}", data.ToString());
            return data;
        }

        /// <summary>
        /// Fills data[0] from point_expanded_status for one point, including potential and current
        /// columns chosen by the measurement's data meaning. It returns true only when a row was
        /// read. GetDataMeaning, GetE and GetI run before the try, so a failure in them reaches the
        /// caller instead of giving false.
        /// </summary>
        public static bool GetPointMetadata(int dBHash, int measurementId, uint pointid,
                                          [MarshalAs(UnmanagedType.LPArray), In, Out]
                                          PointMetaData[] data)
        {
            logger.ConditionalTrace("> GetPointMetadata {0}", pointid);
            bool retVal = false;

            DataMeaningType dataMeaningType = GetDataMeaning(dBHash, measurementId);
            // GetE and GetI return column expressions with the "p." prefix. Every "p." is
            // rewritten to "pf." so the expressions refer to the alias used in the query below.
            string Evalue = GetE(dataMeaningType).Replace("p.", "pf.");
            string Ivalue = GetI(dataMeaningType).Replace("p.", "pf.");

            try
            {
                // Retrieve metadata of the point
                SQLiteConnection dbConnection = GetConnection(dBHash);
                if (dbConnection != null)
                {
                    // The expression strings are placed in the select list as columns 8 and 9, and
                    // pointid is placed in the WHERE clause.
                    string metadataQuery = string.Format(@"SELECT
pf.cr,
pf.flags,
pf.bcr,
pf.eovl,
pf.iovl,
pf.t,
pf.ext,
pf.x,
{0},
{1}
FROM point_expanded_status pf
WHERE pf.point_id = {2}", Evalue, Ivalue, pointid);

                    object res = RunQuery(dbConnection, "SELECT v FROM method WHERE k='_BoostType'");
                    int boosterType = 0;
                    if (res != null) boosterType = Convert.ToInt32(res);
                    using (SQLiteCommand cmd = new SQLiteCommand(metadataQuery, dbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                data[0].PointID = pointid;
                                data[0].CR = reader.GetDouble(0);
                                data[0].Flags = reader.GetDouble(1);
                                data[0].BCR = reader.GetDouble(2);
                                // The EOvl, IOvl and Ext columns are read as integers, while the
                                // other columns are read as doubles.
                                data[0].EOvl = reader.GetInt32(3);
                                data[0].IOvl = reader.GetInt32(4);
                                data[0].Time = reader.GetDouble(5);
                                data[0].Ext = reader.GetInt32(6);
                                data[0].X = reader.GetDouble(7);
                                data[0].Potential = reader.GetDouble(8);
                                data[0].Current = reader.GetDouble(9);

                                int scanRate = ((int)data[0].BCR) >> 4;
                                data[0].CrString = string.Format("{0} ({1})", GetCurrentRangeText((uint)data[0].CR, boosterType), scanRate);
                                // The status text here comes from the flags column rather than
                                // from a devicestatus column.
                                data[0].StatusString = GetStatusString((int)data[0].Flags);
                                retVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Exception in GetPointMetadata");
            }

            logger.ConditionalTrace("< GetPointMetadata {0}", retVal.ToString());
            return retVal;
        }

        /// <summary>
        /// Maps the low byte of a current-range code to a label. When the boost type is positive,
        /// the byte is first lowered by one, and the byte cast wraps 0x00 to 0xFF. For example, cr
        /// 0x03 gives "10mA" without boost and "100mA" with boost, and cr 0x00 with boost gives
        /// "100A". Any byte outside 0xFE through 0x0F gives the empty string.
        /// </summary>
        private static string GetCurrentRangeText(uint cr, int boostType)
        {
            string currentRange = "";
            // Only the low eight bits of cr are kept; a cr of 0x103 is treated like 0x03.
            byte tmp = (byte)cr;
            if (boostType > 0) tmp = (byte)(tmp - 1);
            switch (tmp)
            {
                case 0xFE:
                    currentRange = "1000A";
                    break;
                case 0xFF:
                    currentRange = "100A";
                    break;
                case 0x00:
                    currentRange = "10A";
                    break;
                case 0x01:
                    currentRange = "1A";
                    break;
                case 0x02:
                    currentRange = "100mA";
                    break;
                case 0x03:
                    currentRange = "10mA";
                    break;
                case 0x04:
                    currentRange = "1mA";
                    break;
                case 0x05:
                    currentRange = "100uA";
                    break;
                case 0x06:
                    currentRange = "10uA";
                    break;
                case 0x07:
                    currentRange = "1uA";
                    break;
                case 0x08:
                    currentRange = "100nA";
                    break;
                case 0x09:
                    currentRange = "10nA";
                    break;
                case 0x0A:
                    currentRange = "1nA";
                    break;
                case 0x0B:
                    currentRange = "100pA";
                    break;
                case 0x0C:
                    currentRange = "10pA";
                    break;
                case 0x0D:
                    currentRange = "1pA";
                    break;
                case 0x0E:
                    currentRange = "100fA";
                    break;
                case 0x0F:
                    currentRange = "10fA";
                    break;
            }
            return currentRange;
        }

        /// <summary>
        /// Builds the overload text from three bits of the status value. Each set bit appends its
        /// word and a trailing space, so 0x24 gives "Eovl Iovl ". If none of the three bits is set,
        /// the text is "OK", whatever other bits hold.
        /// </summary>
        private static string GetStatusString(int status)
        {
            string statusText = string.Empty;
            if ((status & 0x20) != 0)
            {
                statusText = statusText + "Eovl" + " ";
            }
            if ((status & 0x4) != 0)
            {
                statusText = statusText + "Iovl" + " ";
            }
            if ((status & 0x10) != 0)
            {
                statusText = statusText + "Ext" + " ";
            }
            if (statusText == string.Empty)
            {
                statusText = "OK";
            }
            return statusText;
        }

        /// <summary>
        /// Returns the angle of the point (z1, z2) in degrees, in the range from -180 to 180,
        /// giving the same results as a two-argument arctangent for finite inputs. Worked cases:
        /// (1, 1) gives 45; (-1, -1) gives -135; (0, -2) gives -90; (-1, 0) gives 180; (0, 0) gives
        /// 0.
        /// </summary>
        private static Double ArgDegrees(double z1, double z2)
        {
            double radians = 0.0;
            double rad = 0.0;
            if (z1 != 0)
            {
                // Only the first-quadrant reference angle is found here. The sign checks below
                // place it in the correct quadrant.
                rad = Math.Atan(Math.Abs(z2 / z1));
            }
            else if (z2 != 0)
            {
                // When z1 is zero the angle is straight up or down, plus or minus pi/2 by the sign
                // of z2.
                radians = (Math.PI * z2 / Math.Abs(z2)) / 2;
            }
            // On the real axis, positive z1 gives 0 and anything else gives pi. The origin also
            // lands on pi here, which is why the final check resets it to 0.
            if (z2 == 0)
            {
                if (z1 > 0)
                {
                    radians = 0;
                }
                else
                {
                    radians = Math.PI;
                }
            }

            if (z1 > 0)
            {
                if (z2 > 0)
                {
                    radians = rad;
                }
                else if (z2 < 0)
                {
                    radians = -rad;
                }
            }

            if (z1 < 0)
            {
                if (z2 > 0)
                {
                    radians = Math.PI - rad;
                }
                else if (z2 < 0)
                {
                    radians = rad - Math.PI;
                }
            }
            // This check must stay last, because the z2 == 0 branch above has set pi for the
            // origin.
            if (z1 == 0 && z2 == 0)
            {
                radians = 0;
            }
            return radians * 180 / Math.PI;
        }

        /// <summary>
        /// Retrieve signal view data from database including X values
        /// </summary>
        /// <param name="DbHash">Database connection</param>
        /// <param name="pointid">Point id</param>
        /// <param name="unmanagedArray">Results in list</param>
        /// <param name="recordcount">Number of results</param>
        /// <returns></returns>
        public static bool GetSignalViewData(int DbHash, uint pointid,
                                             out GarteniaPoint[] unmanagedArray, out int recordcount)
        {
            logger.ConditionalTrace("> GetSignalViewData {0} l={1}", pointid);
            string query = "SELECT ";
            // The column is picked from the pointdata ROWID modulo 32, using the table-wide rowid
            // rather than a position within the point. ROWID 1 gives pf.f, ROWID 2 gives pf.cr,
            // and ROWID 33 wraps back to pf.f.
            query += " Case 1 + (pd.ROWID - 1) % 32";
            query += "  When 1 then pf.f";
            query += "  When 2 then pf.cr";
            query += "  When 3 then pf.devicestatus";
            query += "  When 4 then pf.gainx";
            query += "  When 5 then pf.gainy";
            query += "  When 6 then pf.config2";
            query += "  When 7 then pf.lastedc";
            query += "  When 8 then pf.lastidc";
            query += "  When 9 then pf.ocp";
            query += "  When 10 then pf.date1";
            query += "  When 11 then pf.date2";
            query += "  When 12 then pf.bcr";
            query += "  When 13 then pf.z1";
            query += "  When 14 then pf.z2";
            query += "  When 15 then pf.f15";
            query += "  When 16 then pf.f16";
            query += "  When 17 then pf.cosx";
            query += "  When 18 then pf.sinx";
            query += "  When 19 then pf.cosy";
            query += "  When 20 then pf.siny";
            query += "  When 21 then pf.duration";
            query += "  When 22 then pf.f22";
            query += "  When 23 then pf.f23";
            query += "  When 24 then pf.cos3x";
            query += "  When 25 then pf.sin3x";
            query += "  When 26 then pf.cos3y";
            query += "  When 27 then pf.sin3y";
            query += "  When 28 then pf.data1";
            query += "  When 29 then pf.data2";
            query += "  When 30 then pf.fraquality";
            query += "  When 31 then pf.ohr";
            query += "  When 32 then pf.dummy";
            // The else branch is only reached for a non-positive ROWID, where the modulo result
            // falls outside 1 to 32.
            query += "  else 0";
            query += " end as val, pd.i, e";
            query += " FROM";
            query += "  pointdata pd";
            // The left join keeps pointdata rows even without a pointfra record; their val column
            // is then NULL.
            query += "  left join pointfra pf on pd.point_id = pf.point_id";
            query += " WHERE";
            query += string.Format("  pd.point_id = {0}", pointid);

            bool retVal = QueryXYZNew(DbHash, query, out unmanagedArray, out recordcount,null,null);
            logger.ConditionalTrace("< GetSignalViewData {0} count={1}", retVal.ToString(), recordcount);
            return retVal;
        }

        /// <summary>
        /// Retrieve Fra data size from database
        /// </summary>
        /// <param name="dbHash">Database connection</param>
        /// <param name="pointid_S">Point identity from</param>
        /// <param name="pointid_E">Point identity to</param>
        /// <param name="querySize">Size of the query</param>
        /// <returns></returns>
        public static bool GetFraPointSize(int dbHash, uint pointid_S, uint pointid_E, ref uint querySize)
        {
            logger.ConditionalTrace("> GetFraPointSize");
            string query = string.Format("SELECT count(pd.point_id) FROM pointdata pd WHERE pd.point_id>={0} AND pd.point_id<={1}", pointid_S, pointid_E);

            bool retVal = ExecuteScalar(dbHash, query, ref querySize);
            logger.ConditionalTrace("< GetFraPointSize {0} size={1}", retVal.ToString(), querySize);
            return retVal;
        }   

        /// <summary>
        /// Retrieve Fra point data from database
        /// </summary>
        /// <param name="DbHash">Database connection</param>
        /// <param name="pointid_S">Point identity from</param>
        /// <param name="pointid_E">Point identity to</param>
        /// <param name="unmanagedArray">Results in list</param>
        /// <param name="recordcount">Number of results</param>
        /// <returns></returns>
        public static bool GetFraPointData(int DbHash, uint pointid_S, uint pointid_E,
                                           [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4), In, Out]
                                           GarteniaPoint[] unmanagedArray, int length, 
                                           out int recordcount)
        {
            logger.ConditionalTrace("> GetFraPointData {0}-{1} l={2}", pointid_S, pointid_E);

            string query = "SELECT ";
            query += "  pd.point_id, pd.i, pd.e";
            query += " FROM";
            query += "  pointdata pd";
            query += " WHERE";
            query += string.Format("  pd.point_id>={0} AND pd.point_id<={1}", pointid_S, pointid_E);

            bool retVal = QueryXYZ(DbHash, query, unmanagedArray, length, out recordcount, null, null);
            logger.ConditionalTrace("< GetFraPointData {0} count={1}", retVal.ToString(), recordcount);
            return retVal;
        }

        /// <summary>
        /// Retrieve signal view data from database including FRA data as GarteniaPointId with up to 32 12-char points per reading
        /// </summary>
        /// <param name="DbHash">Database connection</param>
        /// <param name="pointid_S">Point identity from</param>
        /// <param name="pointid_E">Point identity to</param>
        /// <param name="unmanagedArray">Results in list</param>
        /// <param name="length">Length of array</param>
        /// <param name="recordcount">Number of results</param>
        /// <returns></returns>
        public static bool GetSignalViewDataFull(int DbHash, uint pointid_S, uint pointid_E,
                                                        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4), In, Out]
                                                        GarteniaPointId[] unmanagedArray, int length,
                                                        out int recordcount)
        {
            logger.ConditionalTrace("> GetSignalViewDataFull {0}-{1} l={2}", pointid_S, pointid_E, length);
            recordcount = 0;
            bool retVal = true;
            try
            {
                SQLiteConnection mydbConnection = GetConnection(DbHash);
                if (mydbConnection != null)
                {
                    // The 32 columns after point_id are read by index 1 to 32 in the first pass,
                    // so their order here fixes which X value each slot holds.
                    string query = "SELECT ";
                    query += "   pf.point_id";
                    query += "  ,pf.f";
                    query += "  ,pf.cr";
                    query += "  ,pf.devicestatus";
                    query += "  ,pf.gainx";
                    query += "  ,pf.gainy";
                    query += "  ,pf.config2";
                    query += "  ,pf.lastedc";
                    query += "  ,pf.lastidc";
                    query += "  ,pf.ocp";
                    query += "  ,pf.date1";
                    query += "  ,pf.date2";
                    query += "  ,pf.bcr";
                    query += "  ,pf.z1";
                    query += "  ,pf.z2";
                    query += "  ,pf.f15";
                    query += "  ,pf.f16";
                    query += "  ,pf.cosx";
                    query += "  ,pf.sinx";
                    query += "  ,pf.cosy";
                    query += "  ,pf.siny";
                    query += "  ,pf.duration";
                    query += "  ,pf.f22";
                    query += "  ,pf.f23";
                    query += "  ,pf.cos3x";
                    query += "  ,pf.sin3x";
                    query += "  ,pf.cos3y";
                    query += "  ,pf.sin3y";
                    query += "  ,pf.data1";
                    query += "  ,pf.data2";
                    query += "  ,pf.fraquality";
                    query += "  ,pf.ohr";
                    query += "  ,pf.dummy";
                    query += " FROM";
                    query += "  pointfra pf";
                    query += " WHERE";
                    query += string.Format("  pf.point_id>={0} AND pf.point_id<={1}", pointid_S, pointid_E);

                    using (SQLiteCommand cmd = new SQLiteCommand(query, mydbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            int t = 0;
                            // The outer test stops at a row boundary and the inner test stops
                            // mid-row, so the last point can get fewer than 32 slots when length
                            // runs out. For example, length 40 gives 32 slots to the first point
                            // and 8 to the second.
                            while (reader.Read() && recordcount < length)
                            {
                                for (int i = 0; i < 32 && t < length; i++)
                                {
                                    unmanagedArray[t].ID = reader.GetDouble(0);
                                    unmanagedArray[t].X = reader.GetDouble(i + 1);
                                    unmanagedArray[t].Y = 0;
                                    unmanagedArray[t].Z = 0;
                                    t++;
                                    recordcount++;
                                }
                            }
                            // The reader is closed before the second command runs on the same
                            // connection.
                            reader.Close();
                        }
                    }

                    query = "SELECT ";
                    query += "   pd.point_id";
                    query += "  ,pd.i";
                    query += "  ,pd.e";
                    query += " FROM";
                    query += "  pointdata pd";
                    query += " WHERE";
                    query += string.Format("  pd.point_id>={0} AND pd.point_id<={1}", pointid_S, pointid_E);
                    query += " ORDER BY";
                    query += "   pd.ROWID, pd.point_id";

                    using (SQLiteCommand cmd = new SQLiteCommand(query, mydbConnection))
                    {
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            int t = 0;
                            while (reader.Read() && t < length)
                            {
                                // The search advances past slots whose ID differs from this row's
                                // point id. A row whose id is not found at or after the current
                                // slot stops the whole fill, leaving later slots with Y and Z at
                                // zero.
                                while (t < recordcount && unmanagedArray[t].ID != reader.GetDouble(0))
                                {
                                    t++;
                                }
                                if (t >= recordcount) break;
                                unmanagedArray[t].Y = reader.GetDouble(1);
                                unmanagedArray[t].Z = reader.GetDouble(2);
                                // Each matched row uses one slot, so the first pointdata row of a
                                // point goes to its first slot, the second to its second slot, and
                                // so on.
                                t++;
                            }
                            reader.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                logger.Fatal(ex, "Exception in QueryXYZ");
            }
            logger.ConditionalTrace("< GetSignalViewDataFull {0} count={1}", retVal.ToString(), recordcount);
            return retVal;
        }

        /// <summary>
        /// Selects three caller-given expressions from every pointfra row and passes the result to
        /// QueryXYZNew. The X, Y and Z strings arrive as BSTRs and are placed verbatim into the
        /// select list, so each must be a valid SQL expression over pointfra columns.
        /// </summary>
        public static bool GetXYZpointfra(int DbHash, [MarshalAs(UnmanagedType.BStr)] string X, [MarshalAs(UnmanagedType.BStr)] string Y, [MarshalAs(UnmanagedType.BStr)] string Z, out GarteniaPoint[] unmanagedArray, out int recordcount)
        {
            logger.ConditionalTrace("> GetXYZpointfra {0} {1} {2}", X, Y, Z);
            string query = "SELECT " + X + ", " + Y + ", " + Z + " FROM pointfra";

            bool retVal = QueryXYZNew(DbHash, query, out unmanagedArray, out recordcount,null,null);
            logger.ConditionalTrace("< GetXYZpointfra {0} l={1}", retVal.ToString());
            return retVal;
        }
    }
}
