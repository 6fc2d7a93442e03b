/*
 * Wraps one selected measurement grid row and answers questions about the measurement database
 * file it points to. The file path is built from the row. Most other properties run SQL against
 * that file, filtered by MeasurementID, so File and MeasurementID feed nearly every query. Some
 * results are computed on first read and then kept in fields: the size class, title, analog
 * channel count, first point, data meaning and transform settings. Others, such as MaxPoint,
 * MaxCycle and MaxLevel, query again on every read. Getters that read Row catch any exception and
 * return a fallback value instead of throwing.
 */
using CyvaLix;
using static CyvaLix.Database;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RalvaBex
{
    public class SelectedDatabase
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        DatabaseSize databaseSize;
        public bool BigDatabase
        {
            get
            {
                // The size is probed only once and then cached; Undefined is the only state that
                // triggers the count.
                if (databaseSize == DatabaseSize.Undefined)
                {
                    // The count covers every point whose measurementpart_id lies between this
                    // measurement's lowest and highest part ids. Each bound comes from a separate
                    // scalar query that is inlined into the counting query.
                    var measurementpartMi = string.Format("SELECT MIN(measurementpart_id) FROM measurementpart WHERE measurement_id={0}", MeasurementID);
                    var measurementpartMa = string.Format("SELECT MAX(measurementpart_id) FROM measurementpart WHERE measurement_id={0}", MeasurementID);
                    var amountQ = $"SELECT COUNT(*) FROM point WHERE measurementpart_id >= {DatabaseHandler.RunNumberQuery(File, measurementpartMi)} AND measurementpart_id <= {DatabaseHandler.RunNumberQuery(File, measurementpartMa)}";
                    var amount = DatabaseHandler.RunNumberQuery(File, amountQ);
                    // More than 10,000,000 points marks the file Big. For example, 12,000,000
                    // gives Big, while exactly 10,000,000 gives Small.
                    databaseSize = amount > 10_000_000 ? DatabaseSize.Big : DatabaseSize.Small;
                }
                return databaseSize == DatabaseSize.Big;
            }
        }
        public MeasurementGridItem Row { get; set; }

        public bool IsMultiChannel { get; set; }
        public int Number
        {
            get
            {
                try
                {
                    // A null Row, or a value Convert.ToInt32 cannot handle, lands in the catch and
                    // yields 0.
                    return Convert.ToInt32(Row.Selected_Number);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public int DBVersionNumber
        {
            get
            {
                // 5 is returned when the metadata table has no DatabaseVersion row. Any exception,
                // such as a file or table that cannot be read, turns the result into 0 and is
                // logged with the file path, so callers can tell the two cases apart.
                int number = 5;
                try
                {
                    var conn = DatabaseHandler.OpenDB(File);
                    using (var measurePointsC = new SQLiteCommand("SELECT value FROM metadata WHERE key = 'DatabaseVersion';", conn))
                    {
                        object res = measurePointsC.ExecuteScalar();
                        if (res != null) number = Convert.ToInt32(res);
                    }
                    DatabaseHandler.CloseDB(conn);
                }
                catch (Exception e)
                {
                    number = 0;
                    logger.Error(e, "Exception db={0}:", File);
                }

                return number;
            }
        }

        public bool Active
        {
            get
            {
                try
                {
                    // This is an exact, case-sensitive match on the status text; a null Row is
                    // caught and reports inactive.
                    return Row.Status == "active";
                }
                catch
                {
                    return false;
                }
            }
        }

        public string File
        {
            get
            {
                try
                {
                    var filename = Row.File.ToString();
                    var path_addition = Row.Path_Addition.ToString();
                    var path = Row.Path.ToString();
                    // If the row has a file name but no stored path, the configured
                    // MeasurementPath setting is used as the base folder.
                    if (filename != "" && path == "")
                    {
                        path = Properties.Settings.Default.MeasurementPath;
                    }
                    // Only the sub-folder part gets a trailing backslash added. The base path is
                    // concatenated as it stands, so it must already end with a separator.
                    if (path_addition != null && path_addition.Length > 0 && !path_addition.EndsWith(@"\"))
                    {
                        path_addition += @"\";
                    }
                    // For example, path D:\m\, addition run1 and file a.idf give D:\m\run1\a.idf.
                    // An empty addition gives D:\m\a.idf.
                    return path + path_addition + filename;
                }
                catch
                {
                    return "";
                }
            }
        }
        public string CalcFile
        {
            get
            {
                try
                {
                    // Replace swaps every occurrence of .idf, not only the extension, so a.idf
                    // becomes a.calc. When File has fallen back to an empty string, the result is
                    // empty too.
                    return File.Replace(".idf", ".calc");
                }
                catch
                {
                    return "";
                }
            }
        }
        public string FileWithoutPath
        {
            get
            {
                try
                {
                    // This is only the stored file name, without the base path or sub-folder that
                    // File adds.
                    return Row.File.ToString();
                }
                catch
                {
                    return "";
                }
            }
        }
        public string SerialNumber
        {
            get
            {
                try
                {
                    return Row.Serial_Number;
                }
                catch
                {
                    return "";
                }
            }
        }
        public string Method
        {
            get
            {
                try
                {
                    return Convert.ToString(Row.Method);
                }
                catch
                {
                    return "";
                }
            }
        }
        public string Technique
        {
            get
            {
                try
                {
                    return Convert.ToString(Row.Technique);
                }
                catch
                {
                    return "";
                }
            }
        }

        public int MeasurementID
        {
            get
            {
                try
                {
                    // Because of the fallback of 1, every query in this class runs against
                    // measurement 1 when the row is missing or its id cannot be converted.
                    return Convert.ToInt32(Row.Measurement_ID);
                }
                catch
                {
                    return 1;
                }
            }
        }
        bool _IsActive;
        public bool IsActive
        {
            get
            {
                try
                {
                    // Each read recomputes the flag from Row.Status and stores it in _IsActive,
                    // replacing any value written through the setter.
                    _IsActive = Row.Status == "active";
                    return _IsActive;
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                try
                {
                    _IsActive = value;
                }
                catch
                {
                }
            }
        }
        public bool IsBatch
        {
            get
            {
                try
                {
                    // This is a case-sensitive substring test, so any file name containing Batch
                    // anywhere counts as a batch.
                    return Row.File.Contains("Batch");
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Channel: start at 0
        /// </summary>
        public int SubChannel
        {
            get
            {
                try
                {
                    return 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Result of GetUsedChannel: the distinct channel numbers found and which column they came
        /// from. None always comes with the single entry 0.
        /// </summary>
        public struct ChannelData
        {
            public int[] UsedChannel;
            public ChannelType ChannelType;
        }

        public enum ChannelType
        {
            None, Mux, Wex
        }

        /// <summary>
        /// Prefers the wexchannel column, but only when it exists and holds more than one distinct
        /// value for this measurement. Otherwise the muxchannel column is tried, and its distinct
        /// values are returned even if there is just one. For example, wex values {0} and mux
        /// values {0, 2} give Mux with {0, 2}. With neither column, or after a logged exception,
        /// the result is None with {0}. The finally block closes the connection on every path,
        /// including the early returns.
        /// </summary>
        public ChannelData GetUsedChannel()
        {
            var nullResult = new[] { 0 };
            var conn = DatabaseHandler.OpenDB(File);
            var wexQuery = "SELECT 1 FROM pragma_table_info('measurementpart') WHERE name='wexchannel'";
            try
            {
                var w = DatabaseHandler.RunQuery(conn, wexQuery);
                if (w != null)
                {
                    var wexChannels = new List<int>();
                    var q = string.Format("SELECT DISTINCT wexchannel FROM measurementpart WHERE measurement_id={0}", MeasurementID);
                    DatabaseHandler.RunQueryReader(conn, q, reader =>
                    {
                        while (reader.Read())
                        {
                            wexChannels.Add(reader.GetInt32(0));
                        }
                    });
                    if (wexChannels.Count > 1)
                    {
                        return new ChannelData
                        {
                            UsedChannel = wexChannels.ToArray(),
                            ChannelType = ChannelType.Wex
                        };
                    }
                }

                var muxQuery = "SELECT 1 FROM pragma_table_info('measurementpart') WHERE name='muxchannel'";
                var m = DatabaseHandler.RunQuery(conn, muxQuery);

                if (m != null)
                {
                    var muxChannels = new List<int>();
                    var q = string.Format("SELECT DISTINCT muxchannel FROM measurementpart WHERE measurement_id={0}", MeasurementID);
                    DatabaseHandler.RunQueryReader(conn, q, reader =>
                    {
                        while (reader.Read())
                        {
                            muxChannels.Add(reader.GetInt32(0));
                        }
                    });

                    return new ChannelData
                    {
                        UsedChannel = muxChannels.ToArray(),
                        ChannelType = ChannelType.Mux
                    };
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in GetUsedWexChannels");
            }
            finally
            {
                DatabaseHandler.CloseDB(conn);
            }
            return new ChannelData
            {
                UsedChannel = nullResult,
                ChannelType = ChannelType.None
            };
        }
        string title;
        public string Title
        {
            get
            {
                // Cached after the first read. A missing row stores an empty string, which is not
                // null, so the query is not repeated.
                if (title == null)
                {
                    var titleQuery = string.Format("SELECT v FROM method WHERE k='Title' AND measurement_id={0}", MeasurementID);
                    var q = DatabaseHandler.RunQuery(File, titleQuery);
                    if (q != null)
                    {
                        title = q.ToString();
                    }
                    else
                    {
                        title = "";
                    }
                }
                return title;
            }
        }

        // Analog Data

        int analogChannelCount = -1;
        /// <summary>
        /// Channel: start at 0
        /// </summary>
        public int AnalogChannelCount
        {
            get
            {
                // -1 means not yet queried. The stored value is the highest analog channel number
                // joined through point and measurementpart for this measurement. An empty join
                // makes MAX return NULL, read as DBNull, which stores 0.
                if (analogChannelCount == -1)
                {
                    var channelQ = string.Format("SELECT Max(channel) FROM analog INNER JOIN point INNER JOIN measurementpart WHERE measurement_id={0} AND point.measurementpart_id = measurementpart.measurementpart_id AND analog.point_id = point.point_id", MeasurementID);
                    var q = DatabaseHandler.RunQuery(File, channelQ);
                    if (q != null && q != DBNull.Value)
                    {
                        analogChannelCount = Convert.ToInt32(q);
                    }
                    else
                    {
                        analogChannelCount = 0;
                    }
                }
                return analogChannelCount;
            }
        }
        public Dictionary<int, IviumPoint[]> ViewLastPoint = new Dictionary<int, IviumPoint[]>();

        // Measured Data
        int minPoint = -1;
        public int MinPoint
        {
            get
            {
                if (minPoint == -1)
                {
                    // The join condition ties each point to its measurementpart, so the
                    // measurement filter limits which point rows are joined.
                    var minQuery = string.Format("SELECT min(point_id) FROM point INNER JOIN measurementpart WHERE measurement_id={0} AND point.measurementpart_id = measurementpart.measurementpart_id", MeasurementID);
                    var q = DatabaseHandler.RunQuery(File, minQuery);
                    // min over no rows yields DBNull, which maps to 0. Since 0 is not the -1
                    // sentinel, that result is cached as well.
                    if (q != null && q != DBNull.Value)
                    {
                        minPoint = Convert.ToInt32(q);
                    }
                    else
                    {
                        minPoint = 0;
                    }
                }
                return minPoint;
            }
        }
        int maxPoint = -1;
        public int MaxPoint
        {
            get
            {
                // Unlike MinPoint, this runs the query on every read and maxPoint only holds the
                // latest result, so points written since the previous read are included.
                var maxQuery = string.Format("SELECT max(point_id) FROM point INNER JOIN measurementpart WHERE measurement_id={0} AND point.measurementpart_id = measurementpart.measurementpart_id", MeasurementID);
                var q = DatabaseHandler.RunQuery(File, maxQuery);
                if (q != null && q != DBNull.Value)
                {
                    maxPoint = Convert.ToInt32(q);
                }
                else
                {
                    maxPoint = 0;
                }
                return maxPoint;
            }
        }

        public int MaxCycle
        {
            get
            {
                // Highest usercycle among this measurement's parts. No parts gives NULL, which
                // maps to 0.
                var maxCycleQ = string.Format("SELECT max(usercycle) FROM measurementpart WHERE measurement_id={0}", MeasurementID);
                var q = DatabaseHandler.RunQuery(File, maxCycleQ);
                if (q != null && q != DBNull.Value)
                {
                    return Convert.ToInt32(q);
                }
                else
                {
                    return 0;
                }
            }
        }

        public int MaxLevel
        {
            get
            {
                // Same pattern as MaxCycle, but on the level column.
                var maxCycleQ = string.Format("SELECT max(level) FROM measurementpart WHERE measurement_id={0}", MeasurementID);
                var q = DatabaseHandler.RunQuery(File, maxCycleQ);
                if (q != null && q != DBNull.Value)
                {
                    return Convert.ToInt32(q);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Decides how the stored data columns are to be read, using three method settings. The
        /// query pivots the key/value rows into one row; each column takes the value for its key,
        /// or an empty string when that key is absent. BiStat sets the default, the technique may
        /// replace it, and a method of Impedance overrides both. For example, ChronoAmperometry
        /// with BiStat true gives XYZ_T_Im2_Im1, and any technique under Impedance gives
        /// XYZ_Z1_Z2_F.
        /// </summary>
        private DataMeaningType GetDataMeaning(SelectedDatabase db)
        {
            var query = $"SELECT  MAX(CASE WHEN m.k = 'Method' THEN m.v ELSE '' END) AS 'Method'" +
                $",\r\n\t                                MAX(CASE WHEN m.k = 'Technique' THEN m.v ELSE '' END) AS 'Technique',\r\n                                    MAX(CASE WHEN m.k = 'BiStat' THEN m.v ELSE '' END) AS 'BiStat'\r\n                                FROM method m\r\n                                WHERE m.measurement_id ={db.MeasurementID}";

            string method = "";
            string technique = "";
            string bistat = "";
            DatabaseHandler.RunQueryReader(db.File, query, reader =>
            {
                while (reader.Read())
                {
                    method = reader.GetString(0);
                    technique = reader.GetString(1);
                    bistat = reader.GetString(2);
                }
            });

            // Only the exact lower-case text true counts as bistat. Techniques not listed in the
            // switch keep this default.
            DataMeaningType result = bistat == "true" ? DataMeaningType.XYZ_Ea_Im_I2m : DataMeaningType.XYZ_Ea_Im_Em;

            switch (technique)
            {
                case "Mixed Mode":
                case "CycliScan":
                    result = DataMeaningType.XYZ_T_Im_Em;
                    break;
                case "Galvanostatic":
                    result = DataMeaningType.XYZ_Ia_Em_Im;
                    break;

                case "Electrochemical Noise":
                case "Amperometric Detection":
                case "ChronoAmperometry":
                    result = bistat == "true" ? DataMeaningType.XYZ_T_Im2_Im1 : DataMeaningType.XYZ_T_Im_Em;
                    break;
                case "ChronoPotentiometry":
                    result = DataMeaningType.XYZ_T_Em_Im;
                    break;

                case "Differential Pulse":
                    result = DataMeaningType.XYZ_Ea_Im_I2m;
                    break;

                case "AC Detection":
                    result = DataMeaningType.XYZ_T_Rs_Cs;
                    break;

                case "AC Voltammetry":
                    result = DataMeaningType.XYZ_Ea_Iac;
                    break;

                case "Potentiometric Stripping":
                    result = DataMeaningType.XYZ_Ea_DtDe;
                    break;

                case "Normal Pulse Voltammetry":
                    result = DataMeaningType.XYZ_Ea_Im_I2m;
                    break;

                case "Voltammetric Pulse Builder":
                    result = DataMeaningType.XYZ_Ea_Im_I2m;
                    break;

                case "Eoc monitor":
                case "Galvanic Corrosion":
                case "Corrosion Rate Monitor":
                    result = DataMeaningType.XYZ_T_Em;
                    break;

                case "Polarization Resistance":
                case "Tafel Plot":
                case "Potentiodynamic":
                case "Cyclic Polarization":
                    result = DataMeaningType.XYZ_Ea_Im;
                    break;

                default:
                    break;
            }

            // Checked last, so an impedance method overrides whatever the technique selected.
            if (method.Equals("Impedance"))
            {
                result = DataMeaningType.XYZ_Z1_Z2_F;
            }

            return result;
        }

        bool setDataMeaning = false;
        DataMeaningType dataMeaning;
        public DataMeaningType DataMeaning
        {
            get
            {
                // GetDataMeaning runs once. The flag stops the result, including the default, from
                // being recomputed on later reads.
                if (!setDataMeaning)
                {
                    dataMeaning = GetDataMeaning(this);
                    setDataMeaning = true;
                }
                return dataMeaning;
            }
        }

        bool retrievedTransformValues = false;
        double a = 0, b = 0, c = 0;
        public (double a, double b, double c) TransformValues
        {
            get
            {
                // All three coefficients must be present; if any is missing, all three stay 0. The
                // flag is set either way, so a missing value is not looked up again.
                if (!retrievedTransformValues)
                {
                    var aQ = DatabaseHandler.RunQuery(File, string.Format("SELECT v FROM method WHERE measurement_id = {0} AND k = 'Data Options.A_A'", MeasurementID));
                    var bQ = DatabaseHandler.RunQuery(File, string.Format("SELECT v FROM method WHERE measurement_id = {0} AND k = 'Data Options.A_B'", MeasurementID));
                    var cQ = DatabaseHandler.RunQuery(File, string.Format("SELECT v FROM method WHERE measurement_id = {0} AND k = 'Data Options.A_C'", MeasurementID));
                    if (aQ != null && aQ != DBNull.Value &&
                        bQ != null && bQ != DBNull.Value &&
                        cQ != null && cQ != DBNull.Value)
                    {

                        // Parsing with the invariant culture means a stored 1.5 reads as 1.5
                        // whatever the local decimal separator is.
                        a = Convert.ToDouble(aQ, CultureInfo.InvariantCulture);
                        b = Convert.ToDouble(bQ, CultureInfo.InvariantCulture);
                        c = Convert.ToDouble(cQ, CultureInfo.InvariantCulture);
                    }
                    retrievedTransformValues = true;
                }
                return (this.a, this.b, this.c);
            }
        }

        /// <summary>
        /// Maps the stored Data Options.A_Transform text to an enum value. Keys must match exactly,
        /// including spaces and case; any other text maps to none.
        /// </summary>
        readonly Dictionary<string, TransformType> transformTransformType = new Dictionary<string, TransformType>
        {
            { "none", TransformType.none },
            { "A + B*y", TransformType.ABY },
            { "exp(A + B*y)", TransformType.eABY },
            { "10^(A + B*y)", TransformType.tABY },
            { "A + B*y + C*x", TransformType.ABYCX },
        };
        bool setTransformType = false;
        TransformType tranformType;
        public TransformType TransformType
        {
            get
            {
                if (!setTransformType)
                {
                    var res = DatabaseHandler.RunQuery(File, string.Format("SELECT v FROM method WHERE measurement_id = {0} AND k = 'Data Options.A_Transform'", MeasurementID));
                    if (res != null && res != DBNull.Value)
                    {
                        var option = res.ToString();

                        if (transformTransformType.ContainsKey(option))
                        {
                            tranformType = transformTransformType[option];
                        }
                        else
                        {
                            tranformType = TransformType.none;
                        }
                        // The flag is set only when a value was found. With no stored option, the
                        // query repeats on every read and the field's default value is returned.
                        setTransformType = true;
                    }
                }
                return tranformType;
            }
        }
    }
}
