/*
 * Builds a docked export panel with an outer container that holds a mode dropdown and an inner
 * panel of export settings, which is rebuilt whenever the mode changes. The constructor lays out
 * both containers and builds the first mode. The dropdown action reads the inner panel's current
 * values and passes them to FormatForm, which regenerates the settings controls for the chosen
 * mode. The Export button reads both containers, fills a BaseExportInfo from their values, maps
 * the mode through GetExportType and hands the result to one exporter, then writes the outcome
 * into a status label. WndProc sets two flags so that size changes caused by maximize or minimize
 * also reformat the layout.
 */
using static CyvaLix.Database;
using RalvaBex.Exporters;
using RalvaBex.Exporters.ExportInfo;
using RalvaBex.Handlers;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalvaBex.UIBuilder.InputControls;
using RalvaBex.UIBuilder;
using WeifenLuo.WinFormsUI.Docking;

namespace RalvaBex.Panels.StandAlonePanels
{
    /// <summary>
    /// Class to manage the export UI.
    /// </summary>
    public class ExportForm : DockContent
    {
        #region Fields
        /// <summary>
        /// Input panel.
        /// </summary>
        private readonly InputControlContainer flowLayoutPanel;
        /// <summary>
        /// Main UI panel
        /// </summary>
        private readonly InputControlContainer UIPanel;
        /// <summary>
        /// Process handler of the program.
        /// </summary>
        private readonly ProcessHandler ProcessHandler;

        #endregion

        #region Form Specific
        /// <summary>
        /// Logger instance for the export form.
        /// </summary>
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here, and the base call runs whether or not
            // disposing is true.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportForm));
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "ExportForm";
            this.Text = "Export";
            this.ResumeLayout(false);
        }
        #endregion

        #region Recevinv Size
        /// <summary>
        /// Set by WndProc when a maximize command arrives, and cleared by the SizeChanged handler
        /// once it has reformatted the layout.
        /// </summary>
        private bool maximize = false;
        /// <summary>
        /// Works like maximize but for the minimize command; either flag alone triggers one
        /// reformat.
        /// </summary>
        private bool minimize = false;
        protected override void WndProc(ref Message message)
        {
            // Only system commands are inspected, and every message, matched or not, still reaches
            // the base handler at the end.
            if (message.Msg == 0x0112) // WM_SYSCOMMAND
            {
                // Check your window state here
                int param = message.WParam.ToInt32() & 0xFFF0;
                // The low four bits of a system command are used internally by Windows, so the
                // comparisons must use the masked value.
                if (param == 0xF030) // Maximized event
                {
                    maximize = true;
                }
                if (param == 0xF020) // Minimized event
                {
                    minimize = true;
                }
            }
            // The base handler runs after the flags are recorded, so the SizeChanged raised by the
            // actual maximize or minimize already sees them set.
            base.WndProc(ref message);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Main constructor of the export form.
        /// </summary>
        /// <param name="processHandler">Processhandler class to control the processes</param>
        public ExportForm(ProcessHandler processHandler)
        {
            // Designer setup runs first so that the icon, title and base size exist before the
            // handlers and containers below adjust them.
            InitializeComponent();

            // Drag resizing ends here, and the outer container is reformatted once to the new
            // width minus a 15 pixel margin. The handler is attached before flowLayoutPanel is
            // assigned, which works because it only reads the field when the event fires.
            ResizeEnd += delegate (Object s, EventArgs e)
            {
                flowLayoutPanel.Format(Width - 15);
            };

            // Maximize and minimize change the size without a drag. This handler uses the flags
            // from WndProc to reformat only in those cases, then clears both flags so that later
            // plain size changes are ignored here.
            this.SizeChanged += delegate (Object s, EventArgs e)
            {
                if (maximize || minimize)
                {
                    flowLayoutPanel.Format(Width - 15);
                    maximize = false;
                    minimize = false;
                }
            };

            // Setting Size raises SizeChanged while flowLayoutPanel is still null, but the handler
            // does not touch it because both flags are false at this point.
            Size = new Size(335, 750);
            ProcessHandler = processHandler;
            flowLayoutPanel = new InputControlContainer();
            Controls.Add(flowLayoutPanel);
            // The outer container starts at the form's 335 by 750 size, and its four-side anchor
            // makes it follow later resizes.
            flowLayoutPanel.Size = Size;
            flowLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            flowLayoutPanel.Padding = new Padding() { All = 0 };

            // The inner panel holds the mode-specific settings, and its container data bounds it
            // to 200 to 400 pixels wide and 200 to 800 high.
            UIPanel = new InputControlContainer(new InputControlContainerData()
            {
                MinimumWidth = 200,
                MaximumWidth = 400,
                MinimumHeight = 200,
                MaximumHeight = 800
            });
            UIPanel.Width = 210;
            // Height is read before MaximumSize below clamps the form, so with Size 335 by 750
            // this gives 750 - 75 = 675.
            UIPanel.Height = Height - 75;


            // Applying the limits after Size shrinks the form's height from 750 to 700, while the
            // width of 335 already lies inside the 200 to 400 range.
            MaximumSize = new Size(400, 700);
            MinimumSize = new Size(200, 300);

            // The outer container holds only the mode dropdown. Its items must match the strings
            // compared in FormatForm and GetExportType, since both pick their behaviour by exact
            // text.
            UIUtils.Create(flowLayoutPanel, new List<InputControlData>()
            {
                new DropwdownInputData()
                {
                    // Export reads the chosen mode under this name from flowLayoutPanel, not from
                    // UIPanel.
                    VariableName = "DropDown",
                    ListValues = new List<string>()
                    {
                        "Selected Measurement From View",
                        "Exactly As In View",
                        "Fit Parameter Values",
                        "Modeled Fit Result",
                        "Harmonics",
                        "User Defined"
                    },
                    Width = 200,
                    Margins = 0,
                    DefaultValue = "Selected Measurement From View",
                    Actions = new List<Action<object>>()
                    {
                        delegate(object input)
                        {
                            // The inner panel is read before it is rebuilt, and its values are
                            // passed on as initial values. This lets settings with the same
                            // variable name, such as Folder or Delimiter, carry over into the new
                            // layout.
                            Dictionary<string, object> values = UIPanel.GetResult();
                            FormatForm((string)input, values);
                        }
                    }
                },
            }, false);

            // The inner panel is added after the dropdown, so it sits below the dropdown in the
            // outer container.
            flowLayoutPanel.AddControl(UIPanel, "UIPanel");
            // The first build uses the dropdown's default mode with no prior values, and then the
            // layout is formatted to the current width.
            FormatForm("Selected Measurement From View", new Dictionary<string, object>());
            flowLayoutPanel.Format(Width - 15);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Collects control descriptions for the inner panel, with mode-specific controls first and
        /// the shared style, delimiter, figures, output and export controls after them. It then
        /// builds UIPanel from that list using initialValues. A mode string not matched below gets
        /// only the shared controls.
        /// </summary>
        public void FormatForm(string input, Dictionary<string, object> initialValues)
        {
            List<InputControlData> controlData = new List<InputControlData>();

            // The view selector is offered only for the two modes tied to a plot view; in the
            // other modes Export falls back to view 1.
            if (input == "Selected Measurement From View" || input == "Exactly As In View")
            {
                controlData.Add(new NumberUpDownInputControlData()
                {
                    DefaultValue = "View",
                    VariableName = "View",
                    MinValue = 1,
                    MaxValue = 5,
                    StartValue = 1
                });
            }

            // The split and separate checkboxes exist only in this mode. In every other mode their
            // keys are absent, and Export treats each one as unchecked.
            if (input == "Selected Measurement From View")
            {
                controlData.Add(new CollapseableInputControlContainerData()
                {
                    VariableName = "Split_Container",
                    HeaderText = "Split File On",
                    containerControls = new List<InputControlData>()
                                    {
                                        new CheckBoxInputData()
                                        {
                                            // Export reads each checkbox back as a boolean under
                                            // its VariableName, so the text in DefaultValue is
                                            // never what it compares.
                                            DefaultValue = "Cycle",
                                            VariableName = "Split_On_Cycle"
                                        },
                                        new CheckBoxInputData()
                                        {
                                            DefaultValue = "Task",
                                            VariableName = "Split_On_Task"
                                        },
                                        new CheckBoxInputData()
                                        {
                                            DefaultValue = "Channel",
                                            VariableName = "Split_On_Channel"
                                        },
                                        new CheckBoxInputData()
                                        {
                                            DefaultValue = "Scan Cycle",
                                            VariableName = "Split_On_Scan_Cycle"
                                        }
                                    },
                    Height = 151,
                    AutoScroll = false,
                    InitialCollapse = true,
                    InnerColour = Color.LightGray,
                    BorderColour = Color.Black
                });

                // Unlike the split container, this one starts expanded. Only Separate_On_Cycle
                // also switches ExportMode; the other three checkboxes only fill SeparateOptions.
                controlData.Add(new CollapseableInputControlContainerData()
                {
                    VariableName = "Separate_Container",
                    HeaderText = "Format (Show and separate)",
                    containerControls = new List<InputControlData>()
                                    {
                                        new CheckBoxInputData()
                                        {
                                            DefaultValue = "Separate Cycles",
                                            VariableName = "Separate_On_Cycle"
                                        },
                                        new CheckBoxInputData()
                                        {
                                            DefaultValue = "Separate Tasks",
                                            VariableName = "Separate_On_Task"
                                        },
                                        new CheckBoxInputData()
                                        {
                                            DefaultValue = "Separate Channels",
                                            VariableName = "Separate_On_Channel"
                                        },
                                        new CheckBoxInputData()
                                        {
                                            DefaultValue = "Separate Scan Cycles",
                                            VariableName = "Separate_On_Scan_Cycle"
                                        }
                                    },
                    Height = 151,
                    AutoScroll = false,
                    InitialCollapse = false,
                    InnerColour = Color.LightGray,
                    BorderColour = Color.Black
                });
            }
            else if (input == "User Defined")
            {
                controlData.Add(new HeaderInputData()
                {
                    DefaultValue = "Columns"
                });
                // The list is filled with every column's display name. Export maps each checked
                // name back to the first ColumnInfo with the same DisplayName, so duplicate
                // display names would all resolve to one column.
                controlData.Add(new CheckedListBoxInputData()
                {
                    VariableName = "Definition",
                    ListValues = ColumnConfig.ColumnInfoList.Select(x => x.DisplayName).ToList(),
                    Height = 200,
                    Width = 195
                });
            }

            controlData.Add(new HeaderInputData()
            {
                DefaultValue = "Style"
            });

            // Export casts this value to bool for ShowHeaders.
            controlData.Add(new CheckBoxInputData()
            {
                DefaultValue = "Headers",
                VariableName = "Header"
            });
            controlData.Add(new HeaderInputData()
            {
                DefaultValue = "Delimiter"
            });

            // The typed delimiter is used only while Use_Special_Delimiter is unchecked.
            controlData.Add(new StringTextBoxInputData()
            {
                LabelText = "Delimiter Character",
                DefaultValue = ",",
                VariableName = "Delimiter"
            });

            // When this box is checked, Export takes the selected item text of the dropdown below,
            // Tab or Space, as the delimiter string.
            controlData.Add(new CheckBoxInputData()
            {
                DefaultValue = "Use Special Delimiter (Overrides Character)",
                VariableName = "Use_Special_Delimiter"
            });

            controlData.Add(new DropwdownInputData()
            {
                ListValues = new List<string>()
                {
                    "Tab",
                    "Space"
                },
                DefaultValue = "Tab",
                VariableName = "Special_Delimiter"
            });

            controlData.Add(new HeaderInputData()
            {
                DefaultValue = "Significant Figures"
            });

            // This value is kept as text, and Export converts it with Convert.ToInt32 for both
            // Precision and the formatting string. The default 5 gives precision 5 and format E5.
            // Text that is not a whole number throws and ends in the generic error message.
            controlData.Add(new StringTextBoxInputData()
            {
                LabelText = "Figures",
                DefaultValue = "5",
                VariableName = "Significant_Figures"
            });

            controlData.Add(new HeaderInputData()
            {
                DefaultValue = "Output Target"
            });

            // Opens a folder picker and, on OK, copies the chosen path into every text box
            // registered under Folder; cancelling leaves the field unchanged.
            controlData.Add(new ButtonInputData()
            {
                DefaultValue = "Browse",
                Actions = new List<Action<object>>()
                {
                    delegate(object buttonInput)
                    {
                        FolderBrowserDialog dialog = new FolderBrowserDialog();

                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            string path = dialog.SelectedPath;

                            foreach (InputControl control in UIPanel.GetControl("Folder"))
                            {
                                if (control is StringTextBoxInput)
                                {
                                    (control as StringTextBoxInput).SetText(path);
                                }
                            }
                        }
                    }
                }
            });

            controlData.Add(new StringTextBoxInputData()
            {
                LabelText = "Folder",
                VariableName = "Folder"
            });

            // Export joins Folder and File_Name into one path, inserting a backslash between them
            // only when it is needed.
            controlData.Add(new StringTextBoxInputData()
            {
                LabelText = "File Name",
                VariableName = "File_Name"
            });

            // The button carries two actions. The second one performs the whole export inside a
            // single try block, so any failure is logged and reported in the status label.
            controlData.Add(new ButtonInputData()
            {
                DefaultValue = "Export",
                Actions = new List<Action<object>>()
                {
                    delegate(object buttonInput)
                    {
                        UIPanel.GetResult();
                    },
                    delegate(object buttonInput)
                    {
                        try
                        {
                            // Values come back keyed by VariableName. Keys from controls that the
                            // current mode did not build are missing, which is why the ContainsKey
                            // checks below are needed.
                            Dictionary<string, dynamic> extra = UIPanel.GetResult();

                            int view = extra.ContainsKey("View") ? (int)(extra["View"]) : 1;

                            // The upper bound comes from the NrOfViews setting; for example, with
                            // 4 views a value of 5 is rejected. The catch block matches this
                            // exception message to choose the text shown to the user.
                            if (view <= 0 || view > Properties.Settings.Default.NrOfViews)
                            {
                                throw new Exception("Invalid View");
                            }

                            #region Export Purpose

                            // The output query is created from the view's current query state,
                            // flagged as output, bound to the view, and given the Selection from
                            // that same state.
                            Query query = new Query(ProcessHandler.MQPHandler.GetQueryState(view).Query);
                            query.OutputQuery = true;
                            query.View = view;
                            query.Selection = ProcessHandler.MQPHandler.GetQueryState(view).Query.Selection;

                            // The mode lives in the outer container, so its result is read
                            // separately from the inner panel's values.
                            Dictionary<string, dynamic> result = flowLayoutPanel.GetResult();

                            ExportType type = GetExportType(result["DropDown"]);

                            // Columns default to the query's X, Y and Z and are replaced only in
                            // User Defined mode. FileName adds a backslash only when Folder is
                            // non-empty and does not already end in one. For example, Folder
                            // C:\out with File_Name data gives C:\out\data, C:\out\ gives the same
                            // result, and an empty Folder gives just data. ExportMode is SEPARATE
                            // only when the Separate_On_Cycle box exists and is checked; otherwise
                            // it is HORIZONTAL.
                            BaseExportInfo exportInfo = new BaseExportInfo()
                            {
                                ExportType = type,
                                Columns = new Column[]
                                {
                                    query.X,
                                    query.Y,
                                    query.Z
                                },
                                Query = query,
                                View = query.View,
                                FileName = $"{extra["Folder"]}{((extra["Folder"] as string).Length > 0 && (extra["Folder"] as string).Last() != '\\' ? "\\" : "")}{extra["File_Name"]}",
                                Delimiter = (bool)extra["Use_Special_Delimiter"] ? (string)extra["Special_Delimiter"] : (string)extra["Delimiter"],
                                ShowHeaders = (bool)extra["Header"],
                                Precision = Convert.ToInt32((string)extra["Significant_Figures"]),
                                ExportMode = (bool)(extra.ContainsKey("Separate_On_Cycle") && (bool)extra["Separate_On_Cycle"]) ? ExportMode.SEPARATE : ExportMode.HORIZONTAL
                            };

                            #region Split & Separate Options

                            // All four split types are always added, and each is false unless its
                            // checkbox exists and is checked, so the dictionary always holds every
                            // key listed here.
                            Dictionary<ExportSplitTypes, bool> split = new Dictionary<ExportSplitTypes, bool>();

                            split.Add(ExportSplitTypes.Cycle, extra.ContainsKey("Split_On_Cycle") && (bool)extra["Split_On_Cycle"]);
                            split.Add(ExportSplitTypes.Task, extra.ContainsKey("Split_On_Task") && (bool)extra["Split_On_Task"]);
                            split.Add(ExportSplitTypes.Channel, extra.ContainsKey("Split_On_Channel") && (bool)extra["Split_On_Channel"]);
                            split.Add(ExportSplitTypes.ScanCycle, extra.ContainsKey("Split_On_Scan_Cycle") && (bool)extra["Split_On_Scan_Cycle"]);
                            exportInfo.SplitOptions = split;

                            // Built the same way as the split options, from the Separate_On_
                            // checkboxes.
                            Dictionary<ExportSeparateTypes, bool> separate = new Dictionary<ExportSeparateTypes, bool>();

                            separate.Add(ExportSeparateTypes.Cycle, extra.ContainsKey("Separate_On_Cycle") && (bool)extra["Separate_On_Cycle"]);
                            separate.Add(ExportSeparateTypes.Task, extra.ContainsKey("Separate_On_Task") && (bool)extra["Separate_On_Task"]);
                            separate.Add(ExportSeparateTypes.Channel, extra.ContainsKey("Separate_On_Channel") && (bool)extra["Separate_On_Channel"]);
                            separate.Add(ExportSeparateTypes.ScanCycle, extra.ContainsKey("Separate_On_Scan_Cycle") && (bool)extra["Separate_On_Scan_Cycle"]);
                            exportInfo.SeparateOptions = separate;

                            // The format is E followed by the figure count, such as E5 for the
                            // default, and comes from a second conversion of the same text used
                            // for Precision.
                            exportInfo.FormattingString = string.Format("E{0}", Convert.ToInt32(extra["Significant_Figures"]));
                            #endregion

                            #endregion

                            #region Export Processing

                            // The selected measurements are stored on the export info in every
                            // mode, including modes whose exporter is passed other data.
                            exportInfo.SelectedDBs = ProcessHandler.MQPHandler.GetSelectedMeasurements();

                            // Exactly one exporter runs for the matched mode, and each is
                            // constructed fresh with the process handler.
                            if (type == ExportType.Selected)
                            {
                                DataExporter dataExporter = new DataExporter(ProcessHandler);
                                dataExporter.ExportData(exportInfo, ProcessHandler.MQPHandler.GetSelectedMeasurements());
                            }
                            else if (type == ExportType.InView)
                            {
                                ExactInViewExporter viewExporter = new ExactInViewExporter(ProcessHandler);
                                // This mode exports the plot window's data for the chosen view
                                // instead of the selected measurements.
                                viewExporter.ExportData(exportInfo, ProcessHandler.PlotWindowHandler.GetViewData(view));
                            }
                            else if (type == ExportType.UserDefined)
                            {
                                // The checked list comes back as a list of display names, which
                                // may be empty.
                                List<string> selection = (List<string>)extra["Definition"];

                                List<Column> columns = new List<Column>();

                                foreach (string item in selection)
                                {
                                    ColumnInfo columnInfo2 = ColumnConfig.ColumnInfoList.Find(x => x.DisplayName == item);
                                    columns.Add(columnInfo2.Column);
                                }

                                // When nothing is checked, no exporter runs for this mode.
                                if (columns.Count > 0)
                                {
                                    // The chosen columns replace the default X, Y and Z both on
                                    // the export info and in the argument passed directly to the
                                    // exporter.
                                    exportInfo.Columns = columns.ToArray();

                                    UserDefinedExporter userDefinedExporter = new UserDefinedExporter(ProcessHandler);

                                    userDefinedExporter.ExportUserData(exportInfo, columns.ToArray());
                                }
                            }
                            else if (type == ExportType.Modeled)
                            {
                                FitExporter fitExporter = new FitExporter(ProcessHandler);
                                fitExporter.ExportData(exportInfo, ProcessHandler.MQPHandler.GetSelectedMeasurements());
                            }
                            else if (type == ExportType.Harmonics)
                            {
                                HarmonicExporter harmonicExporter = new HarmonicExporter(ProcessHandler);
                                harmonicExporter.ExportData(exportInfo, ProcessHandler.MQPHandler.GetSelectedMeasurements());
                            }
                            else if (type == ExportType.Fit)
                            {
                                FitParExporter fitParExporter = new FitParExporter(ProcessHandler);
                                fitParExporter.ExportData(exportInfo, ProcessHandler.MQPHandler.GetSelectedMeasurements());
                            }


                            // Reached only when no exception was thrown; the success text is
                            // written to each label registered as Output_Label.
                            foreach (InputControl control in UIPanel.GetControl("Output_Label"))
                            {
                                if (control is LabelInput)
                                {
                                    (control as LabelInput).SetValue("Completed the data exporting process");
                                }
                            }
                        }
                        #endregion
                        catch (Exception e)
                        {
                            // The full exception goes to the log, while the user sees only one of
                            // two fixed messages.
                            logger.Error(e);

                            // Only the Invalid View exception thrown above gets a specific
                            // message. Every other failure, such as a non-numeric figure count,
                            // shows the generic one.
                            string message = e.Message == "Invalid View" ? "An invalid view is selected" : "An error occured while exporting your data.";

                            foreach (InputControl control in UIPanel.GetControl("Output_Label"))
                            {
                                if (control is LabelInput)
                                {
                                    (control as LabelInput).SetValue(message);
                                }
                            }
                        }
                    }
                }
            });

            // Added last so that the status label sits below the Export button; it starts empty
            // and is filled in by the export action.
            controlData.Add(new LabelInputData()
            {
                DefaultValue = "",
                VariableName = "Output_Label"
            });

            // UIPanel is rebuilt from the collected list, with the carried-over values passed as
            // initial values.
            UIUtils.Create(UIPanel, controlData, initialValues, true);
        }

        /// <summary>
        /// Maps the dropdown text to an ExportType by exact comparison. Any other text, including
        /// null, falls through every check and returns Selected.
        /// </summary>
        private ExportType GetExportType(string state)
        {
            if (state == "Selected Measurement From View")
            {
                return ExportType.Selected;
            }
            if (state == "Exactly As In View")
            {
                return ExportType.InView;
            }
            if (state == "Fit Parameter Values")
            {
                return ExportType.Fit;
            }
            if (state == "Modeled Fit Result")
            {
                return ExportType.Modeled;
            }
            if (state == "Harmonics")
            {
                return ExportType.Harmonics;
            }
            if (state == "User Defined")
            {
                return ExportType.UserDefined;
            }

            return ExportType.Selected;
        }
        #endregion
    }
}
