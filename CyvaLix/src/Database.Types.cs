/*
 * Reads instrument, measurement and point data from an SQLite database and declares the enums,
 * data classes and fixed-layout structs shared with callers across an interop boundary.
 * GetGarteniaMethodInfo joins device, measurement and metadata values into one semicolon-separated
 * string. PointDataRead picks its SELECT from the database schema version and copies each row into
 * a caller-supplied array. Both obtain their connection from an integer key through GetConnection,
 * and both log and swallow any exception, reporting failure through their return value.
 * TechniqueTable maps each technique name to the columns used as its X, Y and Z axes.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Data;
using System.Collections.Concurrent;
using MathNet.Numerics.Statistics;
using System.Numerics;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System.Threading;
using System.Text;

namespace CyvaLix
{
  public static partial class Database
  {
    /// <summary>
    /// Keyed by technique name with the default case-sensitive comparer, so a lookup must match the
    /// spelling and spacing exactly. Each entry gives the X, Y and Z axis columns, a
    /// three-character code padded with spaces, and an Id. The Id repeats across groups of entries
    /// (0 appears several times), so only the name identifies an entry. Column.Zero fills an axis
    /// that the technique does not use. A duplicate key in this initializer throws when the type
    /// initializes, which makes the whole Database class unusable.
    /// </summary>
    internal static readonly Dictionary<string, TechniqueInfo> TechniqueTable = new Dictionary<string, TechniqueInfo> {
            {"Standard",                new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 0)},
            {"CurrentAveraging",        new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 1)},
            {"TrueLinear",              new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 2)},
            {"Galvanostatic",           new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 3)},
            {"ChronoAmperometry",       new TechniqueInfo(Column.Time      , Column.Current   , Column.Zero        , "tI " , 0)},
            {"ChronoPotentiometry",     new TechniqueInfo(Column.Time      , Column.Potential , Column.Zero        , "tE " , 1)},
            {"Mixed Mode",              new TechniqueInfo(Column.Time      , Column.Current   , Column.Potential   , "tIE" , 3)},
            {"Electrochemical Noise",   new TechniqueInfo(Column.Time      , Column.Current   , Column.Potential   , "tIE" , 3)},
            {"CycliScan",               new TechniqueInfo(Column.Time      , Column.Current   , Column.Potential   , "tIE" , 4)},
            {"Amperometric Detection",  new TechniqueInfo(Column.Time      , Column.Current   , Column.Zero        , "tI " , 0)},
            {"Differential Pulse",      new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 1)},
            {"Square Wave",             new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 2)},
            {"AC Voltammetry",          new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 3)},
            {"Potentiometric Stripping",new TechniqueInfo(Column.Potential , Column.Zero      , Column.Zero        , "Ed " , 4)},
            {"AC Detection",            new TechniqueInfo(Column.Time      , Column.Rs        , Column.Cs          , "tRC" , 5)},
            {"Normal Pulse Voltammetry",new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 6)},
            {"Voltammetric Pulse Builder",new TechniqueInfo(Column.Potential , Column.Current , Column.Zero        , "EI " , 7)},
            {"Constant E",              new TechniqueInfo(Column.Z1        , Column.Z2        , Column.Frequency   , "12f" , 0)},
            {"Constant I",              new TechniqueInfo(Column.Z1        , Column.Z2        , Column.Frequency   , "12f" , 1)},
            {"PotentialScan",           new TechniqueInfo(Column.Z1        , Column.Z2        , Column.Frequency   , "12f" , 2)},
            {"CurrentScan",             new TechniqueInfo(Column.Z1        , Column.Z2        , Column.Frequency   , "12f" , 3)},
            {"Eoc monitor",             new TechniqueInfo(Column.Time      , Column.Potential , Column.Zero        , "tE " , 0)},
            {"Polarization Resistance", new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 1)},
            {"Tafel Plot",              new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 2)},
            {"Potentiodynamic",         new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 3)},
            {"Cyclic Polarization",     new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 4)},
            {"Galvanic Corrosion",      new TechniqueInfo(Column.Potential , Column.Current   , Column.Zero        , "EI " , 5)},
            {"Corrosion Rate Monitor",  new TechniqueInfo(Column.Time      , Column.Zero      , Column.Zero        , "tRK" , 6)}
        };

    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Thread-safe map from an integer key to connection info, so concurrent callers can add and
    /// read entries without taking their own lock.
    /// </summary>
    private static readonly ConcurrentDictionary<int, GarteniaDatabaseInfo> DbConnectionList = new ConcurrentDictionary<int, GarteniaDatabaseInfo>();

    /// <summary>
    /// Builds "SerialNumber;PConfig1;FirmwareVersion;start_time;end_time;SoftwareVersion" from
    /// three separate queries on one connection. The BStr marshalling lets a COM or native caller
    /// receive the string through the ref parameter.
    /// </summary>
    public static bool GetGarteniaMethodInfo(int dbHash,
                                          int measId,
                                          [MarshalAs(UnmanagedType.BStr)] ref string valStr)
    {
      // ConditionalTrace is NLog's DEBUG-only call, so this entry log and the matching exit log
      // appear only in debug builds.
      logger.ConditionalTrace($"> GetGarteniaMethodInfo {measId}");

      // Cleared first so that a missing connection or an early exception never hands back the
      // caller's previous text.
      valStr = string.Empty;
      // Set to true after each query's reader completes, even when it returns no rows, so true
      // means at least one query ran and not that every field was found.
      bool ret = false;
      try {
        // When GetConnection returns null, no query runs and the method returns false with an
        // empty string.
        var dbConn = GetConnection(dbHash);
        if (dbConn != null) {
          string sql = string.Empty;

          // Cross-joins devicerecord with itself three times, each alias filtered to one key, so a
          // row exists only when all three keys are present. If any key is missing the string gets
          // no leading fields and the next query's output begins with ";".
          sql = "SELECT ";
          sql += "  DevRec_Sn.v as SN, ";
          sql += "  DevRec_Conf.v as PConfig1, ";
          sql += "  DevRec_Fw.v as FW ";
          sql += "FROM ";
          sql += "  devicerecord DevRec_Sn, ";
          sql += "  devicerecord DevRec_Conf, ";
          sql += "  devicerecord DevRec_Fw ";
          sql += "WHERE ";
          sql += "  DevRec_Sn.k = 'SerialNumber' ";
          sql += "AND ";
          sql += "  DevRec_Conf.k = 'PConfig1' ";
          sql += "AND ";
          sql += "  DevRec_Fw.k = 'FirmwareVersion' ";

          using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConn)) {
            using (SQLiteDataReader dReader = cmd.ExecuteReader()) {
              while (dReader.Read()) {
                // return one line
                //      SerialNumber #1
                //    ;PConfig1
                //    ;FirmwareVersion
                //    ;start_time
                //    ;enddime
                //    ;softwareversion
                valStr = valStr + dReader.GetString(0);           // 1 SerialNumber
                valStr = valStr + ";";
                valStr = valStr + dReader.GetString(1);           // 2 PConfig1
                valStr = valStr + ";";
                valStr = valStr + dReader.GetString(2);           // 3 FirmwareVersion
                // Only the first row is used. Repeated keys would multiply the cross-join rows,
                // but this break keeps the output to one set of fields.
                break;
              }
              ret = true;
            }
          }

          sql = "SELECT ";
          sql += "  measurement.start_time, ";
          sql += "  measurement.end_time ";
          sql += "FROM ";
          sql += "  measurement ";
          sql += "WHERE ";
          // Each matching measurement row appends ";start;end". When no row matches, both date
          // fields are left out entirely rather than emitted as empty.
          sql += $"  measurement.measurement_id = {measId}";

          using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConn)) {
            using (SQLiteDataReader dReader = cmd.ExecuteReader()) {
              while (dReader.Read()) {
                valStr = valStr + ";";
                DateTime dtString;
                // A NULL date, or one the reader cannot convert, is replaced by the current local
                // time. For example, a NULL end_time yields the moment of the call, formatted the
                // same way.
                if (!dReader.IsDBNull(0)) {
                  try {
                    dtString = dReader.GetDateTime(0);            // 4 start_time
                  } catch {
                    dtString = DateTime.Now;
                  }
                } else {
                  dtString = DateTime.Now;
                }
                valStr = valStr + ConvertDateTime(dtString);
                valStr = valStr + ";";
                if (!dReader.IsDBNull(1)) {
                  try {
                    dtString = dReader.GetDateTime(1);            // 5 end_time
                  } catch (Exception) {
                    dtString = DateTime.Now;
                  }
                } else {
                  dtString = DateTime.Now;
                }
                valStr = valStr + ConvertDateTime(dtString);
              }
              ret = true;
            }
          }

          // Every SoftwareVersion row is appended with its own ";" prefix, so two rows add two
          // trailing fields and none adds nothing.
          sql = "SELECT ";
          sql += "  metadata.value ";
          sql += "FROM ";
          sql += "  metadata ";
          sql += "WHERE ";
          sql += "  metadata.key = 'SoftwareVersion' ";

          using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConn)) {
            using (SQLiteDataReader dReader = cmd.ExecuteReader()) {
              while (dReader.Read()) {
                valStr = valStr + ";";
                valStr = valStr + dReader.GetString(0);           // 6 SoftwareVersion
              }
              ret = true;
            }
          }
        }
      } catch (Exception ex) {
        // An exception leaves valStr holding whatever fields were appended before it, and ret
        // keeps the value set by the last completed query.
        logger.Fatal(ex, "Exception in GetGarteniaMethodInfo");
      }
      logger.ConditionalTrace($"< GetGarteniaMethodInfo {ret.ToString()} string={valStr}");
      return ret;
    }

    /// <summary>
    /// "HH" is the 24-hour hour, so 15:30:00 and 03:30:00 give distinct text,
    /// for example "2020-01-01 15:30:00".
    /// </summary>
    public static string ConvertDateTime(DateTime dtString)
    {
      // In .NET custom formats ':' stands for the culture's time separator, while '-' and the
      // space are copied literally.
      return dtString.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// Chooses the source table in PointDataRead: XYZ reads the point table, and FRA reads pointfra
    /// joined to point for Q and to measurementpart.
    /// </summary>
    public enum PointDataType
    {
      PointData_XYZ = 0,
      PointData_FRA = 1
    };

    /// <summary>
    /// Fills garteniaPointData with the points whose point_id lies in [pStart, pEnd] and sets
    /// length to the number of rows written. The array must hold at least pEnd - pStart + 1
    /// entries. If there are more rows than that, the index throws, the exception is caught, and
    /// false is returned with length at the count written so far.
    /// </summary>
    public static bool PointDataRead(int dbHash,
                                     PointDataType pointDataType,
                                     UInt32 pStart,
                                     UInt32 pEnd,
                                     [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] GarteniaPointData[] garteniaPointData,
                                     out UInt32 length)
    {
      logger.ConditionalTrace($"> PointDataRead {pointDataType} {pStart} {pEnd}");
      length = 0;
      bool ret = false;
      try {
        var dbConn = GetConnection(dbHash);
        if (dbConn != null) {
          // The version selects the column list. From 9 on, measvalue is read as column 10. From 7
          // on, wexchannel is read. Below 7, a constant 1 stands in for the channel, so Chan is 1
          // for every row.
          int version = GetDatabaseVersion(dbConn);
          string sql = "";

          if (version >= 9) {
            if (pointDataType == PointDataType.PointData_XYZ) {
              sql = "SELECT point.point_id, point.x, point.y, point.z, point.q, measurementpart.cycle, measurementpart.level, measurementpart.sequenceindex, measurementpart.wexchannel, measurementpart.measurementpart_id, measurementpart.measvalue ";
              sql += $"FROM point LEFT OUTER JOIN measurementpart ON measurementpart.measurementpart_id = point.measurementpart_id WHERE point.point_id >= {pStart} and point.point_id <= {pEnd}";
            } else {
              sql = "SELECT pointfra.point_id, pointfra.Z1, pointfra.Z2, pointfra.f, point.q, measurementpart.cycle, measurementpart.level, measurementpart.sequenceindex, measurementpart.wexchannel, measurementpart.measurementpart_id, measurementpart.measvalue ";
              sql += $" FROM pointfra LEFT OUTER JOIN point ON point.point_id  = pointfra.point_id LEFT OUTER JOIN measurementpart ON measurementpart.measurementpart_id = point.measurementpart_id WHERE point.point_id >= {pStart} and point.point_id <= {pEnd}";
            }
          } else if (version >= 7) {
            if (pointDataType == PointDataType.PointData_XYZ) {
              sql = "SELECT point.point_id, point.x, point.y, point.z, point.q, measurementpart.cycle, measurementpart.level, measurementpart.sequenceindex, measurementpart.wexchannel, measurementpart.measurementpart_id ";
              sql += $"FROM point LEFT OUTER JOIN measurementpart ON measurementpart.measurementpart_id = point.measurementpart_id WHERE point.point_id >= {pStart} and point.point_id <= {pEnd}";
            } else {
              sql = "SELECT pointfra.point_id, pointfra.Z1, pointfra.Z2, pointfra.f, point.q, measurementpart.cycle, measurementpart.level, measurementpart.sequenceindex, measurementpart.wexchannel, measurementpart.measurementpart_id ";
              sql += $" FROM pointfra LEFT OUTER JOIN point ON point.point_id  = pointfra.point_id LEFT OUTER JOIN measurementpart ON measurementpart.measurementpart_id = point.measurementpart_id WHERE point.point_id >= {pStart} and point.point_id <= {pEnd}";
            }
          } else {
            if (pointDataType == PointDataType.PointData_XYZ) {
              sql = "SELECT point.point_id, point.x, point.y, point.z, point.q, measurementpart.cycle, measurementpart.level, measurementpart.sequenceindex,  1, measurementpart.measurementpart_id ";
              sql += $" FROM point LEFT OUTER JOIN measurementpart ON measurementpart.measurementpart_id = point.measurementpart_id WHERE point.point_id >= {pStart} and point.point_id <= {pEnd}";
            } else {
              sql = "SELECT pointfra.point_id, pointfra.Z1, pointfra.Z2, pointfra.f, point.q, measurementpart.cycle, measurementpart.level, measurementpart.sequenceindex, 1, measurementpart.measurementpart_id ";
              sql += $" FROM pointfra LEFT OUTER JOIN point ON point.point_id  = pointfra.point_id LEFT OUTER JOIN measurementpart ON measurementpart.measurementpart_id = point.measurementpart_id WHERE point.point_id >= {pStart} and point.point_id <= {pEnd}";
            }
          }
          // Both point types share one reader loop because every SELECT returns the same column
          // order: id, three values, q, cycle, level, sequenceindex, channel, part id, and then
          // measvalue only from version 9.
          using (SQLiteCommand cmd = new SQLiteCommand(sql, dbConn)) {
            using (SQLiteDataReader dReader = cmd.ExecuteReader()) {
              while (dReader.Read()) {
                garteniaPointData[length].id = dReader.GetInt32(0);
                garteniaPointData[length].X = dReader.GetDouble(1);
                garteniaPointData[length].Y = dReader.GetDouble(2);
                garteniaPointData[length].Z = dReader.GetDouble(3);
                // Q is the only column checked for NULL. A NULL in any other column, for example
                // from a point with no matching measurementpart row, makes the typed getter throw,
                // and the call ends through the catch with false.
                if (!dReader.IsDBNull(4))
                  garteniaPointData[length].Q = dReader.GetDouble(4);
                else
                  garteniaPointData[length].Q = 0.0;
                garteniaPointData[length].Cycle = dReader.GetInt32(5);
                garteniaPointData[length].Level = dReader.GetInt32(6);
                garteniaPointData[length].SeqId = dReader.GetInt32(7);
                garteniaPointData[length].Chan = dReader.GetInt32(8);
                garteniaPointData[length].MeasPart = dReader.GetInt32(9);
                // This must follow the same version test as the SELECT, because column 10 exists
                // only in the version 9 queries. Reading it for an older schema would throw.
                if (version >= 9) {
                  garteniaPointData[length].MeasValue = dReader.GetDouble(10);
                } else {
                  garteniaPointData[length].MeasValue = 0.0;
                }
                // length is both the write index and the count returned. After rows for point_ids
                // 10..14 it is 5.
                length++;
              }
            }
          }
          // Reached with an empty result too, so true with length 0 means no point lay in the
          // range.
          ret = true;
        }
      } catch (Exception ex) {
        logger.Fatal(ex, "Exception in PointDataRead");
      }
      logger.ConditionalTrace($"< PointDataRead {ret.ToString()}");

      return ret;
    }




    //---------------------------------------
    // Paged Data Access Code Starts
    //---------------------------------------
    #region PagedData

    internal class MethodParameterUnit
    {
      internal string Name { get; set; }
      internal string Unit { get; set; }
      internal bool Format { get; set; }

      internal MethodParameterUnit(string name, string unit, bool format)
      {
        Name = name;
        Unit = unit;
        Format = format;
      }

      /// <summary>
      /// When Format is set and value parses as a double (double.TryParse uses the current
      /// culture), the number is scaled with a prefix. Otherwise the text is returned with " " and
      /// the unit appended. A null value gives "" when there is no unit and " V" when the unit is
      /// "V". Any exception yields "".
      /// </summary>
      internal string FormatValue(string value, uint decimalPlaces)
      {
        string lf = "";
        try
        {
          double nr;
          if (Format && double.TryParse(value, out nr))
          {
            lf = ApplyFormatting(nr, Unit, decimalPlaces);
          }
          else
          {
            if (Unit != "")
              lf = value + " " + Unit;
            else
              lf = value ?? "";
          }
        }
        catch (Exception _
        )
        {}
        return lf;
      }

      /// <summary>
      /// Divides the number by groupWeight raised to exp, and adds the matching prefix before the
      /// unit symbol. Character 0 of each prefix string stands for exponent 0, so index k in
      /// unitMultipliers means 1000^k and index k in unitDivider means 1000^-k.
      /// </summary>
      private string ApplyFormatting(double number, string unitSymbol, uint decimalPlaces, 
                                    int groupWeight = 1000, 
                                    string unitMultipliers = " kMGTPEZY",
                                    string unitDivider = " mµnpfazy")
      {
        var exp = 0;
        // Zero has no logarithm, so it keeps exp 0 and is printed unscaled.
        if (number != 0.0)
        {
          // Floor of the base-1000 logarithm of the magnitude, so the sign is kept in number. For
          // 1500 the log ratio is about 1.06, giving exp 1. For 0.0025 it is about -0.87, giving
          // exp -1.
          exp = (int)Math.Floor(Math.Log(Math.Abs(number)) / Math.Log(groupWeight));
        }

        char? PreFix;
        if (exp > 0)
        {
          // Clamped to 8, the last multiplier 'Y'. A value of 1e30 therefore prints as 1000000.00
          // Y rather than indexing past the string.
          exp = Math.Min(exp, unitMultipliers.Length - 1);
          PreFix = unitMultipliers[exp];
        }
        else
        {
          // Exp 0 also takes this branch, which selects unitDivider[0]. A very small value is
          // clamped to -8 ('y') in the same way.
          exp = -Math.Min(Math.Abs(exp), unitDivider.Length - 1);
          PreFix = unitDivider[-exp];
        }
        // For 1500 with exp 1 this gives 1.5. For 0.0025 with exp -1, dividing by 1000^-1
        // multiplies by 1000 and gives 2.5.
        number /= Math.Pow(groupWeight, exp);
        // The interpolation builds a format such as "{0:F2} {1}{2}" from decimalPlaces. With unit
        // "V", 1500 then yields "1.50 kV", and 0.0025 with unit "A" yields "2.50 mA".
        var ret = String.Format($"{{0:F{decimalPlaces}}} {{1}}{{2}}", number, PreFix, unitSymbol);
        return ret;
      }
    }


    public class MethodParameter {
      public string Key { get; set; }
      public string Value { get; set; }
      public MethodParameter() { }
      public MethodParameter(string key, string value) { Key = key; Value = value; }
    }

    /// <summary>
    /// One point row for paged display, carrying identifiers, overload and status values, time,
    /// electrical readings and the display strings for its current range and status.
    /// </summary>
    public class PointPagedData
    {
      public UInt32 PointID { get; set; }
      public UInt32 MeasId { get; set; }
      public UInt32 Cycle { get; set; }
      public UInt32 Task { get; set; }
      public double Flags { get; set; }
      public int EOvl { get; set; }
      public int IOvl { get; set; }
      public double Time { get; set; }
      public double RelativeTime { get; set; }
      public double Current { get; set; }
      public double Potential { get; set; }
      public double Frequency { get; set; }
      public double Z1 { get; set; }
      public double Z2 { get; set; }
      /// <summary>
      /// A public field rather than a property, so code that binds or serializes only properties
      /// does not see it.
      /// </summary>
      public int retries;
      public string CurrentRange { get; set; }
      public string StatusString { get; set; }
    }


    #endregion

    public class AssemblyVersionAttribute
    {}

    /// <summary>
    /// One TechniqueTable value: three axis columns, a three-character code for those axes, and an
    /// Id that is unique only within its group of techniques.
    /// </summary>
    internal class TechniqueInfo { public Column X { get; set; }
                                   public Column Y { get; set; }
                                   public Column Z { get; set; }
                                   public string XYZ { get; set; }
                                   public int Id { get; set; }
                                   public TechniqueInfo(Column x, Column y, Column z, string xyz, int id)
                                   { X = x; Y = y; Z = z; XYZ = xyz; Id = id; } };


    /// <summary>
    /// A table name, a field name and its unit, naming where a value is stored.
    /// </summary>
    internal class SQLInfo { public string Table { get; set; }
                             public string Field { get; set; }
                             public string Unit { get; set; }
                             public SQLInfo(string table, string field, string unit)
                             { Table = table; Field = field; Unit = unit; } };


    #region Structures and Enums

    /// <summary>
    /// Pack = 1 removes padding, so the native side must use the same byte layout. DeviceState is
    /// an int-based enum, making the struct 24 + 4 + 4 = 32 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GarteniaMeasData
    {
      public double Time;
      public double Potential;
      public double Current;
      public int currentTask;
      public DeviceState LastStat;
    }

    /// <summary>
    /// With no padding this is 4 + 8 + 8 = 20 bytes, with T at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GarteniaOcpData
    {
      public int PartId;
      public double T;
      public double E;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GarteniaFraData
    {
      public double Val;
    }

    public struct GarteniaMtDataPackage
    {
      public byte Val;
    }

    public struct GarteniaAnaPackage
    {
      public byte Val;
    }

    /// <summary>
    /// Same 28-byte layout as GarteniaFitResultTimePackage: a 4-byte RowId followed by three
    /// doubles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GarteniaFitResultKKPackage
    {
      public int RowId;
      public double valX;
      public double valY;
      public double valZ;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GarteniaFitResultTimePackage
    {
      public int RowId;
      public double valX;
      public double valY;
      public double valZ;
    }

    /// <summary>
    /// A 4-byte RowId followed by 60 doubles in declaration order, 484 bytes with no padding.
    /// Reordering or inserting a field changes every later offset that native code reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FitResultRec
    {
      public int RowId;
      public double Fdn_1;
      public double Fdn_2;
      public double Fdn_3;
      public double Fdh_1;
      public double Fdh_2;
      public double Fdh_3;
      public double Z2M_1;
      public double Z2M_2;
      public double Z2M_3;
      public double Z2F_1;
      public double Z2F_2;
      public double Z2F_3;
      public double Z3M_1;
      public double Z3M_2;
      public double Z3M_3;
      public double Z3F_1;
      public double Z3F_2;
      public double Z3F_3;
      public double II1_1;
      public double II1_2;
      public double II1_3;
      public double II2_1;
      public double II2_2;
      public double II2_3;
      public double II3_1;
      public double II3_2;
      public double II3_3;
      public double IO1_1;
      public double IO1_2;
      public double IO1_3;
      public double IO2_1;
      public double IO2_2;
      public double IO2_3;
      public double IO3_1;
      public double IO3_2;
      public double IO3_3;
      public double IOR_1;
      public double IOR_2;
      public double IOR_3;
      public double VI1_1;
      public double VI1_2;
      public double VI1_3;
      public double VI2_1;
      public double VI2_2;
      public double VI2_3;
      public double VI3_1;
      public double VI3_2;
      public double VI3_3;
      public double VO1_1;
      public double VO1_2;
      public double VO1_3;
      public double VO2_1;
      public double VO2_2;
      public double VO2_3;
      public double VO3_1;
      public double VO3_2;
      public double VO3_3;
      public double VOR_1;
      public double VOR_2;
      public double VOR_3;
    }

    /// <summary>
    /// Holds arrays and fit-quality structs, so it is meant for managed use rather than a blittable
    /// copy across the interop boundary.
    /// </summary>
    public struct AnalysisData
    {
      public GarteniaPoint[] dataAnalysis;
      public double[] fittingParametersXY;
      public double[] fittingParametersXZ;
      public FitQuality fitQualityY;
      public FitQuality fitQualityZ;
    }

    /// <summary>
    /// Two maps sharing an integer fit id as key: one to a description string, one to the list of
    /// ids grouped under that fit.
    /// </summary>
    public struct FitBreakdown
    {
      public Dictionary<int, string> fitInfo;
      public Dictionary<int, List<int>> idsPerFitID;
    }

    private struct FitDataResult
    {
      public string Par;
      public bool Fixed;
      public double Value;
      public double Error;
      public double Min;
      public double Max;
      public string Unit;
    }

    public struct FitParData
    {
      public double Value;
      public string Par;
      public string Unit;
    }

    public struct FitQuality
    {
      public double CoefficientOfDetermination;
      public double PopulationStandardError;
      public double R;
      public double RSquared;
      public double StandardError;
    }

    /// <summary>
    /// Four ints followed by two doubles, 32 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GarteniaAnalogData
    {
      public int pointid;
      public int cycle;
      public int level;
      public int channel;
      public double X;
      public double E;
    }

    /// <summary>
    /// Implicit values from 0 to 5 in declaration order, so inserting a member renumbers every
    /// later one.
    /// </summary>
    public enum Method
    {
      LinearSweep = 0,
      CyclicVoltammetry,
      Transients,
      ElectroAnalysis,
      Impedance,
      Corrosion
    }

    /// <summary>
    /// UserDefined is -1 and All is 0; the rest count up, so None is 9.
    /// </summary>
    public enum DataPart
    {
      UserDefined = -1,
      All = 0,
      OnlyLevel,
      Cycle,
      Level,
      CH,
      DCH,
      ByChannel,
      OSC,
      IrRatio,
      None
    }

    public enum ChannelType
    {
      None = 0,
      Mux,
      Wex
    }

    /// <summary>
    /// Each member names X, Y and optional Z meanings in that order. Values are implicit from 0, so
    /// the order is significant wherever the number is stored or passed.
    /// </summary>
    public enum DataMeaningType
    {
      XYZ_Ea_Im_Em,
      XYZ_Ea_Im_I2m,
      XYZ_Ia_Em_Im,
      XYZ_T_Im_Em,
      XYZ_T_Im_I2m,
      XYZ_T_Em_Im,
      XYZ_T_Rs_Cs,
      XYZ_F_Z1_Z2,
      XYZ_Ea_Iac,
      XYZ_Ea_DtDe,
      XYZ_Z1_Z2_F,
      XYZ_T_Em,
      XYZ_Ea_Im,
      XYZ_T_Crate_Rp,
      XYZ_T_Im2_Im1,
      XYZ_Ie_Im_T
    }

    /// <summary>
    /// Error is 0 and DisCharging is 6. As a field of GarteniaMeasData it is marshalled as a 4-byte
    /// int.
    /// </summary>
    public enum DeviceState
    {
      Error = 0,
      Idle,
      OVL,
      EIS,
      OCPorRest,
      Charging,
      DisCharging
    }

    /// <summary>
    /// emOverride 0 to HORIZONTAL 3.
    /// </summary>
    public enum ExportMode
    {
      emOverride = 0,
      emAppend,
      SEPARATE,
      HORIZONTAL
    }

    /// <summary>
    /// PF_ALL is 0 and PF_LP_DCH is 6.
    /// </summary>
    public enum PointFilter
    {
      PF_ALL = 0,
      PF_FP_PART,
      PF_LP_PART,
      PF_FP_CYCLE,
      PF_LP_CYCLE,
      PF_LP_CH,
      PF_LP_DCH
    };


    /// <summary>
    /// Members take implicit values from 0 in declaration order, so adding one anywhere but the end
    /// shifts the number of every later member. TechniqueTable refers to these by name, and Zero
    /// marks an unused axis.
    /// </summary>
    public enum Column
    {
      AnalysisFitDataId,
      Analog1,
      Analog2, 
      BCR, 
      Capacitance,
      Capacitance2,
      Charge, 
      Config2,
      Cos3x, 
      Cos3y,
      CosX,
      CosY,
      CR,
      Cs,
      Current,
      Current2,  
      Cycle,
      Data1,
      Data2,
      Date1,
      Date2,
      Default,
      DeviceStatus, 
      Dummy, 
      Duration,
      EnergyEfficiency, 
      Energy,
      EnergyCharge,
      EnergyDischarge,
      Ext,
      Flags, 
      FraQuality,
      Frequency, 
      GainX, 
      GainY,
      HarmonicsHarmonic, 
      HarmonicsFrequency,
      HarmonicsEabs,
      HarmonicsIabs,
      LastEDC, 
      LastIDC,
      ChargeEfficiency,  
      Level,
      MeasurementPartID,
      OCP,
      Ohr, 
      OscilCurrent, 
      OscilIndex, 
      OscilPotential, 
      OverloadE,   
      OverloadI, 
      PointID, 
      Potential, 
      Power,
      Qc, 
      Qd, 
      QcG,
      QdG,
      QcV,
      QdV,
      Rs,
      SequenceDepth, 
      SequenceIndex, 
      Sin3x,   
      Sin3y, 
      SinX,
      SinY, 
      Temperature, 
      Time, 
      Tstep, 
      UserCycle,
      Z1, 
      Z2, 
      Y1, 
      Y2,
      ZAbs,
      Phase,
      Zero,
      Fdn1, 
      Fdn2,
      Fdn3,
      FitParameter,
      CorrosionTime,
      CorrosionRate,
      CorrosionResistance, 
      DtDe, 
      DtDeCorrosion,
      Capacity,
      CapacityWeight,
      CapacityVolume,
      Analog,
      RST,
      DQDE,
      // RalvaBex columns with no other name here
      Ewe,
      Period,
      OsPeriod,
      WorkingElectrodeDevice,
      tag,
      canalog5,
      canalog6,
      canalog7,
      canalog8,
      canalog9,
      Analog_Input4,
      AnalogOut_WE2_E,
      ac_timestamp
    }
    #region GarteniaPointData extended

    /// <summary>
    /// The element type filled by PointDataRead. Pack = 1 makes it 64 bytes: 4 for id, 32 for X, Y,
    /// Z and Q, 20 for the five ints and 8 for MeasValue, so MeasValue sits at offset 56.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GarteniaPointData
    {
      public Int32 id;
      public double X;
      public double Y;
      public double Z;
      public double Q;
      public int Cycle;
      public int Level;
      public int SeqId;
      public int Chan;
      public int MeasPart;
      public double MeasValue;
    }

    #endregion

    /// <summary>
    /// Three doubles followed by an int, 28 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GarteniaPreData
    {
      public double T;
      public double Y;
      public double Z;
      public int MeasPart;
    }

    /// <summary>
    /// ID is a double here, unlike the Int32 id of GarteniaPointData.
    /// </summary>
    public struct GarteniaPointId
    {
      public double ID;
      public double X;
      public double Y;
      public double Z;
    }

    public struct GarteniaPoint
    {
      public double X;
      public double Y;
      public double Z;
    }

    /// <summary>
    /// The point_id span of one measurement part, the kind of range PointDataRead takes as pStart
    /// and pEnd.
    /// </summary>
    public struct ImpedancePart
    {
      public int MeasurementPartId;
      public int PointIdStart;
      public int PointIdEnd;
    }

    public struct ImpedanceBreakdown
    {
      public int ImpedancePart;
      public int Level;
      public int chargeCycle;
    }

    /// <summary>
    /// Lists the channels in use and whether they are Mux or Wex channels. ChannelType.None is 0,
    /// the default for a new struct.
    /// </summary>
    public struct ChannelData
    {
      public int[] UsedChannel;
      public ChannelType ChannelType;
    }


    /// <summary>
    /// Position of one point within cycles, levels, sequence nesting and mux or wex channels,
    /// together with its point id.
    /// </summary>
    public struct CycleIndices
    {
      public int Cycle;
      public int Level;
      public int ChargeCycle;
      public int SequenceIndex;
      public int SequenceDepth;
      public int MuxChannel;
      public int WexChannel;
      public int PointID;
    }

    /// <summary>
    /// Per-point values with CrString and StatusString holding text forms. Its string fields keep
    /// it out of a blittable byte copy, unlike the Pack = 1 structs above.
    /// </summary>
    public struct PointMetaData
    {
      public UInt32 PointID;
      public double CR;
      public double BCR;
      public double Flags;
      public int EOvl;
      public int IOvl;
      public double Time;
      public int Ext;
      public double X;
      public double Current;
      public double Potential;
      // Strings
      public string CrString;
      public string StatusString;
    }

    #endregion
  }
}
