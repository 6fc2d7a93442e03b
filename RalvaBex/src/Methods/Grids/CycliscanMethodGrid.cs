/*
 * Shows a multi-task method's parameters as a read-only table, with one block of up to five rows
 * per task and loop markers drawn beside the task numbers. ShowMethod rebuilds the grid through
 * ResetGrid, which clears it, adds 25 columns and puts a copy of the header texts in row 0 in
 * place of the hidden column headers. It then fills each task block from the "Tasks" parameter's
 * indexed sub-parameters, recolors the rows and auto-sizes the columns. ApplyCellColors shades
 * blocks by task-number parity and is rerun by SetActiveTask. The CellPainting handler merges
 * header cells that share text and draws loop lines in column 1 from the Flow values in column 2.
 */
using RalvaBex.Methods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaBex.Methods.Grids
{
  public class CycliscanMethodGrid : UserControl
  {

    #region Editable parameters

    /// <summary>
    /// Background colors for blocks of odd- and even-numbered tasks; as public fields, changes show
    /// only after the next ApplyCellColors run.
    /// </summary>
    public Color OddColor = Color.FromArgb(222, 232, 255);
    public Color EvenColor = Color.FromArgb(192, 224, 255);

    /// <summary>
    /// ActionColor fills any Action-column cell holding a value; ActiveTaskColor fills only the
    /// first row of the active task's block, because ApplyCellColors reverts to the parity color
    /// after each row.
    /// </summary>
    public Color ActionColor = Color.FromArgb(255, 255, 0);
    public Color ActiveTaskColor = Color.FromArgb(119, 238, 238);

    #endregion

    #region Private constants

    /// <summary>
    /// Must match the index of the "Action" column in AddColumns (TaskNo1=0, TaskNo2=1, Flow1=2,
    /// Flow2=3, Action=4).
    /// </summary>
    private readonly int ActionColumn = 4;

    #endregion

    #region Private properties

    /// <summary>
    /// Shape painted in column 1: fdArrowTailDown opens a loop on a LoopStart row, fdLineTailUp
    /// closes it on a LoopEnd row, and fdMiddleLine is the vertical bar for rows between them.
    /// </summary>
    private enum FlowDrawType
    {
      fdNone, fdLineTailUp, fdArrowTailDown, fdMiddleLine
    }

    #endregion

    #region Public properties

    // Active task

    public int ActiveTask { get; private set; }

    /// <summary>
    /// Recolors only when the number changes. ResetGrid sets -1, which matches no task because
    /// tasks are numbered from 1.
    /// </summary>
    public void SetActiveTask(int TaskNo)
    {
      if (TaskNo != ActiveTask)
      {
        ActiveTask = TaskNo;
        ApplyCellColors();
      }
    }

    #endregion

    #region Methods: constructors

    /// <summary>
    /// InitializeComponent creates the grid with designer columns Column1 to Column5; ResetGrid
    /// removes them and builds the real layout.
    /// </summary>
    public CycliscanMethodGrid()
    {
      InitializeComponent();
      ResetGrid();
    }

    #endregion

    #region Methods: grid properties

    /// <summary>
    /// Order matters: AddCustomHeaders copies HeaderText from the columns that AddColumns has just
    /// created. ActiveTask is set directly, without recoloring, since the grid is empty at this
    /// point.
    /// </summary>
    private void ResetGrid()
    {
      ClearGrid();
      AddColumns();
      AddCustomHeaders();
      ActiveTask = -1;
    }

    private void ClearGrid()
    {
      this.DataGrid.Rows.Clear();
      this.DataGrid.Columns.Clear();
    }

    /// <summary>
    /// Row 0 holds the header texts as ordinary cell values, so auto-sizing also fits each column
    /// to its header word.
    /// </summary>
    private void SetDefaultWidths()
    {
      for (int col = 0; col < this.DataGrid.ColumnCount; col++)
      {
        this.DataGrid.AutoResizeColumn(col);
      }
    }

    /// <summary>
    /// ShowMethod writes by index: 0 task number, 2-3 flow, 4 label, 5 mode and technique, 6-8
    /// applied name, value and unit, 9-11 limits, 12-14 options, 15-16 variables. Column 1 holds
    /// only the painted flow shape. Consecutive columns with equal header text are drawn as one
    /// merged header.
    /// </summary>
    private void AddColumns()
    {
      DataGrid.Columns.Add("TaskNo1", "Task");
      DataGrid.Columns.Add("TaskNo2", "Task");
      DataGrid.Columns.Add("Flow1", "Flow");
      DataGrid.Columns.Add("Flow2", "Flow");
      DataGrid.Columns.Add("Action", "Action");
      DataGrid.Columns.Add("Mode", "Mode");
      DataGrid.Columns.Add("Apply1", "Apply");
      DataGrid.Columns.Add("Apply2", "Apply");
      DataGrid.Columns.Add("Apply3", "Apply");
      DataGrid.Columns.Add("Limit1", "Limit");
      DataGrid.Columns.Add("Limit2", "Limit");
      DataGrid.Columns.Add("Limit3", "Limit");
      DataGrid.Columns.Add("Options1", "Options");
      DataGrid.Columns.Add("Options2", "Options");
      DataGrid.Columns.Add("Options3", "Options");
      DataGrid.Columns.Add("Variables1", "Variables");
      DataGrid.Columns.Add("Variables2", "Variables");
      DataGrid.Columns.Add("Variables3", "Variables");
      DataGrid.Columns.Add("Variables4", "Variables");
      DataGrid.Columns.Add("Variables5", "Variables");
      DataGrid.Columns.Add("Variables6", "Variables");
      DataGrid.Columns.Add("Variables7", "Variables");
      DataGrid.Columns.Add("Variables8", "Variables");
      DataGrid.Columns.Add("Variables9", "Variables");
      DataGrid.Columns.Add("Variables10", "Variables");
    }

    /// <summary>
    /// After ResetGrid the grid has no rows, so Rows.Add is taken; Insert(0, 1) keeps the header
    /// copy on top if rows already exist. Row 0 then scrolls with the data as a read-only row.
    /// </summary>
    private void AddCustomHeaders()
    {
      if (DataGrid.RowCount > 0)
        DataGrid.Rows.Insert(0, 1);
      else
        DataGrid.Rows.Add();
      for (int col = 0; col < DataGrid.ColumnCount; col++)
      {
        DataGrid.Rows[0].Cells[col].Value = DataGrid.Columns[col].HeaderText;
      }
      DataGrid.ColumnHeadersVisible = false;
      DataGrid.Rows[0].ReadOnly = true;
    }

    #endregion

    #region Methods: entries

    /// <summary>
    /// Returns true only if a "Tasks" parameter exists and its IntValue is above 0. Otherwise the
    /// grid still ends up holding just the header row. Each task i reads sub-parameters named
    /// "Name[i]", for example "Mode[2]" for task 2.
    /// </summary>
    public bool ShowMethod(DefaultMethod method)
    {
      ResetGrid();
      bool Ok = method.MethodParameters.ContainsParam("Tasks");
      if (Ok)
      {
        MethodParameter tasksParam = method.MethodParameters.ParamByName("Tasks");
        int tasksCount = tasksParam.IntValue;
        Ok = tasksCount > 0;

        for (int i = 1; i <= tasksCount; i++)
        {
          int taskHeight = 2;
          // Rows.Add(count) returns the index of the last added row, so subtracting 4 gives the
          // block's first row. For the first task, after header row 0, Add(5) returns 5 and row0
          // is 1.
          int row0 = this.DataGrid.Rows.Add(5) - 4;
          DataGrid.Rows[row0].Cells[0].Value = i; // Task

          string FlowAction1 = tasksParam.SubParameters.ParamByName($"Loop[{i}]").StringValue;
          DataGrid.Rows[row0].Cells[2].Value = FlowAction1; // Flow 1
          // LoopStart and MultiCycle put the cycle count right-aligned under the flow name, with
          // "X" beside it. onLimit puts the goto label there, and a target task only when the
          // label is exactly "goto Task:". Other flow values leave the second row empty.
          switch (FlowAction1)
          {
            case "LoopStart":
            case "MultiCycle":
              DataGrid.Rows[row0 + 1].Cells[2].Value = tasksParam.SubParameters.ParamByName($"Cycles[{i}]").StringValue;
              DataGrid.Rows[row0 + 1].Cells[2].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
              DataGrid.Rows[row0 + 1].Cells[3].Value = "X";  // Flow 2
              break;
            case "onLimit":
              string gotoLabel = tasksParam.SubParameters.ParamByName($"GotoLabel[{i}]").StringValue;
              DataGrid.Rows[row0 + 1].Cells[2].Value = gotoLabel; // Flow 2 (label)
              if (gotoLabel == "goto Task:")
                DataGrid.Rows[row0 + 1].Cells[3].Value = tasksParam.SubParameters.ParamByName($"GotoLine[{i}]").StringValue; // Flow 2 (target task)
              break;
          }

          string mode = tasksParam.SubParameters.ParamByName($"Mode[{i}]").StringValue;
          string techique = tasksParam.SubParameters.ParamByName($"Tech[{i}]").StringValue;
          DataGrid.Rows[row0].Cells[4].Value = tasksParam.SubParameters.ParamByName($"Label[{i}]").StringValue; // Label
          DataGrid.Rows[row0].Cells[5].Value = mode; // Mode
          DataGrid.Rows[row0 + 1].Cells[5].Value = techique; // Technique

          // Each section starts at -2 and gains one per filled row, so a section with n entries
          // adds n-2 to taskHeight when n exceeds 2. For example, 3 applied entries give 3, then 3
          // limits give 4, then 1 option leaves 4.
          int maxExtraHigh = -2;
          string[] applied = GetAppliedStrings(mode, techique);
          for (int j = 0; j < applied.Length; j++)
          {
            int rowi = row0 + j;
            DataGrid.Rows[rowi].Cells[6].Value = applied[j]; // Apply
            // The value is the sub-parameter named after the applied entry itself, for example
            // "E[1]" for entry "E" of task 1.
            DataGrid.Rows[rowi].Cells[7].Value = tasksParam.SubParameters.ParamByName($"{applied[j]}[{i}]").StringValue; // Applied value
            DataGrid.Rows[rowi].Cells[8].Value = GetAppliedUnitString(applied[j], tasksParam.SubParameters, i); // Unit
            maxExtraHigh++;
          }
          taskHeight = Math.Max(taskHeight, taskHeight + maxExtraHigh);

          // Limits
          maxExtraHigh = -2;
          // Reads End1 to End4. The first "select" (compared case-insensitively) is still written
          // into the End column, but it stops the loop and is not counted toward the block height.
          for (int j = 0; j < 4; j++)
          {
            int rowi = row0 + j;
            string end = tasksParam.SubParameters.ParamByName($"End{j + 1}[{i}]").StringValue;
            DataGrid.Rows[rowi].Cells[9].Value = end; // End
            if (end.ToUpper() == "select".ToUpper())
              break;
            DataGrid.Rows[rowi].Cells[10].Value = tasksParam.SubParameters.ParamByName($"{end}[{i}]").StringValue; // Limits value
            DataGrid.Rows[rowi].Cells[11].Value = GetAppliedUnitString(end, tasksParam.SubParameters, i); // Limits unit
            maxExtraHigh++;
          }
          taskHeight = Math.Max(taskHeight, taskHeight + maxExtraHigh);

          // Options
          maxExtraHigh = -2;
          // Same scheme as the limits, reading Option1 to Option4 with "select" as the terminator.
          for (int j = 0; j < 4; j++)
          {
            int rowi = row0 + j;
            string option = tasksParam.SubParameters.ParamByName($"Option{j + 1}[{i}]").StringValue;
            DataGrid.Rows[rowi].Cells[12].Value = option; // Option
            if (option.ToUpper() == "select".ToUpper())
              break;
            DataGrid.Rows[rowi].Cells[13].Value = tasksParam.SubParameters.ParamByName($"{option}[{i}]").StringValue; // Option value
            DataGrid.Rows[rowi].Cells[14].Value = GetAppliedUnitString(option, tasksParam.SubParameters, i); // Option unit
            maxExtraHigh++;
          }
          taskHeight = Math.Max(taskHeight, taskHeight + maxExtraHigh);

          // Variables
          DataGrid.Rows[row0].Cells[15].Value = "Counter"; // Variable
          // Counter and Transform always occupy the first two rows, which is why taskHeight never
          // drops below 2.
          DataGrid.Rows[row0].Cells[16].Value = tasksParam.SubParameters.ParamByName($"Counter[{i}]").StringValue; // Variable value
          DataGrid.Rows[row0 + 1].Cells[15].Value = "Transform"; // Variable
          DataGrid.Rows[row0 + 1].Cells[16].Value = tasksParam.SubParameters.ParamByName($"Transform[{i}]").StringValue; // Variable value

          // Remove unused rows if any.
          for (int j = 0; j < 5 - taskHeight; j++)
          {
            // Deletes the unused rows from the bottom of the current block upward. This works by
            // index because later tasks' rows are not added yet. With taskHeight 2, rows row0+4,
            // row0+3 and row0+2 are removed. A taskHeight of 5 or more removes nothing.
            DataGrid.Rows.RemoveAt(row0 + (4 - j));
          }
        }
      }
      ApplyCellColors();
      SetDefaultWidths();
      DataGrid.ClearSelection();
      return Ok;
    }

    /// <summary>
    /// Scans from row 1, skipping the header copy. A row with a task number in column 0 sets the
    /// parity color, and the rows below it with an empty task cell inherit that color.
    /// Convert.ToInt32 reads the number that ShowMethod stored.
    /// </summary>
    private void ApplyCellColors()
    {
      Color oldColor = OddColor;
      Color color = oldColor;
      for (int row = 1; row < DataGrid.RowCount; row++) // skip first row
      {
        if (DataGrid.Rows[row].Cells[0].Value != null)
          if (DataGrid.Rows[row].Cells[0].Value.ToString() != string.Empty)
          {
            int taskno = Convert.ToInt32(DataGrid.Rows[row].Cells[0].Value);
            if (taskno % 2 == 0)
              oldColor = EvenColor;
            else
              oldColor = OddColor;
            color = oldColor;
            if (taskno == ActiveTask)
              color = ActiveTaskColor;
          }
        for (int col = 0; col < DataGrid.ColumnCount; col++)
        {
          if (col == ActionColumn && DataGrid.Rows[row].Cells[col].Value != null)
            DataGrid.Rows[row].Cells[col].Style.BackColor = ActionColor;
          else
            DataGrid.Rows[row].Cells[col].Style.BackColor = color;
        }
        // Reverting here limits ActiveTaskColor to the task's first row; the following rows in the
        // block get the parity color.
        color = oldColor;
      }
    }

    /// <summary>
    /// Lists the applied parameter names for a mode and technique pair. CR and CP ignore the
    /// technique. Any unknown pair gives an empty array, which fills no Apply rows. The longest
    /// list, for EIS, has five names, which fits the five-row block.
    /// </summary>
    private string[] GetAppliedStrings(string Mode, string Tech)
    {
      List<string> Result = new List<string>();
      switch (Mode)
      {
        case "CV":
          switch (Tech)
          {
            case "DC":
              Result.Add("E");
              break;
            case "Sweep":
              Result.Add("E");
              Result.Add("E end");
              Result.Add("Escanrate");
              break;
            case "DC+AC":
              Result.Add("E");
              Result.Add("FreqStart");
              Result.Add("AmpE");
              break;
            case "EIS":
              Result.Add("E");
              Result.Add("FreqStart");
              Result.Add("FreqEnd");
              Result.Add("AmpE");
              Result.Add("Nfreq");
              break;
            case "Profile":
              Result.Add("SelectLevel");
              break;
            case "Pulse":
              Result.Add("E");
              Result.Add("t_pulse");
              Result.Add("E_base");
              Result.Add("t_base");
              break;
          }
          break;
        case "CC":
          switch (Tech)
          {
            case "DC":
              Result.Add("I");
              break;
            case "Sweep":
              Result.Add("I");
              Result.Add("I end");
              Result.Add("Iscanrate");
              break;
            case "DC+AC":
              Result.Add("I");
              Result.Add("FreqStart");
              Result.Add("AmpI");
              break;
            case "EIS":
              Result.Add("I");
              Result.Add("FreqStart");
              Result.Add("FreqEnd");
              Result.Add("AmpI");
              Result.Add("Nfreq");
              break;
            case "Profile":
              Result.Add("SelectLevel");
              break;
            case "Pulse":
              Result.Add("I");
              Result.Add("t_pulse");
              Result.Add("I_base");
              Result.Add("t_base");
              break;
          }
          break;
        case "CR":
          Result.Add("Zapplied");
          break;
        case "CP":
          Result.Add("Papplied");
          break;
      }
      return Result.ToArray();
    }

    /// <summary>
    /// Counts LoopStart minus LoopEnd in column 2 from this row up to row 1, excluding the header.
    /// For a LoopStart in row 1 and a LoopEnd in row 6, row 3 counts 1 and gets a middle line. Row
    /// 6 counts 0 but matches LoopEnd and gets the closing shape. Because it scans upward on every
    /// paint of a column-1 cell, its cost grows with row position.
    /// </summary>
    private FlowDrawType GetFlowDrawType(int row)
    {
      FlowDrawType Result = FlowDrawType.fdNone;
      // Is inside a loop
      int IsLoop = 0;
      for (int i = row; i > 0; i--)
      {
        if (DataGrid.Rows[i].Cells[2].Value != null)
          switch (DataGrid.Rows[i].Cells[2].Value.ToString())
          {
            case ("LoopStart"):
              IsLoop++;
              break;
            case ("LoopEnd"):
              IsLoop--;
              break;
          }
      }
      if (DataGrid.Rows[row].Cells[2].Value == null)
      {
        // Draw line ... can be inside a loop
        if (IsLoop > 0)
          Result = FlowDrawType.fdMiddleLine;
      }
      else
        switch (DataGrid.Rows[row].Cells[2].Value.ToString())
        {
          case ("LoopStart"):
            Result = FlowDrawType.fdArrowTailDown;
            break;
          case ("LoopEnd"):
            Result = FlowDrawType.fdLineTailUp;
            break;
          // This also covers non-loop values inside a loop, such as the cycle count written under
          // a LoopStart.
          default:
            if (IsLoop > 0)
              Result = FlowDrawType.fdMiddleLine;
            break;
        }
      return Result;
    }

    /// <summary>
    /// Handles two kinds of entries. With Found true, the result names a per-task unit
    /// sub-parameter, which is then looked up as "name[index]"; "E" for task 2 returns the value of
    /// "EUnitplus[2]". With Found false, fixed unit text such as "ms" is returned as is. Unknown
    /// names return an empty string.
    /// </summary>
    private string GetAppliedUnitString(string Applied, MethodParameterList parameters, int index)
    {
      string Result = string.Empty;
      bool Found = true;
      switch (Applied)
      {
        case ("Q>"):
        case ("Q<"):
          Result = "Qunit";
          break;
        case ("I end"):
          Result = "Iunitplus";
          break;
        case ("E end"):
          Result = "Eunitplus2";
          break;
        case ("Duration"):
          Result = "Duraunit";
          break;
        case ("Timer>"):
          Result = "Timeunit";
          break;
        case ("dE/dt>"):
        case ("dE/dt<"):
        case ("Escanrate"):
          Result = "dEdtunit";
          break;
        case ("Iscanrate"):
          Result = "dIdtunit";
          break;
        case ("E"):
          Result = "EUnitplus";
          break;
        case ("I"):
          Result = "IUnit";
          break;
        case ("AmpI"):
        case ("E>"):
        case ("E<"):
          Result = "Eunit";
          break;
        case ("I>"):
        case ("I<"):
          Result = "Iunit";
          break;
        case ("Zapplied"):
        case ("Zabs<"):
          Result = "Ohmunit";
          break;
        case ("FreqStart"):
        case ("FreqEnd"):
          Result = "Frequnit";
          break;
        case ("dI/dt>"):
        case ("dI/dt<"):
          Result = "dIdtunit";
          break;
        case ("Papplied"):
          Result = "W";
          Found = false;
          break;
        case ("AmpE"):
          Result = "V";
          Found = false;
          break;
        case ("t_pulse"):
        case ("t_base"):
          Result = "ms";
          Found = false;
          break;
        case ("E_base"):
        case ("An1<"):
        case ("An1>"):
        case ("An2<"):
        case ("An2>"):
        case ("Anout1"):
          Result = "V";
          Found = false;
          break;
        case ("Temp>"):
          Result = "Cel";
          Found = false;
          break;
        default:
          Found = false;
          break;
      }
      if (Found)
        Result = parameters.ParamByName($"{Result}[{index}]").StringValue;
      return Result;
    }

    /// <summary>
    /// Out-of-range indexes return false, so the first and last columns can be compared with
    /// neighbor -1 or Count without throwing.
    /// </summary>
    private bool HasSameHeader(DataGridView dg, int col1, int col2)
    {
      bool Result = false;
      if ((col1 >= 0) && (col1 < dg.Columns.Count) && (col2 >= 0) && (col2 < dg.Columns.Count))
        Result = dg.Columns[col1].HeaderText == dg.Columns[col2].HeaderText;
      return Result;
    }

    private void DrawLineTailUp(Graphics graphics, Pen pen, Rectangle rect)
    {
      // Mid and MidX are the vertical and horizontal centers of the cell; Left - (Left - Right) /
      // 2 equals Left + width / 2.
      int Mid = rect.Bottom - (rect.Bottom - rect.Top) / 2;
      int MidX = rect.Left - (rect.Left - rect.Right) / 2;
      graphics.DrawLine(pen, MidX, Mid, rect.Right - 1, Mid);
      graphics.DrawLine(pen, MidX, rect.Top, MidX, Mid);
    }

    /// <summary>
    /// Draws a vertical stroke from the bottom edge to the center and a horizontal stroke to the
    /// right edge. Two strokes running back 9 pixels and 7 pixels up and down form an arrowhead
    /// pointing right toward the Flow column.
    /// </summary>
    private void DrawArrowTailDown(Graphics graphics, Pen pen, Rectangle rect)
    {
      int Mid = rect.Bottom - (rect.Bottom - rect.Top) / 2;
      int MidX = rect.Left - (rect.Left - rect.Right) / 2;
      graphics.DrawLine(pen, MidX, Mid, rect.Right - 1, Mid);
      graphics.DrawLine(pen, MidX, rect.Bottom, MidX, Mid);
      graphics.DrawLine(pen, rect.Right - 1, Mid, rect.Right - 10, Mid - 7);
      graphics.DrawLine(pen, rect.Right - 1, Mid, rect.Right - 10, Mid + 7);
    }

    /// <summary>
    /// Spans the full cell height so the bars of adjacent rows join into one continuous line.
    /// </summary>
    private void DrawMiddleLine(Graphics graphics, Pen pen, Rectangle rect)
    {
      int MidX = rect.Left - (rect.Left - rect.Right) / 2;
      graphics.DrawLine(pen, MidX, rect.Bottom, MidX, rect.Top);
    }

    #endregion

    #region Methods: events

    /// <summary>
    /// In row 0, cells whose header text matches the next column lose their right border. Cells
    /// matching the previous column lose their left border and are painted without content, so a
    /// group such as the ten Variables columns shows its word once, in its first column.
    /// </summary>
    private void DataGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
      var dg = (DataGridView)sender;

      // Headers: remove borders when applicable
      if ((e.RowIndex == 0) && (e.ColumnIndex >= 0))
      {
        e.CellStyle.ApplyStyle(dg.ColumnHeadersDefaultCellStyle);
        if (HasSameHeader(dg, e.ColumnIndex, e.ColumnIndex + 1))
          e.AdvancedBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.None;
        if (HasSameHeader(dg, e.ColumnIndex, e.ColumnIndex - 1))
        {
          e.AdvancedBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.None;
          e.Paint(e.ClipBounds, DataGridViewPaintParts.Background);
          e.Paint(e.ClipBounds, DataGridViewPaintParts.ContentBackground);
          e.Paint(e.ClipBounds, DataGridViewPaintParts.Border);
          e.Handled = true;
        }
      }
      // Flow arrows
      else if ((e.RowIndex > 0) && (e.ColumnIndex == 1))
      {
        // Paints background and border but not content, then the flow shape in blue; setting
        // Handled stops the default painting from overwriting it.
        using (var gridBrush = new SolidBrush(this.DataGrid.GridColor))
        using (var backColorBrush = new SolidBrush(e.CellStyle.BackColor))
        using (var gridLinePen = new Pen(gridBrush))
        {
          e.Paint(e.ClipBounds, DataGridViewPaintParts.Background);
          e.Paint(e.ClipBounds, DataGridViewPaintParts.Border);
          switch (GetFlowDrawType(e.RowIndex))
          {
            case FlowDrawType.fdLineTailUp:
              DrawLineTailUp(e.Graphics, Pens.Blue, e.CellBounds);
              break;
            case FlowDrawType.fdArrowTailDown:
              DrawArrowTailDown(e.Graphics, Pens.Blue, e.CellBounds);
              break;
            case FlowDrawType.fdMiddleLine:
              DrawMiddleLine(e.Graphics, Pens.Blue, e.CellBounds);
              break;
          }
          e.Handled = true;
        }
      }
    }

    #endregion


    #region Designer

    #region NONDESIGNED: nondesigned controls and extra methods

    /// <summary>
    /// DoubleBuffered is protected on Control, so it can only be set from a subclass; double
    /// buffering reduces flicker from the custom cell painting.
    /// </summary>
    public class CustomDataGridView : DataGridView
    {
      public CustomDataGridView()
      {
        this.DoubleBuffered = true;
      }
    }

    #endregion

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.DataGrid = new CustomDataGridView();
      this.Column1 = new DataGridViewTextBoxColumn();
      this.Column2 = new DataGridViewTextBoxColumn();
      this.Column3 = new DataGridViewTextBoxColumn();
      this.Column4 = new DataGridViewTextBoxColumn();
      this.Column5 = new DataGridViewTextBoxColumn();
      ((ISupportInitialize)(this.DataGrid)).BeginInit();
      this.SuspendLayout();
      // 
      // DataGrid
      // 
      this.DataGrid.AllowUserToAddRows = false;
      this.DataGrid.AllowUserToDeleteRows = false;
      this.DataGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
      this.DataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
      this.DataGrid.Columns.AddRange(new DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column4,
            this.Column5});
      this.DataGrid.Dock = DockStyle.Fill;
      this.DataGrid.EnableHeadersVisualStyles = false;
      this.DataGrid.Location = new Point(0, 0);
      this.DataGrid.MultiSelect = false;
      this.DataGrid.Name = "DataGrid";
      this.DataGrid.ReadOnly = true;
      this.DataGrid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
      this.DataGrid.RowTemplate.ReadOnly = true;
      this.DataGrid.Size = new Size(896, 282);
      this.DataGrid.TabIndex = 0;
      this.DataGrid.CellPainting += new DataGridViewCellPaintingEventHandler(this.DataGrid_CellPainting);
      // 
      // Column1
      // 
      this.Column1.HeaderText = "Column1";
      this.Column1.Name = "Column1";
      this.Column1.ReadOnly = true;
      // 
      // Column2
      // 
      this.Column2.HeaderText = "Column2";
      this.Column2.Name = "Column2";
      this.Column2.ReadOnly = true;
      // 
      // Column3
      // 
      this.Column3.HeaderText = "Column3";
      this.Column3.Name = "Column3";
      this.Column3.ReadOnly = true;
      // 
      // Column4
      // 
      this.Column4.HeaderText = "Column4";
      this.Column4.Name = "Column4";
      this.Column4.ReadOnly = true;
      // 
      // Column5
      // 
      this.Column5.HeaderText = "Column5";
      this.Column5.Name = "Column5";
      this.Column5.ReadOnly = true;
      // 
      // CycliscanMethodGrid
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.DataGrid);
      this.Name = "CycliscanMethodGrid";
      this.Size = new Size(896, 282);
      ((ISupportInitialize)(this.DataGrid)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private CustomDataGridView DataGrid;
    /// <summary>
    /// Designer columns that exist only until ResetGrid clears every column.
    /// </summary>
    private DataGridViewTextBoxColumn Column1;
    private DataGridViewTextBoxColumn Column2;
    private DataGridViewTextBoxColumn Column3;
    private DataGridViewTextBoxColumn Column4;
    private DataGridViewTextBoxColumn Column5;
    #endregion
  }
}
