/*
 * Builds a stacked filter form inside its parent and turns the values of its controls into a
 * DataView row filter on a grid's DataTable. The constructor calls SetUpUI, which creates each
 * group of controls at a running vertical offset and wires their events. Most changes then call
 * Filter, which rebuilds the whole filter expression from the current control values instead of
 * editing the previous one. Filter joins one criterion per active control with AND, passes user
 * text through EscapeLikeValue, and clears the filter when no criterion is active. Serial numbers
 * come from the measurement index database; methods and techniques come from MethodConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace RalvaBex.Panels.PanelHelperClasses
{

    class FilterBox : Control
    {

        // Index page UI elements
        private Label HeaderLabel;
        /// <summary>
        /// A plain Control used only as a 2-pixel-high coloured bar under the header; ClosingLine
        /// draws the same kind of bar below the button.
        /// </summary>
        private Control OpeningLine;

        // Filter UI elements
        private CheckBox TechniqueCheckBox;
        private ComboBox TechniqueComboBox;
        private CheckBox MethodCheckBox;
        private ComboBox MethodComboBox;
        private CheckBox SerialNumberCheckBox;
        private ComboBox SerialNumberComboBox;
        /// <summary>
        /// UseLastDays, UseStartDatePicker and UseEndDatePicker switch the three date criteria on
        /// and off. The value controls that belong to each switch only take part in Filter while
        /// that switch is checked.
        /// </summary>
        private CheckBox UseLastDays;
        private Label LastDaysLabel;
        private NumericUpDown LastDaysTextBox;
        private CheckBox UseStartDatePicker;
        private Label StartTimeLabel;
        private DateTimePicker StartTimeLowerBoundPicker;
        private Label StartTimeUpperLabel;
        private DateTimePicker StartTimeUpperBoundPicker;
        private CheckBox UseEndDatePicker;
        private Label EndTimeLabel;
        private DateTimePicker EndTimeLowerBoundPicker;
        private Label EndTimeUpperLabel;
        private DateTimePicker EndTimeUpperBoundPicker;
        private Label TitleLabel;
        private TextBox TitleTextBox;
        private Label ProjectLabel;
        private TextBox ProjectTextBox;
        private Label OperatorLabel;
        private TextBox OperatorTextBox;
        private Button FilterButton;
        private Control ClosingLine;

        // Static Info
        private int top = 0;
        private readonly System.Drawing.Color FontColour = Color.White;
        private readonly System.Drawing.Color InputBoxColour = Color.LightGray;
        /// <summary>
        /// Gap before each new row or group. smallControlSpacing is the gap between rows inside a
        /// day or date group. Both are 20, so apart from the 35 after the header, every row sits 20
        /// pixels below the last.
        /// </summary>
        private readonly int bigControlSpacing = 20;
        private readonly int smallControlSpacing = 20;

        // Grid
        private readonly DataGridView Grid;

        public FilterBox(Control parent, DataGridView grid)
        {
            // Setting Parent adds this control to the parent's Controls collection; Dock Fill then
            // stretches it over the parent's client area.
            Parent        = parent;
            this.Dock     = DockStyle.Fill;
            this.Grid     = grid;
            // Grid is assigned before SetUpUI because the events wired during setup call Filter,
            // which reads Grid.
            this.SetUpUI();
        }

        /// <summary>
        /// Follows the same order as the initialize component,
        /// adding controls from the parent to the child.
        /// </summary>
        private void SetUpUI()
        {
            LabelSetup(top);
            SerialSetup(top += 35);
            TitleSetup(top += bigControlSpacing);
            ProjectSetup(top += bigControlSpacing);
            OperatorSetup(top += bigControlSpacing);
            // MethodSetup must run before TechniqueSetup, because the technique list is filled
            // from the method box's selected item.
            MethodSetup(top += bigControlSpacing);
            TechniqueSetup(top += bigControlSpacing);
            LastDayPicker(ref top);
            StartDateSetup(ref top);
            EndDateSetup(ref top);
            ButtonSetup(ref top);
        }

        #region Controls Setup

        /// <summary>
        /// The parameter hides the top field. The header is 30 pixels high and the line sits
        /// directly under it at top + 30.
        /// </summary>
        private void LabelSetup(int top)
        {
            this.HeaderLabel = new Label
            {
                Parent    = this,
                Width     = 100,
                Height    = 30,
                Text      = "Filters",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial Black", 15F),
                ForeColor = FontColour
            };
            this.OpeningLine = new Control
            {
                Parent    = this,
                Height    = 2,
                Width     = 340,
                Top       = top + 30,
                Left      = 0, 
                BackColor = FontColour
            };
        }

        private void SerialSetup(int top)
        {
            this.SerialNumberCheckBox  = new CheckBox
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "SerialNumber",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            // This box keeps the default DropDown style, so a serial number can be typed as well
            // as picked from the list.
            this.SerialNumberComboBox = new ComboBox
            {
                Parent    = this,
                Width     = 200,
                Height    = 20,
                Top       = top,
                Left      = 130,
                BackColor = InputBoxColour
            };
            // GROUP BY yields each serial number once, so the list holds no duplicates.
            string query = "SELECT serialnumber FROM measurements GROUP BY serialnumber";
            // The database path is built by plain concatenation, so MeasurementPath is expected to
            // end with a directory separator. The callback reads every row before returning and
            // adds the first column of each row as a string item.
            DatabaseHandler.RunQueryReader(Properties.Settings.Default.MeasurementPath + "index.sqlite",
                                           query, 
                                           reader =>
            {
                while(reader.Read())
                {
                    this.SerialNumberComboBox.Items.Add(reader.GetValue(0) as string);
                }
            });
            // With an empty index the box stays empty and has no selection.
            if(SerialNumberComboBox.Items.Count > 0)
            {
                // The index is selected before the handlers below are attached, so this first
                // choice does not call Filter while the later controls that Filter reads are still
                // null.
                SerialNumberComboBox.SelectedIndex = 0;
            }
            
            // Toggling the check box always refilters, whether it adds or drops the serial
            // criterion. A new selection refilters only while the criterion is on. Typed text is
            // used by Filter too, but typing alone does not trigger it.
            SerialNumberCheckBox.CheckedChanged += (s, e) => Filter();
            SerialNumberComboBox.SelectedIndexChanged += (s, e) =>
            {
                if (SerialNumberCheckBox.Checked)
                {
                    Filter();
                }
            };
        }

        private void TitleSetup(int top)
        {
            this.TitleLabel   = new Label
            {
                Parent    = this,
                Width     = 100,
                Height    = 20,
                Text      = "Title",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.TitleTextBox = new TextBox
            {
                Parent    = this,
                Width     = 200,
                Height    = 20,
                Top       = top,
                Left      = 130,
                BackColor = InputBoxColour
            };
            // The title criterion has no check box: it applies whenever the text is non-empty. It
            // is re-read only when Return is pressed here or another control triggers Filter.
            TitleTextBox.KeyPress += (s, e) =>
            {
                if (e.KeyChar == (char)Keys.Return)
                {
                    Filter();
                }
            };
        }

        private void ProjectSetup(int top)
        {
            this.ProjectLabel   = new Label
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "Project",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.ProjectTextBox = new TextBox
            {
                Parent    = this,
                Width     = 200,
                Height    = 20,
                Top       = top,
                Left      = 130,
                BackColor = InputBoxColour
            };
            // Same Return-key trigger as the title box; an empty project text drops the criterion.
            ProjectTextBox.KeyPress += (s, e) =>
            {
                if (e.KeyChar == (char)Keys.Return)
                {
                    Filter();
                }
            };
        }

        private void OperatorSetup(int top)
        {
            this.OperatorLabel   = new Label
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "Operator",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.OperatorTextBox = new TextBox
            {
                Parent    = this,
                Width     = 200,
                Height    = 20,
                Top       = top,
                Left      = 130,
                BackColor = InputBoxColour
            };

            // Same Return-key trigger; the operator text is matched against the operator column.
            OperatorTextBox.KeyPress += (s, e) =>
            {
                if (e.KeyChar == (char)Keys.Return)
                {
                    Filter();
                }
            };
        }

        private void TechniqueSetup(int top)
        {
            TechniqueCheckBox = new CheckBox
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "Technique",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            // DropDownList limits the choice to the names added below, so the SelectedItem that
            // Filter reads is one of those name strings.
            TechniqueComboBox = new ComboBox
            {
                Parent        = this,
                Width         = 200,
                Height        = 20,
                Top           = top,
                Left          = 130,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor     = InputBoxColour
            };
            // Reads the method box's selection, which MethodSetup has already set to index 0. The
            // lookup is keyed by that pair's MethodsEnum key, and each technique index is mapped
            // to its display name.
            foreach (var i in MethodConfig.MethodTechniques[((KeyValuePair<MethodsEnum, string>)MethodComboBox.SelectedItem).Key])
            {
                this.TechniqueComboBox.Items.Add(MethodConfig.TechniqueNames[i]);
            }
            // Set before the handlers are attached, so it does not call Filter during setup. This
            // expects the selected method to list at least one technique.
            TechniqueComboBox.SelectedIndex = 0;

            // Unlike the serial box, a technique change refilters even while its check box is off;
            // in that case Filter simply leaves the technique criterion out.
            TechniqueCheckBox.CheckedChanged    += (s, e) => { Filter(); };
            TechniqueComboBox.SelectedIndexChanged += (s, e) => { Filter(); };
        }

        private void MethodSetup(int top)
        {
            MethodCheckBox = new CheckBox
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "Method",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            // The items are KeyValuePair<MethodsEnum, string> entries. DisplayMember Value shows
            // the string part, and the technique lookup and Filter cast SelectedItem back to that
            // pair type.
            MethodComboBox = new ComboBox
            {
                Parent        = this,
                Width         = 200,
                Height        = 20,
                Top           = top,
                Left          = 130,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor     = InputBoxColour,
                DisplayMember = "Value"
            };
            foreach (var i in MethodConfig.MethodNames)
            {
                MethodComboBox.Items.Add(i);
            }
            // Set before the change handler exists, because that handler writes into
            // TechniqueComboBox, which TechniqueSetup has not created yet at this point.
            MethodComboBox.SelectedIndex = 0;

            MethodCheckBox.CheckedChanged       += (s, e) => { Filter(); };
            // Rebuilds the technique list for the newly chosen method, so the technique box only
            // offers techniques of the current method.
            this.MethodComboBox.SelectedIndexChanged += (s, e) =>
            {
                TechniqueComboBox.Items.Clear();
                foreach (var Tech in MethodConfig.MethodTechniques[((KeyValuePair<MethodsEnum, string>)MethodComboBox.SelectedItem).Key])
                {
                    TechniqueComboBox.Items.Add(MethodConfig.TechniqueNames[Tech]);
                }
                // Moving from no selection to index 0 raises the technique box's
                // SelectedIndexChanged, which already runs Filter. The call below runs it again
                // once both boxes hold their new values.
                TechniqueComboBox.SelectedIndex = 0;

                Filter();
            };
        }

        /// <summary>
        /// Takes top by ref so that the offset after the check box and the count row carries over
        /// to the next group. Starting from 135, the check box goes to 155 and the count row to
        /// 175.
        /// </summary>
        private void LastDayPicker(ref int top)
        {
            top = top + this.bigControlSpacing;

            this.UseLastDays = new CheckBox
            {
                Parent    = this,
                Width     = 200,
                Height    = 20,
                Text      = "Filter On Days",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.UseLastDays.CheckedChanged      += (s, e) => { Filter(); };

            top = top + this.smallControlSpacing;

            this.LastDaysLabel   = new Label
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "From Last Days",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            // The default NumericUpDown range of 0 to 100 whole days is kept. A value of 0 with
            // the filter on keeps rows that start on or after midnight today.
            this.LastDaysTextBox = new NumericUpDown
            {
                Parent    = this,
                Width     = 200,
                Height    = 20,
                Top       = top,
                Left      = 130,
                BackColor = InputBoxColour
            };
            // Changing the day count refilters only while the day filter is on; toggling the check
            // box refilters either way.
            this.LastDaysTextBox.ValueChanged    += (s, e) => { if (this.UseLastDays.Checked) { Filter(); } };
        }

        private void StartDateSetup(ref int top)
        {
            // Starting from 175, the check box goes to 195, the lower picker to 215 and the upper
            // picker to 235.
            top = top + this.bigControlSpacing;
            this.UseStartDatePicker = new CheckBox
            {
                Parent    = this,
                Width     = 200,
                Height    = 20,
                Text      = "Filter On Start Time",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            UseStartDatePicker.CheckedChanged      += (s, e) => { Filter(); };

            top = top + this.smallControlSpacing;
            this.StartTimeLabel             = new Label
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "Start Time From",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.StartTimeLowerBoundPicker  = new DateTimePicker
            {
                Parent     = this,
                Width      = 200,
                Height     = 20,
                Top        = top,
                Left       = 130,
                MinDate    = DateTimePicker.MinimumDateTime,
                MaxDate    = DateTimePicker.MaximumDateTime,
                Value      = DateTime.Today - TimeSpan.FromDays(14600),
                BackColor  = InputBoxColour
            };
            this.StartTimeLowerBoundPicker.ValueChanged += (s, e) => { if (this.UseStartDatePicker.Checked) { Filter(); } };

            top = top + this.smallControlSpacing;

            this.StartTimeUpperLabel        = new Label
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "Start Time Till",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.StartTimeUpperBoundPicker  = new DateTimePicker
            {
                Parent     = this,
                Width      = 200,
                Height     = 20,
                Top        = top,
                Left       = 130,
                MinDate    = DateTimePicker.MinimumDateTime,
                MaxDate    = DateTimePicker.MaximumDateTime,
                Value      = DateTime.Today - TimeSpan.FromDays(14600),
                BackColor  = InputBoxColour
            };
            this.StartTimeUpperBoundPicker.ValueChanged += (s, e) => { if (this.UseStartDatePicker.Checked) { Filter(); } };
        }

        private void EndDateSetup(ref int top)
        {
            // Same by-ref layout as the start group: from 235, the check box goes to 255 and the
            // two pickers to 275 and 295.
            top = top + this.bigControlSpacing;

            this.UseEndDatePicker = new CheckBox
            {
                Parent    = this,
                Width     = 200,
                Height    = 20,
                Text      = "Filter On End Time",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.UseEndDatePicker.CheckedChanged     += (s, e) => { Filter(); };

            top = top + this.smallControlSpacing;

            this.EndTimeLabel               = new Label
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "End Time From",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.EndTimeLowerBoundPicker    = new DateTimePicker
            {
                Parent     = this,
                Width      = 200,
                Height     = 20,
                Top        = top,
                Left       = 130,
                MinDate    = DateTimePicker.MinimumDateTime,
                MaxDate    = DateTimePicker.MaximumDateTime,
                Value      = DateTime.Today,
                BackColor  = InputBoxColour
            };
            this.EndTimeLowerBoundPicker.ValueChanged   += (s, e) => { if (this.UseEndDatePicker.Checked) { Filter(); } };

            top = top + this.smallControlSpacing;

            this.EndTimeUpperLabel          = new Label
            {
                Parent    = this,
                Width     = 120,
                Height    = 20,
                Text      = "End Time To",
                Top       = top,
                Left      = 10,
                Font      = new Font("Arial", 11F),
                ForeColor = FontColour
            };
            this.EndTimeUpperBoundPicker    = new DateTimePicker
            {
                Parent     = this,
                Width      = 200,
                Height     = 20,
                Top        = top,
                Left       = 130,
                MinDate    = DateTimePicker.MinimumDateTime,
                MaxDate    = DateTimePicker.MaximumDateTime,
                Value      = DateTime.Today,
                BackColor  = InputBoxColour,
                CalendarMonthBackground = InputBoxColour,
                CalendarTitleBackColor  = InputBoxColour,
            };
            this.EndTimeUpperBoundPicker.ValueChanged   += (s, e) => { if (this.UseEndDatePicker.Checked) { Filter(); } };
        }

        private void ButtonSetup(ref int top)
        {
            // From 295 the button lands at 315; top then moves to 335, and the closing line is
            // drawn 4 pixels lower, at 339.
            top = top + this.bigControlSpacing;
            this.FilterButton    = new Button
            {
                Parent    = this,
                Width     = 320,
                Height    = 20,
                Top       = top,
                Left      = 10,
                Text      = "Apply Filter",
                BackColor = InputBoxColour
            };

            top = top + this.smallControlSpacing;
            this.ClosingLine     = new Control
            {
                Parent    = this,
                Height    = 2,
                Width     = 340,
                BackColor = FontColour,
                Top       = top + 4,
                Left      = 0
            };
            // The button forces a refilter. This is how typed serial text and edited text boxes
            // take effect without pressing Return.
            FilterButton.Click          += (s, e) => { Filter(); };
        }
        #endregion

        #region Filter Functions

        /// <summary>
        /// Filters the index by each filter item, using
        /// where clauses.
        /// </summary>
        private void Filter()
        {
            // The serial is read from Text, not SelectedItem, so a typed value works too. It is
            // escaped even when the serial criterion is off.
            string sn = EscapeLikeValue(this.SerialNumberComboBox.Text);
            string title = this.TitleTextBox.Text;
            string project = this.ProjectTextBox.Text;
            string user = this.OperatorTextBox.Text;

            // Each active control adds exactly one condition, and nothing carries over from
            // earlier calls.
            List<string> criterias = new List<string>();

            if(this.SerialNumberCheckBox.Checked)
            {
                // The value is wrapped in % on both sides, so this is a substring match: SN12
                // matches ABSN123.
                criterias.Add($"[serialnumber] LIKE '%{sn}%'");
            }
            if(title.Length > 0)
            {
                criterias.Add($"[title] LIKE '%{EscapeLikeValue(title)}%'");
            }
            if(project.Length > 0)
            {
                criterias.Add($"[project] LIKE '%{EscapeLikeValue(project)}%'");
            }
            if(user.Length > 0)
            {
                criterias.Add($"[operator] LIKE '%{EscapeLikeValue(user)}%'");
            }
            if (this.TechniqueCheckBox.Checked)
            {
                // SelectedItem holds a technique name string. With no selection the
                // null-conditional gives null, which EscapeLikeValue turns into an empty string,
                // giving the pattern '%%'.
                criterias.Add($"[technique] LIKE '%{EscapeLikeValue(this.TechniqueComboBox.SelectedItem?.ToString())}%'");
            }
            if (this.MethodCheckBox.Checked)
            {
                // Matches on the method's display string, the pair's Value, not on its MethodsEnum
                // key.
                criterias.Add($"[method] LIKE '%{EscapeLikeValue(((KeyValuePair<MethodsEnum, string>)this.MethodComboBox.SelectedItem).Value)}%'");
            }
            if(this.UseLastDays.Checked)
            {
                // The cutoff is formatted as a date only, so the time of day is dropped. With 7
                // days, a row passes if its start_time is on or after midnight seven calendar days
                // back. The # signs delimit a date literal in the DataColumn expression syntax.
                criterias.Add($"start_time >= #{DateTime.Now - TimeSpan.FromDays((double)(this.LastDaysTextBox.Value)):yyyy/MM/dd}#");
            }
            if (this.UseStartDatePicker.Checked)
            {
                // Both bounds are reduced to midnight of their day, so the upper bound leaves out
                // rows that start later on that same day. The two conditions are joined with And
                // inside one criterion; no parentheses are needed because every join in the final
                // expression is AND.
                criterias.Add($"start_time >= #{this.StartTimeLowerBoundPicker.Value:yyyy/MM/dd}# And start_time <= #{this.StartTimeUpperBoundPicker.Value:yyyy/MM/dd}#");
            }
            if (this.UseEndDatePicker.Checked)
            {
                // Same shape as the start-time range, applied to end_time.
                criterias.Add($"end_time >= #{this.EndTimeLowerBoundPicker.Value:yyyy/MM/dd}# And end_time <= #{this.EndTimeUpperBoundPicker.Value:yyyy/MM/dd}#");
            }
            // Criteria are joined pairwise with AND: title a and project b give [title] LIKE '%a%'
            // AND [project] LIKE '%b%'. With no criteria the filter becomes the empty string,
            // which shows every row.
            if(criterias.Count > 0)
            {
                (this.Grid.DataSource as DataTable).DefaultView.RowFilter = criterias.Aggregate((x, y) => $"{x} AND {y}");
            }
            else
            {
                (this.Grid.DataSource as DataTable).DefaultView.RowFilter = "";
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted LIKE pattern of a row filter.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            // A null value yields an empty string.
            foreach (char c in value ?? "")
            {
                switch (c)
                {
                    // Brackets, % and * are special in row-filter LIKE patterns. Wrapping one in
                    // brackets makes it match literally: 50% becomes 50[%], and [ becomes [[].
                    case '[':
                    case ']':
                    case '%':
                    case '*':
                        escaped.Append('[').Append(c).Append(']');
                        break;
                    // A single quote would end the quoted pattern, so it is doubled: O'Neil
                    // becomes O''Neil.
                    case '\'':
                        escaped.Append("''");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }
        #endregion
    }
} // End of FilterBox
