/*
 * Reads measurement data from SQLite connections looked up by an integer hash through
 * GetConnection, and copies it either into caller-supplied arrays of interop structs or into
 * managed summaries. OcpDataCount and PreDataCount run a COUNT through ExecuteScalar with the same
 * WHERE clause as OcpDataRead and PreDataRead, so a caller can size an array from the count before
 * filling it. Point paging first turns page numbers into a point_id range with
 * GetStartEndRowsForPage. GetPointUnpagedData then reads that range and derives relative time,
 * retries, current range and status text for each row. The task methods walk the method table's
 * Tasks.* keys from task 1 up to the Tasks count to recover charge and discharge intervals, loops
 * and impedance sections. The methods that catch exceptions log them and report failure through a
 * bool or a partly filled result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SQLite;
using System.Reflection;
using System.Text;
using NLog;
using System.Diagnostics;

namespace CyvaLix
{
    public static partial class Database
    {
        /// <summary>
        /// Hands the text straight to DataTransformConfig.GetTransformType. The BStr attribute
        /// makes unmanaged callers pass the text as a BSTR.
        /// </summary>
        public static DataTransform.DataTransformType GetDatatransformType([MarshalAs(UnmanagedType.BStr)] string transformText)
        {
            return DataTransform.DataTransformConfig.GetTransformType(transformText);
        }

        /// <summary>
        /// Public entry that only forwards to GetLatestStateInternal, so both return the same state
        /// and task for the same database.
        /// </summary>
        public static DeviceState GetLatestState(
            int dbHash, ref int currentTask)
        {
            return GetLatestStateInternal(dbHash, ref currentTask);
        }

        /// <summary>
        /// Derives the device state from the single newest point in the database and returns that
        /// point's task level through currentTask.
        /// </summary>
        public static DeviceState GetLatestStateInternal(int dbHash, ref int currentTask)
        {
            // Error and task 0 are the results a caller sees when the connection is missing, when
            // no point row exists, or when no label rule below matches.
            DeviceState state = DeviceState.Error;
            currentTask = 0;
            SQLiteConnection conn = GetConnection(dbHash);

            if (conn == null)
                return state;

            // Only the point with the highest point_id in the whole database is read; there is no
            // measurement filter. Bit 32 of statusbyte gives eovl and bit 4 gives iovl, each as 0
            // or 1, so statusbyte 36 sets both. Label, mode and tech come from method keys built
            // from the part's level: level 2 looks up 'Tasks.Label[2]'. A missing label becomes
            // 'CH', and a missing mode or tech becomes an empty string, so the string reads below
            // get a value.
            string sqlStatement = @"SELECT 
	                        (p.statusbyte & 32) == 32 as eovl,
                            (p.statusbyte & 4) == 4 as iovl,
	                        IFNULL(m_label.v, 'CH') as label,
	                        IFNULL(m_mode.v, '') as mode,
                            IFNULL(m_tech.v, '') as tech,
                            mp.level
                        FROM 
	                        point p
	                    LEFT JOIN measurementpart mp ON mp.measurementpart_id = p.measurementpart_id
	                    LEFT JOIN method m_label ON m_label.k = 'Tasks.Label['||mp.level||']'
                        LEFT JOIN method m_mode ON m_mode.k = 'Tasks.Mode[' || mp.level || ']'
                        LEFT JOIN method m_tech ON m_tech.k = 'Tasks.Tech[' || mp.level || ']'
                        ORDER BY
                            p.point_id DESC
                        LIMIT 1";

            using (SQLiteCommand cmd = new SQLiteCommand(sqlStatement, conn))
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        // Either overload flag alone is enough to report OVL.
                        bool OVL = rdr.GetInt32(0) == 1 || rdr.GetInt32(1) == 1;
                        string Label = rdr.GetString(2);
                        string Mode = rdr.GetString(3);
                        string tech = rdr.GetString(4);
                        currentTask = rdr.GetInt32(5);

                        // The checks run in priority order: overload beats EIS, EIS beats OCP or
                        // rest, and rest beats charging and discharging. A label starting with 'N'
                        // counts as rest even when the mode is not OCP.
                        if (OVL)
                        {
                            state = DeviceState.OVL;
                        }
                        else if (tech.StartsWith("EIS"))
                        {
                            state = DeviceState.EIS;
                        }
                        else if (Mode.StartsWith("OCP") || Label.StartsWith("N"))
                        {
                            state = DeviceState.OCPorRest;
                        }
                        else if (Label.StartsWith("CH"))
                        {
                            state = DeviceState.Charging;
                        }
                        else if (Label.StartsWith("DCH"))
                        {
                            state = DeviceState.DisCharging;
                        }
                    }
                    else
                    {
                        // The table holds no point row, so Error and task 0 are returned.
                        logger.Debug("No state information found: {0}", conn.FileName);
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Copies the pointfra row of one point into FraData, one column per slot. It returns true
        /// only when the connection exists and that row is found.
        /// </summary>
        public static bool FraDataRead(int dbHash, uint pointid, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3), In, Out] GarteniaFraData[] FraData, int length)
        {
            bool ret = false;
            SQLiteConnection conn = GetConnection(dbHash);
            if (conn != null)
            {
                // The 32 columns are listed in slot order: column i of this SELECT goes into
                // FraData[i].Val, so reordering them shifts every slot.
                string sqlStatement = String.Format(@"select 
                                    f,
                                    cr,
                                    devicestatus,
                                    gainx,
                                    gainy,
                                    config2,
                                    lastedc,
                                    lastidc,
                                    ocp,
                                    date1,
                                    date2,
                                    bcr,
                                    z1,
                                    z2,
                                    f15,
                                    f16,
                                    cosx,
                                    sinx,
                                    cosy,
                                    siny,
                                    duration,
                                    f22,
                                    f23,
                                    cos3x,
                                    sin3x,
                                    cos3y,
                                    sin3y,
                                    data1,
                                    data2,
                                    fraquality,
                                    ohr,
                                    dummy
                                from 
                                    pointfra where point_id = {0}", pointid);

                using (SQLiteCommand cmd = new SQLiteCommand(sqlStatement, conn))
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // Without a pointfra row, the array is left untouched and false is
                        // returned.
                        ret = rdr.Read();

                        if (ret)
                        {
                            // Copies at most 32 values and at most length values. With length 10,
                            // slots 0 to 9 get f through date1 and every later slot keeps its old
                            // value. Every column is read as a double.
                            for (int i = 0; i < Math.Min(length, 32); i++)
                            {
                                FraData[i].Val = rdr.GetDouble(i);
                            }
                        }
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Fills element 0 of the array with the database's latest state and task plus the first
        /// Time/Current/Potential point of measId.
        /// </summary>
        public static bool MeasDataRead(int dbHash, int measId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3), In, Out] GarteniaMeasData[] unmanagedArray, uint length)
        {

            logger.ConditionalTrace("> MeasDataRead {0}", measId);
            // length is reset here and is not used afterwards; only element 0 is ever written.
            length = 0;
            bool ret = false;
            try
            {
                int currenttask = 1;
                // The state and task describe the newest point of the whole database, not of
                // measId. The preset task 1 is always replaced, because GetLatestStateInternal
                // sets the task to 0 before anything else.
                unmanagedArray[0].LastStat = GetLatestStateInternal(dbHash, ref currenttask);
                unmanagedArray[0].currentTask = currenttask;

                GarteniaPoint[] points = new GarteniaPoint[] {};
                int measparts = 1;
                int totalsize;
                string xyzinuts;
                // Asks GetDataXYZInternalNew for Time, Current and Potential as X, Y and Z over
                // DataPart.All, with measparts 1 and 0. Only points[0] is used afterwards.
                ret = GetDataXYZInternalNew(dbHash,
                                                Convert.ToInt32(measId),
                                                Column.Time,
                                                Column.Current,
                                                Column.Potential,
                                                DataPart.All,
                                                measparts,
                                                0,
                                                out points,
                                                out totalsize,
                                                out xyzinuts);
                // When the read fails, Time, Current and Potential in element 0 keep their earlier
                // values, while the state fields are already written.
                if (ret)
                {
                    unmanagedArray[0].Time = points[0].X;
                    unmanagedArray[0].Current = points[0].Y;
                    unmanagedArray[0].Potential = points[0].Z;
                }

            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed. ret is returned as it stood, so it can be
                // true when the exception came after the data read.
                logger.Fatal(e, "Exception in MeasDataRead");
            }

            logger.ConditionalTrace("< MeasDataRead {0}", ret.ToString());

            return ret;
        }

        #region ocp
        /// <summary>
        /// Puts the number of OCP rows of one measurement into querySize, for sizing the array
        /// passed to OcpDataRead.
        /// </summary>
        public static bool OcpDataCount(
            int dbHash,
            uint measId,
            ref uint querySize)
        {
            logger.ConditionalTrace("> OcpPreDataCount");

            // COUNT(ocp.t) skips rows whose t is NULL, while OcpDataRead copies every row of the
            // measurement.
            string stm = String.Format("SELECT Count(ocp.t) " +
                                       "from ocp " +
                                       "WHERE ocp.measurement_id = {0}", measId);

            // ExecuteScalar writes the scalar into querySize and returns whether that worked.
            bool ret = ExecuteScalar(dbHash, stm, ref querySize);

            logger.ConditionalTrace("< OcpDataCount {0} size={1}", ret.ToString(), querySize);

            return ret;
        }

        /// <summary>
        /// Copies every OCP row of the measurement into consecutive elements of the array, starting
        /// at element 0.
        /// </summary>
        public static bool OcpDataRead(int dbHash, int measId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3), In, Out] GarteniaOcpData[] unmanagedArray, uint length)
        {

            logger.ConditionalTrace("> OcpDataRead {0}", measId);
            // length is reused as the write index from 0; the incoming value does not bound the
            // loop. An array shorter than the row count throws at the index, and the catch logs it
            // and returns false after the earlier elements were written.
            length = 0;
            bool ret = false;
            try
            {
                SQLiteConnection conn = GetConnection(dbHash);
                if (conn != null)
                {
                    // There is no ORDER BY, so rows arrive in whatever order SQLite returns them.
                    string sqlStatement = String.Format(
                    @"SELECT ocp.measurement_id, ocp.t, ocp.e " +
                    "FROM ocp " +
                    "WHERE ocp.measurement_id = {0}",
                    measId);

                    using (SQLiteCommand cmd = new SQLiteCommand(sqlStatement, conn))
                    {
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {

                            while (rdr.Read())
                            {
                                unmanagedArray[length].PartId = rdr.GetInt32(0);
                                unmanagedArray[length].T = rdr.GetDouble(1);
                                unmanagedArray[length].E = rdr.GetDouble(2);

                                length++;
                            }
                        }
                    }
                    // true once the query ran, even when the measurement has no OCP rows.
                    ret = true;
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in OcpDataRead");
            }

            logger.ConditionalTrace("< OcpDataRead {0}", ret.ToString());

            return ret;
        }

        #endregion

        #region point

        /// <summary>
        /// Finds the smallest and largest point_id on one page of a measurement's points, counting
        /// pages from 1 in point_id order.
        /// </summary>
        private static void GetStartEndRowsForPage(
            SQLiteConnection conn, 
            int measurementId, 
            uint PageNo, 
            uint RowsPerPage,
            out int start,
            out int end)
        {
            start = 0;
            end = 0;
            
            // The inner query lists the first RowsPerPage*(PageNo-1) point ids of the measurement.
            // The outer query takes the next RowsPerPage ids not in that list, and the aggregate
            // returns their min and max. With RowsPerPage 100 and PageNo 3, rows 1 to 200 are
            // skipped and the ids of rows 201 to 300 bound the page.
            string sqlStatement = string.Format(
                @"SELECT min(point_id), max(point_id) 
                                From (select * from point p
                                LEFT JOIN measurementpart mp on p.measurementpart_id = mp.measurementpart_id
                                WHERE mp.measurement_id = {0}
                                and p.point_id not in (SELECT p.point_id
					                                From point p
					                                LEFT JOIN measurementpart mp on p.measurementpart_id = mp.measurementpart_id
					                                WHERE mp.measurement_id = {1} ORDER BY p.point_id
					                                Limit {2})
                                ORDER BY p.point_id
                                Limit {3})",
                                measurementId,
                                measurementId,
                                RowsPerPage * (PageNo - 1),
                                RowsPerPage);

            using (SQLiteCommand cmd = new SQLiteCommand(sqlStatement, conn))
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    // An aggregate SELECT yields one row, so this branch is where start and end
                    // get their values.
                    if (rdr.Read())
                    {
                        start = rdr.GetInt32(0);
                        end = rdr.GetInt32(1);
                    }
                }
            }
         }


        /// <summary>
        /// Turns an inclusive page span into one point_id range and reads the rows of that range
        /// into data through GetPointUnpagedData.
        /// </summary>
        public static bool GetPointPagedData(
            int dBHash,
            int measurementId,
            uint StartPage,
            uint EndPage,
            uint RowsPerPage,
            [MarshalAs(UnmanagedType.LPArray), In, Out] PointPagedData[] data,
            ref int count)
        {
            logger.ConditionalTrace("> GetPointPagedData StartPage={0}, EndPage={1}, RowsPerPage={2}", 
                StartPage, EndPage, RowsPerPage);

            bool ret = false;
            try
            {
                int startpoint;
                int endpoint;
                SQLiteConnection conn = GetConnection(dBHash);
                if (conn != null)
                {

                    // Page order does not matter: pages 5 to 2 are read as pages 2 to 5.
                    if(StartPage > EndPage)
                    {
                        uint swap = StartPage;
                        StartPage = EndPage;
                        EndPage = swap;
                    }

                    // The start id always comes from the first page. The end id also comes from it
                    // unless the pages differ, in which case the call below replaces it.
                    GetStartEndRowsForPage(conn, measurementId, StartPage, RowsPerPage, out startpoint, out endpoint);
                    if(StartPage != EndPage )
                    {
                        int startPageEnd;
                        // Only the end id of the last page is kept; its start id goes into a local
                        // that is not read.
                        GetStartEndRowsForPage(conn, measurementId, EndPage, RowsPerPage, out startPageEnd, out endpoint);
                    }

                    // The length of data is its capacity. At most that many rows are copied,
                    // even when the id range spans several pages.
                    count = data.Length;
                    // count comes back as the number of rows GetPointUnpagedData wrote; ret is
                    // false when no row was written.
                    ret = GetPointUnpagedData(dBHash, measurementId, startpoint, endpoint, data, ref count);
                }

            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in GetPointMetadata");
            }

            logger.ConditionalTrace("< GetPointMetadata {0}", ret.ToString());

            return ret;
        }

        /// <summary>
        /// Reads the points whose point_id lies between StartPoint and EndPoint, inclusive, into
        /// data and derives the text fields for each row.
        /// </summary>
        public static bool GetPointUnpagedData(
            int dBHash,
            int measurementId,
            int StartPoint,
            int EndPoint,
            [MarshalAs(UnmanagedType.LPArray), In, Out] PointPagedData[] data,
            ref int count)
        {
            bool ret = false;
            // The data meaning of the measurement decides the SQL expressions GetE and GetI return
            // for potential and current. Their 'p.' column prefix is rewritten to 'pf.' so they
            // name the alias of point_expanded_status in the query.
            DataMeaningType datameaningtype = GetDataMeaning(dBHash, measurementId);
            String sqlEx = GetE(datameaningtype).Replace("p.", "pf.");
            String sqlIxx = GetI(datameaningtype).Replace("p.", "pf.");

            // count goes in as the capacity of data and comes out as the number of rows written:
            // 500 in with 120 matching rows gives 120 out.
            int datalen = count;
            count = 0;

            try
            {
                SQLiteConnection conn = GetConnection(dBHash);
                if (conn != null)
                {
                    // Either order of the bounds reads the same range.
                    if (StartPoint > EndPoint)
                    {
                        int swap = StartPoint;
                        StartPoint = EndPoint;
                        EndPoint = swap;
                    }

                    // The relative time of each row is taken from the point before it in the
                    // same measurement, also when that point lies before the requested range.
                    string sqlStatement = String.Format(
                    @"SELECT
                                    pf.point_id,
                                    mp.measurement_id,
                                    mp.cycle,
                                    mp.level,
                                    pf.cr,
                                    pf.flags,
                                    pf.bcr,
                                    pf.eovl,
                                    pf.iovl,
                                    pf.t,
                                    pf.t - IFNULL((SELECT pp.t FROM point_expanded_status pp LEFT JOIN measurementpart mpp ON pp.measurementpart_id = mpp.measurementpart_id WHERE mpp.measurement_id = mp.measurement_id AND pp.point_id < pf.point_id ORDER BY pp.point_id DESC LIMIT 1), 0) rel_time,
                                    {0},
                                    {1},
									IFNULL(fra.f,0) [f],
									IFNULL(fra.z1,0) [z1],
									IFNULL(fra.z2,0) [z2]
                                    FROM point_expanded_status pf
                                    LEFT JOIN measurementpart mp ON pf.measurementpart_id = mp.measurementpart_id
                                    LEFT JOIN pointfra fra ON pf.point_id = fra.point_id
                                    WHERE pf.point_id >= {2} and pf.point_id <= {3}",
                    sqlEx,
                    sqlIxx,
                    StartPoint,
                    EndPoint);

                    // get boost type to convert cr to right index
                    object boostType = RunQuery(conn, "SELECT v FROM method WHERE k='_BoostType'");
                    // With no _BoostType row, 0 is handed to GetCurrentRangeText.
                    int boostTypeInt = 0;
                    if (boostType != null)
                        boostTypeInt = Convert.ToInt32(boostType);
                    // The WHERE clause tests only the point_id range. The pointfra columns f, z1
                    // and z2 read as 0 for points that have no pointfra row.
                    using (SQLiteCommand cmd = new SQLiteCommand(sqlStatement, conn))
                    {
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            // Stops at the capacity even when more rows remain. Read runs before
                            // the count test, so one further row may be fetched but is not stored.
                            while(rdr.Read() && count < datalen)
                            {
                                // Columns are read in SELECT order through the running index i, so
                                // adding or moving a column in the query means moving the matching
                                // read here.
                                int i = 0;
                                PointPagedData d = new PointPagedData();
                                d.PointID = (UInt32)rdr.GetInt32(i++);
                                d.MeasId = (UInt32)rdr.GetInt32(i++);
                                d.Cycle = (UInt32)rdr.GetInt32(i++);
                                d.Task = (UInt32)rdr.GetInt32(i++);
                                int cr = rdr.GetInt32(i++);
                                d.Flags = rdr.GetDouble(i++);
                                int retries = rdr.GetInt32(i++);
                                d.EOvl = rdr.GetInt32(i++);
                                d.IOvl = rdr.GetInt32(i++);
                                d.Time = rdr.GetDouble(i++);
                                d.RelativeTime = rdr.GetDouble(i++);
                                d.Potential = rdr.GetDouble(i++);
                                d.Current = rdr.GetDouble(i++);
                                d.Frequency = rdr.GetDouble(i++);
                                d.Z1 = rdr.GetDouble(i++);
                                d.Z2 = rdr.GetDouble(i++);

                                // The retry count is the bcr value with its low four bits dropped:
                                // bcr 53 (0x35) gives 3.
                                d.retries = retries >> 4;

                                // calc dependant fields
                                d.CurrentRange = GetCurrentRangeText((uint)cr, boostTypeInt);
                                 // Flags is stored as a double and truncated to int for the status
                                 // text.
                                 d.StatusString = GetStatusString((int)d.Flags);

                                data[count] = d;
                                count++;
                            }

                            // false when no row fell in the range or the capacity was 0.
                            ret = count > 0;
                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception in GetPointMetadata");
            }

            return ret;
        }

        #endregion

        #region pre treatment

        /// <summary>
        /// Puts the number of pretreatment rows of one measurement into querySize, counting only
        /// rows whose t is not NULL.
        /// </summary>
        public static bool PreDataCount(int dbHash, uint measId, ref uint querySize)
        {

            logger.ConditionalTrace("> PreDataCount");


            string stm = String.Format("SELECT Count(pretreatment.t) " +
                                       "from pretreatment " +
                                       "WHERE pretreatment.measurement_id = {0}",
                                        measId);

           bool ret = ExecuteScalar(dbHash, stm, ref querySize);

            logger.ConditionalTrace("< PreDataCount {0} size={1}", ret.ToString(), querySize);


            return ret;
        }

        /// <summary>
        /// Copies every pretreatment row of the measurement into consecutive elements of the array.
        /// The part id column depends on the database version.
        /// </summary>
        public static bool PreDataRead(int dbHash, int measId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3), In, Out] GarteniaPreData[] unmanagedArray, uint length)
        {

            logger.ConditionalTrace("> PreDataRead {0}", measId); 
            length = 0;
            bool ret = false;
            try
            {
                SQLiteConnection conn = GetConnection(dbHash);
                if (conn != null)
                {
                    // For versions below 8 the query selects the constant 1 in place of
                    // pretreatment.measurementpart_id, so every row reports part 1.
                    int version = GetDatabaseVersion(conn);

                    string sqlStatement = "";

                    if (version >= 8)
                    {
                        sqlStatement = String.Format(
                        @"SELECT pretreatment.t, pretreatment.y, pretreatment.z, pretreatment.measurementpart_id " +
                        "FROM pretreatment " +
                        "WHERE pretreatment.measurement_id = {0}",
                        measId);
                    }
                    else
                    {
                        sqlStatement = String.Format(
                        @"SELECT pretreatment.t, pretreatment.y, pretreatment.z, 1 " +
                        "FROM pretreatment " +
                        "WHERE pretreatment.measurement_id = {0}",
                        measId);
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(sqlStatement, conn))
                    {
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {


                            // As in OcpDataRead, length is the write index and the array must hold
                            // every row; a shorter one throws, and the catch logs it and returns
                            // false.
                            while (rdr.Read())
                            {
                                unmanagedArray[length].T = rdr.GetDouble(0);
                                unmanagedArray[length].Y = rdr.GetDouble(1);
                                unmanagedArray[length].Z = rdr.GetDouble(2);
                                unmanagedArray[length].MeasPart = rdr.GetInt32(3);

                                // Each copied value gets its own trace line, so tracing a large
                                // measurement writes three lines per row.
                                logger.ConditionalTrace("< PreDataRead {0}", unmanagedArray[length].T);
                                logger.ConditionalTrace("< PreDataRead {0}", unmanagedArray[length].Y);
                                logger.ConditionalTrace("< PreDataRead {0}", unmanagedArray[length].Z);

                                length++;
                            }
                        }
                    }
                    // true once the query ran, even with no rows.
                    ret = true;
                }

            }
            catch (Exception e)
            {
                logger.Fatal(e, "Exception in PreDataRead");
            }

            logger.ConditionalTrace("< PreDataRead {0}", ret.ToString());


            return ret;
        }

        #endregion


        /// <summary>
        /// Builds the text from the executing assembly: its name, the word version, then its
        /// four-part version number.
        /// </summary>
        public static string Version()
        {
            logger.ConditionalTrace("> Version");

            string ret = String.Format("{0} version {1}", Assembly.GetExecutingAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Version.ToString());

            logger.ConditionalTrace("< Version {0}", ret);

            return ret;
        }

        /// <summary>
        /// Always returns 1, with a trace line on entry and on exit.
        /// </summary>
        public static int TestInteger()
        {
            logger.ConditionalTrace("> TestInteger");
            logger.ConditionalTrace("< TestInteger");
            return 1;
        }

        /// <summary>
        /// Appends " test" to the caller's string and returns it through ref, so "abc" comes back
        /// as "abc test".
        /// </summary>
        public static void TestString([MarshalAs(UnmanagedType.BStr)] ref string test)
        {
            logger.ConditionalTrace("> TestString {0}", test);
            test += " test";
            logger.ConditionalTrace("< TestString {0}", test);
        }

        /// <summary>
        /// Reports the highest point id, highest usercycle and highest measurementpart id of the
        /// database as counts.
        /// </summary>
        public static bool GetNumberOf(int DbHash, ref uint points, ref uint usercycles, ref uint parts)
        {
            logger.ConditionalTrace("> GetNumberOf");

            // The maxima stand in for counts, so gaps in the ids are included: point ids 1, 2 and
            // 5 report 5 points.
            bool ret = ExecuteScalar(DbHash, "SELECT MAX(point_id) FROM point AS Np;", ref points);
            // &= does not short-circuit, so every query runs and fills its ref even after an
            // earlier failure. ret is true only if all of them succeed.
            ret &= ExecuteScalar(DbHash, "SELECT MAX(usercycle) FROM measurementpart AS Nc;", ref usercycles);
            ret &= ExecuteScalar(DbHash, "SELECT MAX(measurementpart_id) FROM measurementpart AS Mp;", ref parts);

            logger.ConditionalTrace("< GetNumberOf {0} np={1} nuc={2} mp={3}", ret.ToString(), points, usercycles, parts);

            return ret;
        }

        /// <summary>
        /// Same maxima as GetNumberOf plus the highest cycle, and totalCycles from
        /// GetNumberOfMethodCyclesInternal; every call runs whatever the earlier ones returned.
        /// </summary>
        public static bool GetNumberOfAllInfo(int DbHash, ref uint points, ref uint cycles, ref uint usercycles, ref uint totalCycles, ref uint parts)
        {
            logger.ConditionalTrace("> GetNumberOfAllInfo");

            bool ret = ExecuteScalar(DbHash, "SELECT MAX(point_id) FROM point AS Np;", ref points);
            ret &= ExecuteScalar(DbHash, "SELECT MAX(usercycle) FROM measurementpart AS Nc;", ref usercycles);
            ret &= ExecuteScalar(DbHash, "SELECT MAX(cycle) FROM measurementpart AS Nc;", ref cycles);
            ret &= ExecuteScalar(DbHash, "SELECT MAX(measurementpart_id) FROM measurementpart AS Mp;", ref parts);
            ret &= GetNumberOfMethodCyclesInternal(DbHash, ref totalCycles);

            logger.ConditionalTrace("< GetNumberOf {0} np={1} nuc={2} nc={3} mp={4}", ret.ToString(), points, usercycles, cycles, parts);

            return ret;
        }

        /// <summary>
        /// Highest usercycle among the parts of one measurement, written into cycles.
        /// </summary>
        public static bool GetNumberOfUserCycles(int DbHash, int measuremenId, ref uint cycles)
        {
            logger.ConditionalTrace("> GetNumberOfUserCycles {0}", measuremenId);

            string stm = String.Format("SELECT MAX(usercycle) FROM measurementpart WHERE measurement_id={0}", measuremenId);
            bool ret = ExecuteScalar(DbHash, stm, ref cycles);

            logger.ConditionalTrace("< GetNumberOfUserCycles {0} cycles={1}", ret.ToString(), cycles);


            return ret;
        }

        public static bool GetCyclesInMeasurement(int DbHash, int measuremenId, ref uint cycles)
        {
            return true;
        }

        /// <summary>
        /// Forwards to GetNumberOfTotalCyclesInternal with the last argument set to true.
        /// </summary>
        public static bool GetNumberOfTotalCycles(int DbHash, int measuremenId, ref uint cycles)
        {
            return GetNumberOfTotalCyclesInternal(DbHash, measuremenId, ref cycles, true);
        }

        /// <summary>
        /// Reads the measurement's 'Tasks' method value as the task count. The bool from
        /// ExecuteScalar is ignored; if the value is never written, the start value 0 is returned
        /// and the task loops in GetUserCyclesPerCycle and GetTaskDistribution run no pass.
        /// </summary>
        private static int GetNumberOfTasks(int DbHash, int measurementId)
        {
            uint numberOfTasks = 0;
            ExecuteScalar(DbHash, $"SELECT v FROM method WHERE measurement_id={measurementId} AND k='Tasks'", ref numberOfTasks);
            return (int)numberOfTasks;
        }

        /// <summary>
        /// Counts the charge-then-discharge pairs in the measurement's task labels.
        /// </summary>
        public static bool GetUserCyclesPerCycle(int DbHash, int measurementId, ref uint UserCyclesPerCycle)
        {
            logger.ConditionalTrace("> GetUserCyclesPerCycle {0}", measurementId);

            bool hasCharge = false;
            int cyclesCounter = 0;
            try
            {
                SQLiteConnection conn = GetConnection(DbHash);

                int numberOfTasks = GetNumberOfTasks(DbHash, measurementId);
                if (numberOfTasks > 0)
                {
                    // Labels are read for tasks 1 to the task count. A pair needs a CH1:/CH2:
                    // label followed later by DCH1:/DCH2:, and the loop does not follow loop
                    // repeats. Labels CH1:, X, DCH1:, CH2:, DCH2: give 2. A DCH before any CH
                    // counts nothing, and two CH labels before one DCH count once.
                    for (int i = 1; i <= numberOfTasks; i++)
                    {
                        object result = RunQuery(conn, string.Format("SELECT v FROM method WHERE k='Tasks.Label[{0}]' AND measurement_id={1}", i, measurementId));
                        if (result != null)
                        {
                            if ((string)result == "CH1:" || (string)result == "CH2:")
                            {
                                hasCharge = true;
                            }
                            if (hasCharge && ((string)result == "DCH1:" || (string)result == "DCH2:"))
                            {
                                hasCharge = false;
                                cyclesCounter++;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception, false is returned and UserCyclesPerCycle is left unchanged.
                logger.Error(e, "Exception in GetUserCyclesPerCycle");
                return false;
            }
            UserCyclesPerCycle = (uint)cyclesCounter;

            logger.ConditionalTrace("> GetUserCyclesPerCycle {0}", UserCyclesPerCycle);
            
            return true;
        }

        /// <summary>
        /// Builds, from the calculation database, a map from analysis id to its list of fit
        /// parameters with name, value and unit.
        /// </summary>
        public static Dictionary<int, List<FitParData>> GetFitParData(int DbHash)
        {
            SQLiteConnection conn = GetCalcDBConnection(DbHash);
            Dictionary<int, List<FitParData>> measFinValuesMap = new Dictionary<int, List<FitParData>>();
            try
            {                
                bool hasAnalysisData = false;
                string queryAnaData = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = 'analysis_data'";
                // The table check looks only at whether sqlite_master returned a row for
                // analysis_data; without that table the map is returned empty.
                RunQueryReader(conn, queryAnaData, reader => {
                    hasAnalysisData = reader.HasRows;
                });
                if (hasAnalysisData)
                {
                    // Analysis ids are walked from 1 to the highest analysis_id, and each id gets
                    // a list.
                    object meas_count = RunQuery(conn, "SELECT max(analysis_id) FROM analysis_data");
                    if (meas_count != null)
                    {
                        for(int i=1; i <= Convert.ToInt32(meas_count); ++i)
                        {
                            // The number of parameters comes from the key Fit, read once per
                            // analysis id by a query with no analysis_id condition.
                            object optAlg = RunQuery(conn, "SELECT v FROM analysis_data WHERE k=\"Fit\"");
                            measFinValuesMap.Add(i, new List<FitParData>());
                            for (int j = 1; j <= Convert.ToInt32(optAlg); ++j)
                            {
                                List<string> queryList = new List<string> {
                                    string.Format("SELECT v FROM analysis_data WHERE k=\"Fit.Par[{0}]\" AND analysis_id={1}", j, i),
                                    string.Format("SELECT v FROM analysis_data WHERE k=\"Fit.Value[{0}]\" AND analysis_id={1}", j, i),
                                    string.Format("SELECT v FROM analysis_data WHERE k=\"Fit.Unit[{0}]\" AND analysis_id={1}", j, i)
                                };
                                List<object> fitParData = RunQuerySet(conn, queryList);
                                // The value text is parsed with the invariant culture, so "1.5e-3"
                                // reads as 0.0015 under any system locale. The fitParData results
                                // are taken in the order of queryList: name, value, unit.
                                measFinValuesMap[i].Add(new FitParData() { Par = (string)fitParData[0], Value = Convert.ToDouble((string)fitParData[1], System.Globalization.CultureInfo.InvariantCulture), Unit = (string)fitParData[2] });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the walk; the ids filled so far stay in the returned map.
                logger.Error(e, "Exception in GetFitParData");
            }
            return measFinValuesMap;
        }

        public static List<int> GetMeasurementIDs(int dbHash)
        {
            // Ids come from measurementpart, so a measurement with no parts is not listed.
            string queryMeasPart = "SELECT DISTINCT(measurement_id) FROM measurementpart";
            List<int> ids = new List<int>();
            try
            {
                RunQueryReader(GetConnection(dbHash), queryMeasPart, reader => {
                    while (reader.Read())
                    {
                        ids.Add(reader.GetInt32(0));
                    }
                });
            }
            catch (Exception e)
            {
                // On an exception, the ids read up to that point are returned.
                logger.Error(e, "Exception in GetMeasurementIDs");
            }
            return ids;
        }

        //Methods extraction for Secondary Data
        public static TaskDistribution GetTaskDistribution(int DbHash, int measurementId)
        {
            // Walks tasks 1 to the task count, repeating loop bodies. It groups task indexes by
            // charge interval, splits them into charge and discharge lists, and numbers each EIS
            // or DC+AC task as an impedance part. Errors are logged, and whatever was gathered is
            // still returned.
            int numchgintervalsCounter = 0; //Variable for "Cycles" output
            int numberOfTasks = 0;
            // numCycl holds the task index of the LoopStart being repeated.
            int numCycl = 0;
            // ImpedanceCycle counts the passes still to run through the current loop, taken from
            // Tasks.Cycles of its LoopStart.
            int ImpedanceCycle = 0;
            // Impedance parts are numbered from 1 and grow over every pass, repeats included.
            int ImpedancePart = 1;
            // block is true from a CH label up to the matching DCH label; block2 is true from that
            // DCH label up to the next CH label.
            bool block = false;
            bool block2 = false;
            bool inCycle = false;
            //Dictionary to store the distribution of every measurement       
            Dictionary<int, List<int>> IntervalsPerNumberOfCalculation = new Dictionary<int, List<int>>();

            //Dictionary to store the charge taks from a measurement
            Dictionary<int, List<int>> ChargeTasksPerCycleTemp = new Dictionary<int, List<int>>();

            //Dictionary to store the discharge taks from a measurement
            Dictionary<int, List<int>> DisChargeTasksPerCycleTemp = new Dictionary<int, List<int>>();

            Dictionary<int, List<ImpedanceBreakdown>> ImpedanceDistributionTemp = new Dictionary<int, List<ImpedanceBreakdown>>();

            Dictionary<int, List<ImpedanceBreakdown>> CycleImpedanceBreakdown = new Dictionary<int, List<ImpedanceBreakdown>>();


            try
            {

                SQLiteConnection conn = GetConnection(DbHash);

                // With no tasks, every map stays empty and the loop below runs no pass.
                numberOfTasks = GetNumberOfTasks(DbHash, measurementId);

                if (numberOfTasks > 0)
                {

                    for (int i = 1; i <= numberOfTasks; i++)
                    {                       


                        object result = RunQuery(conn, string.Format("SELECT v FROM method WHERE k='Tasks.Loop[{0}]' AND measurement_id={1}", i, measurementId));
                        if (result != null)
                        {
                            // A loop is entered only when none is active and the LoopStart lies
                            // after the last one entered. On a repeat pass the same LoopStart is
                            // seen while inCycle is still true, so the pass count is not reread.
                            if (!inCycle && numCycl < i && (string)result == "LoopStart")
                            {
                                object cycleNumber = RunQuery(conn, string.Format("SELECT v FROM method WHERE k='Tasks.Cycles[{0}]' AND measurement_id={1}", i, measurementId));
                                inCycle = true;
                                numCycl = i;
                                // The Tasks.Cycles value must be an integer string; a missing or
                                // non-numeric value throws, which ends the walk through the catch.
                                ImpedanceCycle = int.Parse((string)cycleNumber);

                            }


                        }

                        object result1 = RunQuery(conn, string.Format("SELECT v FROM method WHERE k='Tasks.Label[{0}]' AND measurement_id={1}", i, measurementId));
                        if (result1 != null)
                        {
                            //Counter for number of charge intervals
                            if (!block && ((string)result1 == "CH1:" || (string)result1 == "CH2:"))
                            {
                                // A CH label opens a new charge interval only when none is open,
                                // so CH1: followed by CH2: stays one interval.
                                block = true;
                                block2 = false;
                                numchgintervalsCounter++;
                            }

                            //Collect each calculation given the cycle its from                            
                            if (!IntervalsPerNumberOfCalculation.ContainsKey(numchgintervalsCounter))
                            {
                                IntervalsPerNumberOfCalculation.Add(numchgintervalsCounter, new List<int>());
                            }
                            // Each labelled task goes under the current interval number; tasks
                            // before the first CH label land under key 0. Tasks without a label
                            // are skipped by all of this grouping.
                            IntervalsPerNumberOfCalculation[numchgintervalsCounter].Add(i);


                            //Collecting the discharge calculations
                            if (block2)
                            {
                                // After a DCH label, every labelled task up to the next CH label
                                // counts as discharge. The list exists already, since it was
                                // created when that DCH label was seen.
                                DisChargeTasksPerCycleTemp[numchgintervalsCounter].Add(i);
                            }
                            // Labels CH1:, A, DCH1:, B, CH2: give charge {1:[1,2], 2:[5]},
                            // discharge {1:[3,4]} and intervals {1:[1,2,3,4], 2:[5]}. The CH task
                            // itself is a charge task.
                            if (block)
                            {
                                //Collecting the charge calculations to be separated for each numchgintervalsCounter
                                if ((string)result1 == "DCH1:" || (string)result1 == "DCH2:")
                                {
                                    if (!DisChargeTasksPerCycleTemp.ContainsKey(numchgintervalsCounter))
                                    {
                                        DisChargeTasksPerCycleTemp.Add(numchgintervalsCounter, new List<int>());
                                    }
                                    // The DCH task opens the discharge run and is its first entry.
                                    DisChargeTasksPerCycleTemp[numchgintervalsCounter].Add(i);
                                    block = false;
                                    block2 = true;
                                }
                                else
                                {
                                    if (!ChargeTasksPerCycleTemp.ContainsKey(numchgintervalsCounter))
                                    {
                                        ChargeTasksPerCycleTemp.Add(numchgintervalsCounter, new List<int>());
                                    }
                                    ChargeTasksPerCycleTemp[numchgintervalsCounter].Add(i);
                                }



                            }

                        }

                        //Collecting the indexes for each EIS Section
                        object result2 = RunQuery(conn, string.Format("SELECT v FROM method WHERE k='Tasks.Tech[{0}]' AND measurement_id={1}", i, measurementId));
                        if (result2 != null)
                        {
                            // Only the exact tech texts EIS and DC+AC start an impedance part.
                            if ((string)result2 == "EIS" || (string)result2 == "DC+AC")
                            {
                                if (!ImpedanceDistributionTemp.ContainsKey(ImpedancePart))
                                {
                                    ImpedanceDistributionTemp.Add(ImpedancePart, new List<ImpedanceBreakdown>());
                                }
                                // Each impedance part keeps its task level and the charge interval
                                // it falls in. CycleImpedanceBreakdown below indexes the same
                                // tasks the other way, by interval, with their part numbers.
                                ImpedanceDistributionTemp[ImpedancePart].Add(new ImpedanceBreakdown { Level = i, chargeCycle = numchgintervalsCounter});

                                if (!CycleImpedanceBreakdown.ContainsKey(numchgintervalsCounter))
                                {
                                    CycleImpedanceBreakdown.Add(numchgintervalsCounter, new List<ImpedanceBreakdown>());
                                }
                                CycleImpedanceBreakdown[numchgintervalsCounter].Add(new ImpedanceBreakdown { Level = i, ImpedancePart = ImpedancePart});

                                ImpedancePart++;
                            }
                        }

                        //EOF EIS Indexes


                        //If we already and we find another entry for numCycl means an exit was found
                        if (result != null)
                        {
                            // Each LoopEnd inside an active loop uses up one pass. Tasks.Cycles 3
                            // on task 1 with LoopEnd on task 4 walks tasks 1 to 4 three times, and
                            // the indexes of all three passes go into the lists.
                            if (inCycle && (string)result == "LoopEnd")
                            {
                                ImpedanceCycle--;

                                if (ImpedanceCycle <= 0)
                                {

                                    inCycle = false;


                                }
                                else
                                {
                                    // Setting i one below the LoopStart lets the for loop's
                                    // increment land back on the LoopStart task for the next pass.
                                    i = numCycl - 1;
                                }
                            }
                        }


                    }
                }






            }
            catch (Exception e)
            {
                // The maps built so far are still returned below.
                logger.Error(e, "Exception in TaskDistribution");
            }

            // StatusToken is 1 on every path, including after a logged exception.
            return new TaskDistribution
            {
                StatusToken = 1,
                Cycles = numchgintervalsCounter,
                TotalTasks = numberOfTasks,
                TasksPerCycleDistribution = IntervalsPerNumberOfCalculation,
                ChargeTasksPerCycle = ChargeTasksPerCycleTemp,
                DisChargeTasksPerCycle = DisChargeTasksPerCycleTemp,
                ImpedanceDistribution = ImpedanceDistributionTemp,
                ImpedanceBreakdown = CycleImpedanceBreakdown
            };

        }

    }

}
