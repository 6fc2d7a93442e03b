/*
 * Defines a measurement record that can be built from typed values, from date strings, or from a
 * WinForms grid row, and a DataTable subclass that copies such records into rows. Property names,
 * grid cell names and table column names are the same strings, so a record can go from grid row to
 * object to table row. The table must already have those columns before Add or AddRange is called.
 */
using RalvaBex.ToolHandling;
using System;
using System.Collections.Generic;
using System.Data;

namespace RalvaBex
{
    /// <summary>
    /// Represents a single row in the measurement grid view.
    /// </summary>
    public class MeasurementGridItem
    {
        /// <summary>
        /// Property names double as the cell and column keys used by the grid-row constructor and
        /// by MeasurementDataTable.Add, so renaming one means renaming the matching string keys.
        /// </summary>
        public string Channel_Name { get; set; }
        public DateTime End_Time { get; set; }
        public DateTime Start_Time { get; set; }
        public string File { get; set; }
        public double File_Size { get; set; }
        public int Measurement_ID { get; set; }

        public string Method { get; set; }
        public string Operator { get; set; }
        public string Project { get; set; }
        public string Serial_Number { get; set; }
        public string Technique { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// Starts empty; of the three constructors only the grid-row one assigns it, and
        /// MeasurementDataTable.Add does not copy it.
        /// </summary>
        public string Selected_Number { get; set; } = "";

        /// <summary>
        /// Base path of the measurement.
        /// </summary>
        public string Path { get; set; } = "";

        public string Device_State { get; set; } = "";

        /// <summary>
        /// Additional path part used to locate the file.
        /// </summary>
        public string Path_Addition { get; set; } = "";



        /// <summary>
        /// Stores every argument as given, with no parsing or defaulting; omitting extra_path
        /// leaves Path_Addition as an empty string rather than null.
        /// </summary>
        public MeasurementGridItem(DateTime start_Time, DateTime end_Time, string channel_Name, string file, double file_Size, int measurement_ID, string method, string @operator, string project, string serial_Number, string technique, string title, string status, string path, string extra_path = "")
        {
            this.Start_Time = start_Time;
            this.End_Time = end_Time;
            this.Channel_Name = channel_Name;
            this.File = file;
            this.File_Size = file_Size;
            this.Measurement_ID = measurement_ID;
            this.Method = method;
            this.Operator = @operator;
            this.Project = project;
            this.Serial_Number = serial_Number;
            this.Technique = technique;
            this.Title = title;
            this.Status = status;
            this.Path = path;
            this.Path_Addition = extra_path;
        }
        /// <summary>
        /// Parses the two time strings with DateTime.Parse under the current culture, so text it
        /// cannot read throws FormatException. An empty start becomes DateTime.MinValue; with an
        /// empty end as well, the record spans MinValue to MaxValue and covers every date.
        /// </summary>
        public MeasurementGridItem(string start_Time, string end_Time, string channel_Name, string file, double file_Size, int measurement_ID, string method, string @operator, string project, string serial_Number, string technique, string title, string status, string path, string extra_path = "")
        {
            this.Start_Time = start_Time.Length > 0 ? DateTime.Parse(start_Time) : DateTime.MinValue;
            // An empty or null end string becomes DateTime.MaxValue, not MinValue, so a record with
            // no end time counts as still running or open-ended.
            this.End_Time = !string.IsNullOrEmpty(end_Time) ? DateTime.Parse(end_Time) : DateTime.MaxValue;
            this.Channel_Name = channel_Name;
            this.File = file;
            this.File_Size = file_Size;
            this.Measurement_ID = measurement_ID;
            this.Method = method;
            this.Operator = @operator;
            this.Project = project;
            this.Serial_Number = serial_Number;
            this.Technique = technique;
            this.Title = title;
            this.Status = status;
            this.Path = path;
            this.Path_Addition = extra_path;
        }
        /// <summary>
        /// Each cell value goes through ToolHandler.ConvertObjectInput to the property's type,
        /// looked up by the column name equal to the property name.
        /// </summary>
        public MeasurementGridItem(System.Windows.Forms.DataGridViewRow row)
        {
            // Assignments run in order, so if one throws, the properties already set keep their
            // values and the rest keep their defaults: null for most strings, DateTime.MinValue,
            // 0.
            try
            {
                Start_Time = ToolHandler.ConvertObjectInput<DateTime>(row.Cells["Start_Time"].Value);
                End_Time = ToolHandler.ConvertObjectInput<DateTime>(row.Cells["End_Time"].Value);
                Channel_Name = ToolHandler.ConvertObjectInput<string>(row.Cells["Channel_Name"].Value);
                File = ToolHandler.ConvertObjectInput<string>(row.Cells["File"].Value);
                File_Size = ToolHandler.ConvertObjectInput<double>(row.Cells["File_Size"].Value);
                Measurement_ID = ToolHandler.ConvertObjectInput<int>(row.Cells["Measurement_ID"].Value);
                Method = ToolHandler.ConvertObjectInput<string>(row.Cells["Method"].Value);
                Operator = ToolHandler.ConvertObjectInput<string>(row.Cells["Operator"].Value);
                Project = ToolHandler.ConvertObjectInput<string>(row.Cells["Project"].Value);
                Serial_Number = ToolHandler.ConvertObjectInput<string>(row.Cells["Serial_Number"].Value);
                Technique = ToolHandler.ConvertObjectInput<string>(row.Cells["Technique"].Value);
                Title = ToolHandler.ConvertObjectInput<string>(row.Cells["Title"].Value);
                Status = ToolHandler.ConvertObjectInput<string>(row.Cells["Status"].Value);
                Path = ToolHandler.ConvertObjectInput<string>(row.Cells["Path"].Value);
                Selected_Number = ToolHandler.ConvertObjectInput<string>(row.Cells["Selected_Number"].Value);
                // The null-coalescing keeps Path_Addition non-null even when the cell converts to
                // null.
                Path_Addition = ToolHandler.ConvertObjectInput<string>(row.Cells["Path_Addition"].Value) ?? "";
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller gets an object that may
                // be only partly filled.
                DeviceState.DeviceStateService.logger.Error(ex, "Converting DataGridViewRow to MeasurementGridItem throws exception");
            }
        }

    }
    /// <summary>
    /// Adds typed row insertion to DataTable.
    /// </summary>
    public class MeasurementDataTable : DataTable
    {
        /// <summary>
        /// The base constructor defines no columns; they must be added before Add, because the
        /// DataRow indexer throws for an unknown column name.
        /// </summary>
        public MeasurementDataTable() : base()
        {
        }
        /// <summary>
        /// Builds a row with NewRow, fills fifteen columns from the item, then appends it;
        /// Selected_Number and Device_State are not written, so those columns, if present, keep
        /// their defaults.
        /// </summary>
        public void Add(MeasurementGridItem item)
        {
            var newDataTableRow = NewRow();
            newDataTableRow["Start_Time"] = item.Start_Time;
            newDataTableRow["End_Time"] = item.End_Time;
            newDataTableRow["Channel_Name"] = item.Channel_Name;
            newDataTableRow["File"] = item.File;
            newDataTableRow["File_Size"] = item.File_Size;
            newDataTableRow["Measurement_ID"] = item.Measurement_ID;
            newDataTableRow["Method"] = item.Method;
            newDataTableRow["Operator"] = item.Operator;
            newDataTableRow["Project"] = item.Project;
            newDataTableRow["Serial_Number"] = item.Serial_Number;
            newDataTableRow["Technique"] = item.Technique;
            newDataTableRow["Title"] = item.Title;
            newDataTableRow["Status"] = item.Status;
            newDataTableRow["Path"] = item.Path;
            newDataTableRow["Path_Addition"] = item.Path_Addition;
            Rows.Add(newDataTableRow);
        }
        /// <summary>
        /// Adds the items one at a time in list order through Add, so an empty list adds no rows
        /// and a failure on one item leaves the earlier rows in the table.
        /// </summary>
        public void AddRange(List<MeasurementGridItem> items)
        {
            foreach (var item in items)
                Add(item);
        }
    }
}
