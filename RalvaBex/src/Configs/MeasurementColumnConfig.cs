/*
 * Maps each measurement column enum value to the column name it is shown or stored under and the
 * CLR type of its values, all kept in one static lookup table.
 */
using static CyvaLix.Database;
using System;
using System.Collections.Generic;

namespace RalvaBex.Configs
{
    internal class MeasurementColumnConfig
    {
        /// <summary>
        /// Only the first tuple element is named (columnName); the type is reached as Item2. The
        /// names are lowercase except Base, which uses "#". Devicestate is typed with the library's
        /// DeviceState enum rather than a primitive type.
        /// </summary>
        internal static readonly Dictionary<MeasurementColumnEnum, (string columnName , Type)> MeasurementColumnDictionary = new Dictionary<MeasurementColumnEnum, (string, Type)>()
        {
            {MeasurementColumnEnum.Base, ("#", typeof(int))},
            {MeasurementColumnEnum.Path, ("path", typeof(string))},
            {MeasurementColumnEnum.File, ("file", typeof(string))},
            {MeasurementColumnEnum.Measurement_id, ("measurement_id", typeof(long))},
            {MeasurementColumnEnum.Serialnumber, ("serialnumber", typeof(string))},
            {MeasurementColumnEnum.Channelname, ("channelname", typeof(string))},
            {MeasurementColumnEnum.X, ("x", typeof(double))},
            {MeasurementColumnEnum.Y, ("y", typeof(double))},
            {MeasurementColumnEnum.Z, ("z", typeof(double))},
            {MeasurementColumnEnum.Devicestate, ("devicestate", typeof(CyvaLix.Database.DeviceState))},
            {MeasurementColumnEnum.Method, ("method", typeof(string))},
            {MeasurementColumnEnum.Technique, ("technique", typeof(string))},
            {MeasurementColumnEnum.Start_time, ("start_time", typeof(string))},
            {MeasurementColumnEnum.End_time, ("end_time", typeof(string))},
            {MeasurementColumnEnum.Title, ("title", typeof(string))},
            {MeasurementColumnEnum.Project, ("project", typeof(string))},
            {MeasurementColumnEnum.Operator, ("operator", typeof(string))},
            {MeasurementColumnEnum.Filesize, ("filesize", typeof(long))},
            {MeasurementColumnEnum.Subchannel, ("subchannel", typeof(long))},
        };
    }
}
