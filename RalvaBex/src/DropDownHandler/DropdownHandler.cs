/*
 * Builds a strip of labelled input controls (drop-downs, text boxes and check boxes) in a two-row
 * TableLayoutPanel, shows or hides them by the text selected in certain drop-downs, and turns
 * their current values into a Query. The constructor creates one combo per BaseComboTypes value
 * through DropDownCategories.GetCombo, wires each to one of three private handlers, and then calls
 * SetState("Default"). A change in a mode-type drop-down goes through ModeBoxChanged, which
 * rebuilds the strip with SetState and then raises DropDownChange; other controls raise
 * ProjectionChange or TextChanged. SetState maps the selected text through states to trigger data
 * in DropDownCategories.ComboChangeDictionary and records, per column, what the next change in
 * that same column must undo. GetDataDefinition and GetDropdownQueryState read the controls back,
 * while avoidEvents and TakeChanges keep the handlers quiet during code-driven updates.
 */
using RalvaBex.Configs;
using RalvaBex.DataHandling;
using RalvaBex.Properties;
using static CyvaLix.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RalvaBex.DropDownHandler
{
    /// <summary>
    /// Each BaseCombo is created once in the constructor and kept in dropDowns. Later state changes
    /// only add its controls to the panel or take them out again, so a hidden control keeps its
    /// selection or text until it is shown again.
    /// </summary>
    internal class DropdownHandler
    {
        /// <summary>
        /// The panel the controls live in: row 0 holds each combo's label and row 1 holds its input
        /// control, both in the column given by the combo's TableIndex.
        /// </summary>
        private readonly TableLayoutPanel tableLayout;
        /// <summary>
        /// Set by SetChannelBox. SetState clears every control from the panel, so while this flag
        /// is true SetState adds the channel box back at its end.
        /// </summary>
        private bool showingChannel;
        /// <summary>
        /// True only while SetAnalogTransform writes values. During that time all three handlers
        /// return early, so values set from code are not reported as user changes.
        /// </summary>
        private bool avoidEvents;
        /// <summary>
        /// Extra combos that a state brought in, keyed by the column of the drop-down whose change
        /// applied that state (-1 for the constructor call). The next SetState for the same column
        /// hides them and drops the entry, so each entry is undone once.
        /// </summary>
        private readonly Dictionary<int, BaseComboTypes[]> removeTypes = new Dictionary<int, BaseComboTypes[]>();
        /// <summary>
        /// Columns whose last applied state used skipData to filter drop-down lists. The next
        /// SetState for such a column first resets every drop-down combo and then removes the
        /// column from this set.
        /// </summary>
        private readonly HashSet<int> hidingTypes = new HashSet<int>();
        /// <summary>
        /// Holds one combo per BaseComboTypes value, all added in the constructor. That is why the
        /// code looks types up with the indexer without checking for them first.
        /// </summary>
        private readonly Dictionary<BaseComboTypes, BaseCombo> dropDowns = new Dictionary<BaseComboTypes, BaseCombo>();
        /// <summary>
        /// Maps the text shown in a drop-down to the trigger set SetState applies. Several texts
        /// share one trigger; for example "All", "I, E" and "Q,E" all map to Multicycle. Keys must
        /// match exactly, so "Default" gives BasicDefault while "Default " with a trailing space
        /// gives MulticycleDefault. If the text is not a key here, SetState returns after undoing
        /// the column's earlier changes.
        /// </summary>
        private readonly Dictionary<string, DropDownCategories.ComboChangeTriggers> states = new Dictionary<string, DropDownCategories.ComboChangeTriggers>()
        {
            ["Basic"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["Multicycle"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["All"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["Task & Cycle"] = DropDownCategories.ComboChangeTriggers.TaskCycle,
            ["Task"] = DropDownCategories.ComboChangeTriggers.Task,
            ["Cycle"] = DropDownCategories.ComboChangeTriggers.Cycle,
            ["CHpart"] = DropDownCategories.ComboChangeTriggers.Cycle,
            ["DCHpart"] = DropDownCategories.ComboChangeTriggers.Cycle,
            ["EISfitpar"] = DropDownCategories.ComboChangeTriggers.EisFitPar,
            ["Capacitance"] = DropDownCategories.ComboChangeTriggers.Capacitance,
            ["Charge efficiency"] = DropDownCategories.ComboChangeTriggers.ChargeEfficiency,
            ["Energy efficiency"] = DropDownCategories.ComboChangeTriggers.EnergyEfficiency,
            ["no Y2"] = DropDownCategories.ComboChangeTriggers.NoY2,
            ["I, E"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["I,E"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["Q, E"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["Q,E"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["E,An"] = DropDownCategories.ComboChangeTriggers.MulticycleAnalog,
            ["E, P"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["E,P"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["Rs,Cs"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["EIS"] = DropDownCategories.ComboChangeTriggers.Impedance,
            ["Energy"] = DropDownCategories.ComboChangeTriggers.MulticycleNoPart,
            ["EISfit"] = DropDownCategories.ComboChangeTriggers.Impedance,
            ["Osc"] = DropDownCategories.ComboChangeTriggers.Osc,
            ["Capacity"] = DropDownCategories.ComboChangeTriggers.Cap,
            ["E,Capacity"] = DropDownCategories.ComboChangeTriggers.ECap,
            ["dQ/dE"] = DropDownCategories.ComboChangeTriggers.Multicycle,
            ["Default"] = DropDownCategories.ComboChangeTriggers.BasicDefault,
            ["EI"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["IE"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["tI"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["tE"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["Y2= E"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["Y2= I"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["Y2= Q"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["Y2= Iwe2"] = DropDownCategories.ComboChangeTriggers.Basic,
            ["Y2= An"] = DropDownCategories.ComboChangeTriggers.BasicAnalog,
            ["Default "] = DropDownCategories.ComboChangeTriggers.MulticycleDefault,
        };
        /// <summary>
        /// Maps the Show index in multicycle mode to the (x, y, y2) columns. GetDataDefinition
        /// sends index 0 to GetDefaultColumn instead, so entry 0 is never looked up. Entry 10 reads
        /// the capacitance setting when the handler is built, but GetDataDefinition checks that
        /// setting again on every call.
        /// </summary>
        private readonly Dictionary<int, (Column, Column, Column)> MultiCycleIndexMappings = new Dictionary<int, (Column, Column, Column)>()
        {
            [0] = (Column.Time, Column.Current, Column.Potential),
            [1] = (Column.Time, Column.Current, Column.Potential),
            [2] = (Column.Time, Column.Charge, Column.Potential),
            [3] = (Column.Time, Column.Potential, Column.Analog),
            [4] = (Column.Time, Column.Potential, Column.Power),
            [5] = (Column.Time, Column.Rs, Column.Cs),
            [6] = (Column.Frequency, Column.Z1, Column.Z2),
            [7] = (Column.Frequency, Column.Fdn1, Column.Fdn2),
            [8] = (Column.UserCycle, Column.FitParameter, Column.Zero),
            [9] = (Column.UserCycle, Column.EnergyCharge, Column.EnergyDischarge),
            [10] = (Column.UserCycle, Settings.Default.OptionalCapacitanceCalculation? Column.Capacitance2: Column.Capacitance, Column.Zero),
            [11] = (Column.UserCycle, Column.EnergyEfficiency, Column.Zero),
            [12] = (Column.UserCycle, Column.ChargeEfficiency, Column.Zero),
            [13] = (Column.OscilIndex, Column.OscilCurrent, Column.OscilPotential),
            [14] = (Column.UserCycle, Column.Qc, Column.Qd),
            [15] = (Column.Capacity, Column.Potential, Column.Zero),
            [16] = (Column.Potential, Column.DQDE, Column.Zero)
        };
        /// <summary>
        /// Maps the Select_Y2 index to the second y column in basic mode. Index 0 (Column.Zero)
        /// does not replace y2. Instead GetDataDefinition sets SkipY2, so the y2 from the Show
        /// mapping is kept but flagged as skipped.
        /// </summary>
        private readonly Dictionary<int, Column> Y2Mappings = new Dictionary<int, Column>()
        {
            [0] = Column.Zero,
            [1] = Column.Potential,
            [2] = Column.Current,
            [3] = Column.Charge,
            [4] = Column.Current2,
            [5] = Column.Analog,
        };
        /// <summary>
        /// Maps the basic-mode Show index to the (x, y, y2) columns. Index 0 goes to
        /// GetDefaultColumn instead. An index above 4 finds no entry, so all three axes stay
        /// Column.Zero.
        /// </summary>
        private readonly Dictionary<int, (Column, Column, Column)> BasicMappings = new Dictionary<int, (Column, Column, Column)>()
        {
            [0] = (Column.Time, Column.Current, Column.Potential),
            [1] = ( Column.Potential, Column.Current, Column.Zero),
            [2] = ( Column.Current, Column.Potential, Column.Zero),
            [3] = ( Column.Time, Column.Current, Column.Zero),
            [4] = (Column.Time, Column.Potential, Column.Zero )
        };
        /// <summary>
        /// Cleared while SetState rebuilds the strip. Any handler event raised during that time is
        /// ignored, and SetState cannot re-enter itself. Every exit path of SetState sets it back
        /// to true.
        /// </summary>
        private bool TakeChanges = true;
        /// <summary>
        /// Fixes the panel at 50 px, with a 15 px label row and a 20 px control row. The panel must
        /// already have at least two RowStyles, because the code assigns them by index instead of
        /// adding them.
        /// </summary>
        internal DropdownHandler(TableLayoutPanel parentLayout)
        {
            this.tableLayout = parentLayout;
            this.tableLayout.Height = 50;
            this.tableLayout.RowStyles[0] = new RowStyle(SizeType.Absolute, 15);
            this.tableLayout.RowStyles[1] = new RowStyle(SizeType.Absolute, 20);
            // Routes each type's change event to a handler. Plotstyle is the only type sent to
            // ProjectionBoxChanged. Types not listed here get a null handler.
            var additions = new Dictionary<BaseComboTypes, EventHandler<DropdownChangedEventArgs>>()
            {
                [BaseComboTypes.Mode] = ModeBoxChanged,
                [BaseComboTypes.Show] = ModeBoxChanged,
                [BaseComboTypes.Select_part] = ModeBoxChanged,
                [BaseComboTypes.PointID] = TextBoxChanged,
                [BaseComboTypes.Select_Y2] = ModeBoxChanged,
                [BaseComboTypes.Plotstyle] = ProjectionBoxChanged,
                [BaseComboTypes.Projection] = ModeBoxChanged,
                [BaseComboTypes.Select_task] = TextBoxChanged,
                [BaseComboTypes.Select_cycle] = TextBoxChanged,
                [BaseComboTypes.Select_par] = TextBoxChanged,
                [BaseComboTypes.Channel] = TextBoxChanged,
                [BaseComboTypes.Plottype] = ModeBoxChanged,
                [BaseComboTypes.WeightText] = TextBoxChanged,
                [BaseComboTypes.WeightCheck] = TextBoxChanged,
                [BaseComboTypes.VolText] = TextBoxChanged,
                [BaseComboTypes.VolCheck] = TextBoxChanged,
                [BaseComboTypes.AnalogChannel] = TextBoxChanged,
                [BaseComboTypes.TransformDropDown] = ModeBoxChanged,
                [BaseComboTypes.TransformA] = TextBoxChanged,
                [BaseComboTypes.TransformB] = TextBoxChanged,
                [BaseComboTypes.TransformC] = TextBoxChanged,
                [BaseComboTypes.HarmonicsCheck] = TextBoxChanged,
            };
            // The loop casts the position i to BaseComboTypes instead of iterating the returned
            // values. It therefore relies on the enum values running 0, 1, 2 and so on without
            // gaps.
            var names = Enum.GetValues(typeof(BaseComboTypes));
            for (int i = 0; i < names.Length; i++)
            {
                this.dropDowns.Add(
                    (BaseComboTypes)i,
                    DropDownCategories.GetCombo((BaseComboTypes)i, i, additions.ContainsKey((BaseComboTypes)i) ? additions[(BaseComboTypes)i] : null));
            }
            // Places every combo once so that the panel's columns and column styles exist up to
            // the highest TableIndex. The SetState("Default") call that follows then clears the
            // panel and adds back only the types the default state requires.
            foreach (var item in this.dropDowns.Values)
            {
                this.AddDropdownCombo(item);
            }
            SetState("Default");
        }
        /// <summary>
        /// Replaces the PointID drop-down's items with the given IDs, each shown as its number text
        /// with the int as its value. If the inner control is not a DropdownBox, nothing changes.
        /// </summary>
        public void SetOscSet(List<int> pointIDs)
        {
            if (dropDowns.ContainsKey(BaseComboTypes.PointID))
            {
                if((dropDowns[BaseComboTypes.PointID] as DropdownCombo).GetComboBox() is DropdownBox dropDown)
                {
                    dropDown.Clear();
                    foreach(var item in pointIDs)
                    {
                        dropDown.AddItem(item.ToString(), item);
                    }
                }
            }
        }
        internal static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Writes the value into the weight text box using the current culture. GetMass parses it
        /// back with the same culture, so 1.5 round-trips as "1.5" or "1,5", depending on the
        /// culture.
        /// </summary>
        public void SetMassSet(double pointIDs)
        {
            if (dropDowns.ContainsKey(BaseComboTypes.WeightText))
            {
                if ((dropDowns[BaseComboTypes.WeightText] as TextboxCombo).GetComboItem() is TextBox textBox)
                {
                    textBox.Text = pointIDs.ToString();

                }
            }
        }
        /// <summary>
        /// Returns false when there is no WeightCheck entry or its control is not a CheckBox. It
        /// does not look at Active, unlike the useWeight flag in GetDataDefinition, which also
        /// requires the box to be shown.
        /// </summary>
        public bool MassEnabled()
        {
            var enabled = false;
            if (dropDowns.ContainsKey(BaseComboTypes.WeightCheck))
            {
                if ((dropDowns[BaseComboTypes.WeightCheck] as CheckboxCombo).GetComboItem() is CheckBox checkBox)
                    enabled = checkBox.Checked;
            }
            return enabled;
        }
        /// <summary>
        /// Works the same way as MassEnabled, but for the volume check box. A hidden but checked
        /// box still returns true here.
        /// </summary>
        public bool VolEnabled()
        {
            var enabled = false;
            if (dropDowns.ContainsKey(BaseComboTypes.VolCheck))
            {
                if ((dropDowns[BaseComboTypes.VolCheck] as CheckboxCombo).GetComboItem() is CheckBox checkBox)
                    enabled = checkBox.Checked;
            }
            return enabled;
        }
        /// <summary>
        /// Writes the volume into its text box with the current culture, matching the parse in
        /// GetVol.
        /// </summary>
        public void SetVolSet(double pointIDs)
        {
            if (dropDowns.ContainsKey(BaseComboTypes.VolText))
            {
                if ((dropDowns[BaseComboTypes.VolText] as TextboxCombo).GetComboItem() is TextBox textBox)
                {
                    textBox.Text = pointIDs.ToString();

                }
            }
        }
        /// <summary>
        /// Writes the three transform coefficients with avoidEvents set, so TextBoxChanged does not
        /// raise TextChanged for them. Each of A, B and C is checked and written on its own. An
        /// exception is logged and swallowed, any coefficients not yet written keep their old text,
        /// and avoidEvents is cleared on both paths.
        /// </summary>
        public void SetAnalogTransform((double a, double b, double c) transformValues)
        {
            avoidEvents = true;
            try
            {
                if (dropDowns.ContainsKey(BaseComboTypes.TransformA))
                {
                    if ((dropDowns[BaseComboTypes.TransformA] as TextboxCombo).GetComboItem() is TextBox textBox)
                    {
                        textBox.Text = transformValues.a.ToString();
                    }
                }
                if (dropDowns.ContainsKey(BaseComboTypes.TransformB))
                {
                    if ((dropDowns[BaseComboTypes.TransformB] as TextboxCombo).GetComboItem() is TextBox textBox)
                    {
                        textBox.Text = transformValues.b.ToString();

                    }
                }
                if (dropDowns.ContainsKey(BaseComboTypes.TransformC))
                {
                    if ((dropDowns[BaseComboTypes.TransformC] as TextboxCombo).GetComboItem() is TextBox textBox)
                    {
                        textBox.Text = transformValues.c.ToString();

                    }
                }
            }
            catch (Exception ex)
            {
                avoidEvents = false;
                logger.Error(ex, "Exception in setting analog transform in dropdownhandler");
            }
            avoidEvents = false;

        }
        /// <summary>
        /// Selects the drop-down entry whose index equals the enum's integer value. This relies on
        /// TransformType's order matching the drop-down's items, the same cast GetDataDefinition
        /// makes in the other direction. Events are muted and errors are logged just as in the
        /// tuple overload.
        /// </summary>
        public void SetAnalogTransform(TransformType transformValues)
        {
            avoidEvents = true;
            try
            {
                if (dropDowns.ContainsKey(BaseComboTypes.TransformDropDown))
                {
                    if ((dropDowns[BaseComboTypes.TransformDropDown] as DropdownCombo).GetComboItem() is DropdownBox dropBox)
                    {
                        dropBox.SelectedIndex = (int)transformValues;
                    }
                }
            }
            catch(Exception ex)
            {
                avoidEvents = false;
                logger.Error(ex, "Exception in setting analogtransform dropdown in dropdownhandler");
            }
            avoidEvents = false;
        }

        /// <summary>
        /// Returns 0.0 when the volume box is missing or its text does not parse, because TryParse
        /// sets the out value to 0 on failure. For example, "abc" gives 0.0.
        /// </summary>
        public double GetVol()
        {
            var result = 0.0;
            if (dropDowns.ContainsKey(BaseComboTypes.VolText))
            {
                if ((dropDowns[BaseComboTypes.VolText] as TextboxCombo).GetComboItem() is TextBox textBox)
                {
                    _ = double.TryParse(textBox.Text, out result);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns 0.0 when the weight box is missing or its text does not parse. Like GetVol, it
        /// ignores whether the box is currently shown.
        /// </summary>
        public double GetMass()
        {
            var result = 0.0;
            if (dropDowns.ContainsKey(BaseComboTypes.WeightText))
            {
                if ((dropDowns[BaseComboTypes.WeightText] as TextboxCombo).GetComboItem() is TextBox textBox)
                {
                    _ = double.TryParse(textBox.Text, out result);
                }
            }
            return result;
        }
        /// <summary>
        /// Raised by ModeBoxChanged after SetState has rebuilt the strip. In all three events the
        /// sender is this handler, not the control that changed.
        /// </summary>
        public event EventHandler<DropdownChangedEventArgs> DropDownChange;
        public event EventHandler<DropdownChangedEventArgs> ProjectionChange;
        public event EventHandler<DropdownChangedEventArgs> TextChanged;

        /// <summary>
        /// Puts the label in row 0 and the control in row 1 of the combo's column, growing
        /// ColumnCount if needed. It appends one 120 px column style when there are fewer styles
        /// than column + 1; otherwise it replaces the existing style, which restores the width that
        /// hiding had set to 0.
        /// </summary>
        private void AddDropdownCombo(BaseCombo combo)
        {
            int column = combo.TableIndex;
            if (tableLayout.ColumnCount < column + 1)
                tableLayout.ColumnCount = column + 1;

            tableLayout.Controls.Add(combo.Label, column, 0);
            tableLayout.Controls.Add(combo.GetComboItem(), column, 1);

            if (tableLayout.ColumnStyles.Count < column + 1)
                tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
            else
                tableLayout.ColumnStyles[column] = new ColumnStyle(SizeType.Absolute, 120);
        }
        /// <summary>
        /// The changed drop-down's column becomes the key for removeTypes and hidingTypes, so the
        /// next change in that same box undoes what this one set up. SetState runs before
        /// DropDownChange is raised, so listeners see the rebuilt strip. A sender that is not a
        /// DropdownBox only raises the event.
        /// </summary>
        private void ModeBoxChanged(object sender, DropdownChangedEventArgs e)
        {
            if (this.avoidEvents || !TakeChanges)
                return;
            if (sender is DropdownBox dropdown)
            {
                SetState((string)dropdown.SelectedItem, this.tableLayout.GetCellPosition(sender as Control).Column);
            }
            DropDownChange?.Invoke(this, e);
        }
        /// <summary>
        /// Used only by the Plotstyle combo. It is muted by the same two flags as the other
        /// handlers.
        /// </summary>
        private void ProjectionBoxChanged(object sender, DropdownChangedEventArgs e)
        {
            if (this.avoidEvents || !TakeChanges)
                return;
            this.ProjectionChange?.Invoke(this, e);
        }
        /// <summary>
        /// Handles text boxes, check boxes and the remaining drop-downs. These changes never
        /// trigger a layout rebuild; they are only forwarded.
        /// </summary>
        private void TextBoxChanged(object sender, DropdownChangedEventArgs e)
        {
            if (this.avoidEvents || !TakeChanges)
                return;
            this.TextChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Casts the Plotstyle selected index to PlotTypeStyleTypes, whether or not the combo is
        /// currently shown.
        /// </summary>
        public PlotTypeStyleTypes GetProjection()
        {
            return (PlotTypeStyleTypes)((this.dropDowns[BaseComboTypes.Plotstyle].ComboItem as DropdownBox)).GetSelectedIndex();
        }
        /// <summary>
        /// Builds a DropdownState from four selected indexes and stores it in queryState. The Show
        /// index goes into BasicShow only when the mode index is 0 and into MultiShow only when it
        /// is 1; otherwise each gets 0. For example, mode 1 with Show 3 gives BasicShow 0 and
        /// MultiShow 3. The return value tells the caller whether the state differs from the one
        /// stored before.
        /// </summary>
        public bool GetDropdownQueryState(ref MeasurementQueryPlottingData.QueryState queryState)
        {
            var modeIndex = (this.dropDowns[BaseComboTypes.Mode].ComboItem as DropdownBox).GetSelectedIndex();
            var showIndex = (this.dropDowns[BaseComboTypes.Show].ComboItem as DropdownBox).GetSelectedIndex();
            var partIndex = (this.dropDowns[BaseComboTypes.Select_part].ComboItem as DropdownBox).GetSelectedIndex();
            var projectionIndex = (this.dropDowns[BaseComboTypes.Projection].ComboItem as DropdownBox).GetSelectedIndex();
            var dropdownState = new MeasurementQueryPlottingData.DropdownState()
            {
                Mode = (DropdownMode)modeIndex,
                BasicShow = (DropdownShowBasic)(modeIndex == 0 ? showIndex : 0),
                MultiShow = (DropdownShowMultiCycle)(modeIndex == 1 ? showIndex : 0),
                Part = (DropdownPart)partIndex,
                Projection = (DropdownProjection)projectionIndex,
            };
            // Copies the projection onto an existing query before the comparison, so the query
            // gets it even when the method returns false.
            if (queryState.Query != null)
            {
                queryState.Query.DropdownProjection = (DropdownProjection)projectionIndex;
            }
            // Projection is compared on its own as well as through the whole state, so a
            // projection change always returns true.
            bool result = dropdownState != queryState.DropdownState || queryState.DropdownState.Projection != dropdownState.Projection;
            queryState.DropdownState = dropdownState;
            return result;
        }

        /// <summary>
        /// Rebuilds the strip for the selected text. columnIndex is the triggering drop-down's
        /// panel column, or -1 from the constructor. First it undoes what the last state applied
        /// for this column (removed combos, filtered lists). Then it shows the required types,
        /// hides the others, adds contingent combos, walks nested states through VisibleEvent, and
        /// finally applies the skip filters of any nested states.
        /// </summary>
        private void SetState(string selectedItem, int columnIndex = -1)
        {
            if (!TakeChanges)
                return;
            TakeChanges = false;
            // Hides each combo the previous state added for this column: it zeroes the column
            // width and takes the label and control out of the panel. Dropping the entry means
            // each entry is undone once, and the Add further down cannot hit an existing key.
            if (this.removeTypes.ContainsKey(columnIndex))
            {
                foreach (var item in this.removeTypes[columnIndex])
                {
                    var combo = this.dropDowns[item];
                    combo.Active = false;
                    tableLayout.ColumnStyles[combo.TableIndex].Width = 0f;
                    tableLayout.Controls.Remove(combo.Label);
                    tableLayout.Controls.Remove(combo.GetComboItem());
                }
                this.removeTypes.Remove(columnIndex);
            }
            // The previous state in this column filtered drop-down lists, so every DropdownCombo
            // in the handler is reset, not only the one in this column.
            if (hidingTypes.Contains(columnIndex))
            {
                foreach (var item in this.dropDowns.Values)
                {
                    if(item is DropdownCombo)
                    {
                        (item as DropdownCombo).ResetDropdowns();
                    }
                }
                hidingTypes.Remove(columnIndex);
            }
            // Unknown text stops here, after the undo steps have run. TakeChanges must be restored
            // before returning, or every later event would be ignored.
            if (!this.states.ContainsKey(selectedItem) || !DropDownCategories.ComboChangeDictionary.ContainsKey(this.states[selectedItem]))
            {
                TakeChanges = true;
                return;
            }
            var dataTriggers = DropDownCategories.ComboChangeDictionary[this.states[selectedItem]];
            var itemsToUpdate = new List<string>();
            var removeItems = new List<string>();
            var contingentItems = new List<(BaseComboTypes type, string item)>();
            if (this.states.ContainsKey(selectedItem))
            {
                // Empties the panel and sets ColumnCount to 0. AddDropdownCombo then grows it
                // again for each combo added back. Layout is suspended until all combos are in
                // place.
                this.tableLayout.Controls.Clear();
                this.tableLayout.ColumnCount = 0;
                var updateTriggers = new List<string>();
                this.tableLayout.SuspendLayout();
                if (dataTriggers.removeSubTypes != null)
                    this.removeTypes.Add(columnIndex, dataTriggers.removeSubTypes);
                // Required types are activated, placed and adjusted. For each required drop-down,
                // its selected text is collected for the VisibleEvent cascade, for contingent
                // lookups, and for updateTriggers when that text names a different state. Types
                // that are neither required nor listed in allowTypes are hidden, and when
                // allowTypes is null every non-required type is hidden. Allowed types keep their
                // Active flag unchanged.
                foreach (var item in this.dropDowns.Values)
                {
                    if (dataTriggers.requiredTypes.Contains(item.DropDownType))
                    {
                        item.Active = true;
                        this.AddDropdownCombo(item);
                        AdjustBox(item, dataTriggers);
                        // skipData is only tracked for real columns (> -1), so the constructor's
                        // call never adds to hidingTypes.
                        if (dataTriggers.skipData != null && dataTriggers.skipData.ContainsKey(item.DropDownType) && columnIndex > -1)
                            hidingTypes.Add(columnIndex);
                        if (item.GetComboItem() is DropdownBox comboBox)
                        {
                            var newSelectedItem = comboBox.GetSelectedItem() as string;
                            if (this.states.ContainsKey(newSelectedItem) && (newSelectedItem != selectedItem))
                                updateTriggers.Add(newSelectedItem);
                            itemsToUpdate.Add(newSelectedItem);
                            contingentItems.Add((item.DropDownType, newSelectedItem));
                        }
                    }
                    else if ((dataTriggers.allowTypes != null && !dataTriggers.allowTypes.Contains(item.DropDownType)) || dataTriggers.allowTypes == null)
                    {
                        item.Active = false;
                        tableLayout.ColumnStyles[item.TableIndex].Width = 0f;
                        tableLayout.Controls.Remove(item.Label);
                        tableLayout.Controls.Remove(item.GetComboItem());
                        if (item.GetComboItem() is DropdownBox comboBox)
                        {
                            var newSelectedItem = comboBox.GetSelectedItem() as string;
                            removeItems.Add(newSelectedItem);
                        }
                    }
                }
                // contingentTypes is keyed by a (type, selected text) pair taken from the required
                // drop-downs. A matching pair lists extra combos to show, which are handled like
                // required ones except that they are not added to contingentItems, so they do not
                // trigger further contingents here.
                if (dataTriggers.contingentTypes != null)
                {
                    foreach (var item in contingentItems)
                    {
                        if (dataTriggers.contingentTypes.ContainsKey(item))
                        {
                            foreach (var contingentItem in dataTriggers.contingentTypes[item])
                            {
                                var combo = dropDowns[contingentItem];
                                combo.Active = true;
                                this.AddDropdownCombo(combo);
                                AdjustBox(combo, dataTriggers);
                                if (dataTriggers.skipData != null && dataTriggers.skipData.ContainsKey(combo.DropDownType) && columnIndex > -1)
                                    hidingTypes.Add(columnIndex);
                                if (combo.GetComboItem() is DropdownBox comboBox)
                                {
                                    var newSelectedItem = comboBox.GetSelectedItem() as string;
                                    if (this.states.ContainsKey(newSelectedItem) && (newSelectedItem != selectedItem))
                                        updateTriggers.Add(newSelectedItem);
                                    itemsToUpdate.Add(newSelectedItem);
                                }
                            }
                        }
                    }
                }

                // One handled list is shared across all starting texts, so each state name is
                // expanded at most once in the whole cascade.
                var handeledItems = new List<string>();
                foreach (var item in itemsToUpdate)
                {
                    handeledItems = VisibleEvent(item, handeledItems, dataTriggers.avoidTypes);
                }
                tableLayout.ResumeLayout();
                // Second pass over the nested states found above. For each one, its skipData
                // filters are applied to matching combos and the column is recorded so the next
                // change resets them.
                if (updateTriggers.Count > 0)
                {
                    foreach (var item in updateTriggers)
                    {
                        var dataTriggers2 = DropDownCategories.ComboChangeDictionary[this.states[item]];
                        {
                            foreach (var item2 in dropDowns.Values)
                            {
                                if (dataTriggers2.skipData != null && dataTriggers2.skipData.ContainsKey(item2.DropDownType) && columnIndex > -1)
                                {
                                    AdjustBox(item2, dataTriggers2);
                                    hidingTypes.Add(columnIndex);
                                }
                            }
                        }
                    }
                }
            }
            // Controls.Clear removed the channel box, so it is added back when it was last shown.
            if (showingChannel)
            {
                SetChannelBox(true);
            }
            TakeChanges = true;
        }
        /// <summary>
        /// Recursive walk starting from a selected text. If the text is a state, each of its
        /// required types not listed in avoidTypes is handled: drop-downs are followed into their
        /// own selected text, and other controls are activated, placed and adjusted. The handled
        /// list stops loops; for example, state A whose box shows B whose box shows A stops at the
        /// second A. The list, with new entries, is returned for the next call.
        /// </summary>
        private List<string> VisibleEvent(string item, List<string> handeledItems, BaseComboTypes[] avoidTypes)
        {
            if (handeledItems.Contains(item))
                return handeledItems;
            handeledItems.Add(item);
            if (this.states.ContainsKey(item) && DropDownCategories.ComboChangeDictionary.ContainsKey(this.states[item]))
            {
                var dataTriggers = DropDownCategories.ComboChangeDictionary[this.states[item]];

                foreach (var item2 in dropDowns)
                {
                    if (dataTriggers.requiredTypes.Contains(item2.Key))
                    {
                        if (avoidTypes == null || !avoidTypes.Contains(item2.Value.DropDownType))
                        {
                            if (item2.Value.GetComboItem() is DropdownBox comboBox)
                            {
                                var newSelectedItem = comboBox.GetSelectedItem() as string;
                                handeledItems = VisibleEvent(newSelectedItem, handeledItems, avoidTypes);
                            }
                            else
                            {
                                item2.Value.Active = true;
                                this.AddDropdownCombo(item2.Value);
                                AdjustBox(item2.Value, dataTriggers);
                            }

                        }
                    }
                }
            }
            return handeledItems;
        }
        /// <summary>
        /// When the trigger lists required sub-types for this combo and the combo is in
        /// DropDownDictionary, its items are limited to those sub-types with a default SkipData.
        /// Then its skipData, if any, is applied; otherwise a drop-down combo is reset. A
        /// non-drop-down combo without skipData is left alone.
        /// </summary>
        private void AdjustBox(BaseCombo item, DropDownCategories.ComboTriggerData validCombos)
        {
            if (validCombos.requiredSubTypes.ContainsKey(item.DropDownType))
            {
                if (DropDownCategories.DropDownDictionary.ContainsKey(item.DropDownType))
                    (item as DropdownCombo).AdjustBox(
                        validCombos.requiredSubTypes[item.DropDownType],
                        default(DropDownCategories.SkipData));
            }
            if (validCombos.skipData != null && validCombos.skipData.ContainsKey(item.DropDownType))
            {
                (item as DropdownCombo).AdjustDropdowns(validCombos.skipData[item.DropDownType]);
            }
            else if(item is DropdownCombo)
            {
                (item as DropdownCombo).ResetDropdowns();
            }
        }
        public void SetImpedanceDropwdownState()
        {
        }
        public void SetBaseDropdownState()
        {
        }
        /// <summary>
        /// Picks default axes from the database's Method and Technique strings, using exact,
        /// case-sensitive matches. An unknown technique falls to that method's default, and an
        /// unknown method gives (Time, Current, Potential). For example, "Corrosion" with "Tafel
        /// Plot" gives (Potential, Current, Zero), while "Impedance" ignores the technique.
        /// </summary>
        private (Column xAxes, Column yAxes, Column y2Axes) GetDefaultColumn(SelectedDatabase db)
        {
            switch (db.Method)
            {
                case "LinearSweep":
                case "CyclicVoltammetry":
                    switch (db.Technique)
                    {
                        case "Standard":
                        case "CurrentAveraging":
                        case "TrueLinear":
                            return (Column.Potential, Column.Current, Column.Zero);
                        case "Galvanostatic":
                            return (Column.Current, Column.Potential, Column.Zero);
                        default:
                            return (Column.Current, Column.Potential, Column.Zero);
                    }
                case "Transients":
                    switch (db.Technique)
                    {
                        case "ChronoPotentiometry":
                            return (Column.Time, Column.Potential, Column.Zero);
                        case "ChronoAmperometry":
                        case "Mixed Mode":
                        case "Electrochemical Noise":
                        case "CycliScan":
                            return (Column.Time, Column.Current, Column.Potential);
                        default:
                            return (Column.Time, Column.Current, Column.Potential);
                    }
                case "ElectroAnalysis":
                    switch (db.Technique)
                    {
                        case "Amperometric Detection":
                            return (Column.Time, Column.Current, Column.Zero);
                        case "Differential Pulse":
                        case "Square Wave":
                        case "AC Voltammetry":
                        case "Normal Pulse Voltammetry":
                        case "Voltammetric Pulse Builder":
                            return (Column.Potential, Column.Current, Column.Zero);
                        case "Potentiometric Stripping":
                            return (Column.Time, Column.DtDe, Column.Potential);
                        case "AC Detection":
                            return (Column.Time, Column.Rs, Column.Capacitance);
                        default:
                            return (Column.Time, Column.Current, Column.Potential);
                    }
                case "Impedance":
                    return (Column.Frequency, Column.Z1, Column.Z2);
                case "Corrosion":
                    switch (db.Technique)
                    {
                        case "Eoc monitor":
                            return (Column.Time, Column.Potential, Column.Zero);
                        case "Polarization Resistance":
                        case "Tafel Plot":
                        case "Potentiodynamic":
                        case "Cyclic Polarization":
                        case "Galvanic Corrosion":
                            return (Column.Potential, Column.Current, Column.Zero);
                        case "Corrosion Rate Monitor":
                            return (Column.Time, Column.Rs, Column.CorrosionRate);
                        default:
                            return (Column.Current, Column.Potential, Column.Zero);
                    }
                default:
                    return (Column.Time, Column.Current, Column.Potential);
            }
        }
        /// <summary>
        /// Only the first selected database is used, and only for the default axes. The method
        /// returns null when nothing is selected or when any step throws, in which case the error
        /// is logged. In basic mode (Mode index 0) the Show index picks the axes and Select_Y2 may
        /// override or skip y2. In any other mode the multicycle table is used and Select_Y2 is
        /// ignored. For example, basic mode with Show 2 gives (Current, Potential, Zero); with
        /// Select_Y2 active at 1, y2 becomes Potential.
        /// </summary>
        public Query GetDataDefinition(int view)
        {
            try
            {
                if (RalvaBex.DataHandling.DataHandler.SelectedDBs.Count > 0)
                {
                    var db = DataHandler.SelectedDBs[0];
                    Column xAxes = Column.Zero, yAxes = Column.Zero, y2Axes = Column.Zero;
                    var modeValue = 0;
                    var harmonicsIndex = 0;
                    var skipX2 = false;
                    var changeIndex = (this.dropDowns[BaseComboTypes.Show].ComboItem as DropdownBox).GetSelectedIndex();
                    if ((this.dropDowns[BaseComboTypes.Mode].ComboItem as DropdownBox).GetSelectedIndex() == 0)
                    {
                        if (changeIndex == 0)
                        {
                            (xAxes, yAxes, y2Axes) = GetDefaultColumn(db);
                        }
                        else
                        {
                            if (this.BasicMappings.TryGetValue(changeIndex, out var mapping))
                            {
                                (xAxes, yAxes, y2Axes) = mapping;
                            }
                        }
                        if (dropDowns[BaseComboTypes.Select_Y2].Active &&
                            this.Y2Mappings.TryGetValue((this.dropDowns[BaseComboTypes.Select_Y2].ComboItem as DropdownBox).GetSelectedIndex(), out var mapping2))
                        {
                            if (mapping2 == Column.Zero)
                                skipX2 = true;
                            else
                                y2Axes = mapping2;
                        }
                    }
                    else
                    {
                        if (changeIndex == 0)
                        {
                            (xAxes, yAxes, y2Axes) = GetDefaultColumn(db);
                        }
                        else
                        {
                            if (this.MultiCycleIndexMappings.TryGetValue((this.dropDowns[BaseComboTypes.Show].ComboItem as DropdownBox).GetSelectedIndex(), out var mapping))
                            {
                                (xAxes, yAxes, y2Axes) = mapping;
                            }
                        }
                    }
                    // The capacitance column is always chosen from the current setting, even if
                    // the mapping table was built under the other setting.
                    if (yAxes == Column.Capacitance2 || yAxes == Column.Capacitance)
                    {
                        yAxes = Settings.Default.OptionalCapacitanceCalculation ? Column.Capacitance2 : Column.Capacitance;
                    }
                    // A hidden text combo contributes an empty string instead of whatever text it
                    // still holds.
                    var taskString = dropDowns[BaseComboTypes.Select_task].Active ? (dropDowns[BaseComboTypes.Select_task].ComboItem as TextBox).Text : "";
                    var cycleString = dropDowns[BaseComboTypes.Select_cycle].Active ? (dropDowns[BaseComboTypes.Select_cycle].ComboItem as TextBox).Text : "";
                    var channelString = dropDowns[BaseComboTypes.Channel].Active ? (dropDowns[BaseComboTypes.Channel].ComboItem as TextBox).Text : "";
                    var parString = dropDowns[BaseComboTypes.Select_par].Active ? (dropDowns[BaseComboTypes.Select_par].ComboItem as TextBox).Text : "";
                    var oscString = dropDowns[BaseComboTypes.PointID].Active ? (dropDowns[BaseComboTypes.PointID].ComboItem as TextBox).Text : "";
                    var analogChannel = dropDowns[BaseComboTypes.AnalogChannel].Active ? (dropDowns[BaseComboTypes.AnalogChannel].ComboItem as TextBox).Text : "";
                    // Select_part's index is cast to DataPart, or 0 when the combo is hidden.
                    var dataPartIndex = (DataPart)(dropDowns[BaseComboTypes.Select_part].Active ? (dropDowns[BaseComboTypes.Select_part].ComboItem as DropdownBox).GetSelectedIndex() : 0);

                    // When harmonics is checked, it overrides every axis chosen above with
                    // the harmonics' frequency against their |I| and |E|.
                    if (dropDowns[BaseComboTypes.HarmonicsCheck].Active && (dropDowns[BaseComboTypes.HarmonicsCheck].ComboItem as CheckBox).Checked)
                    {
                        xAxes = Column.HarmonicsFrequency;
                        yAxes = Column.HarmonicsIabs;
                        y2Axes = Column.HarmonicsEabs;
                    }
                    // Each coefficient stays 0 when its box is hidden or its text does not parse.
                    double transformA = 0;
                    double transformB = 0;
                    double transformC = 0;
                    if (dropDowns[BaseComboTypes.TransformA].Active)
                    {
                        double.TryParse((dropDowns[BaseComboTypes.TransformA].ComboItem as TextBox).Text, out transformA);
                    }
                    if (dropDowns[BaseComboTypes.TransformB].Active)
                    {
                        double.TryParse((dropDowns[BaseComboTypes.TransformB].ComboItem as TextBox).Text, out transformB);
                    }
                    if (dropDowns[BaseComboTypes.TransformC].Active)
                    {
                        double.TryParse((dropDowns[BaseComboTypes.TransformC].ComboItem as TextBox).Text, out transformC);
                    }
                    var transformDropdownIndex = dropDowns[BaseComboTypes.TransformDropDown].Active ? (dropDowns[BaseComboTypes.TransformDropDown].ComboItem as DropdownBox).SelectedIndex : 0;
                    var impedancePlotType = (ImpedancePlotType)(dropDowns[BaseComboTypes.Plottype].Active ? (dropDowns[BaseComboTypes.Plottype].ComboItem as DropdownBox).GetSelectedIndex() : 0);
                    var plotType = (DropdownProjection)(dropDowns[BaseComboTypes.Projection].Active ? (dropDowns[BaseComboTypes.Projection].ComboItem as DropdownBox).GetSelectedIndex() : 0);
                    // The use flags require the check box to be both shown and checked. The volume
                    // and mass numbers are parsed even when their boxes are hidden.
                    var useVol = dropDowns[BaseComboTypes.VolCheck].Active && (dropDowns[BaseComboTypes.VolCheck].ComboItem as CheckBox).Checked;
                    double volValue = 0;
                    double.TryParse((dropDowns[BaseComboTypes.VolText].ComboItem as TextBox).Text, out volValue);
                    var useWeight = dropDowns[BaseComboTypes.WeightCheck].Active && (dropDowns[BaseComboTypes.WeightCheck].ComboItem as CheckBox).Checked;
                    double weightValue = 0;
                    double.TryParse((dropDowns[BaseComboTypes.WeightText].ComboItem as TextBox).Text, out weightValue);
                    // The object initializer runs after the constructor, so DropdownProjection
                    // ends up holding plotType, the Projection combo's value.
                    return new Query(xAxes, yAxes, y2Axes, dataPartIndex, harmonicsIndex, modeValue, cycleString, taskString, channelString, view, parString, DropdownProjection.separate)
                    {
                        SkipY2 = skipX2,
                        OscSelection = oscString,
                        AnalogChannelSelection = analogChannel,
                        TransformA = transformA,
                        TransformB = transformB,
                        TransformC = transformC,
                        TransformType = (TransformType)transformDropdownIndex,
                        ImpedancePlotType = impedancePlotType,
                        DropdownProjection = plotType,
                        UseVolume = useVol,
                        Volume = volValue,
                        UseMass = useWeight,
                        Mass = weightValue,
                    };
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex, "Failed to define data definition");
            }
            return null;
        }
        /// <summary>
        /// Showing the box sets showingChannel, so later SetState rebuilds add it back. Hiding it
        /// removes its controls but leaves its column style unchanged, unlike the hiding done in
        /// SetState.
        /// </summary>
        internal void SetChannelBox(bool show)
        {
            var item = this.dropDowns[BaseComboTypes.Channel];
            if (show)
            {
                item.Active = true;
                showingChannel = true;
                this.AddDropdownCombo(item);
            }
            else
            {
                item.Active = false;
                showingChannel = false;
                tableLayout.Controls.Remove(item.Label);
                tableLayout.Controls.Remove(item.GetComboItem());
            }
        }
    }

}
