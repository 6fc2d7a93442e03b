using RalvaBex.Configs;
using RalvaBex.DataHandling;
using RalvaBex.Handlers;
using RalvaBex.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using static CyvaLix.Database;

namespace RalvaBex
{
    /// <summary>
    /// Dock panel that fits a polynomial of the chosen order through the curves of one view; the
    /// fitted lines are drawn into the view and their coefficients listed here. Only techniques
    /// and data kinds AnalyzeConfig allows are fitted.
    /// </summary>
    public class PanelAnalyze : DockContent
    {
        internal readonly NumericUpDown ViewBox = new NumericUpDown { Minimum = 1, Maximum = 1, Width = 50 };
        internal readonly NumericUpDown OrderBox = new NumericUpDown { Minimum = 1, Maximum = 9, Value = 1, Width = 50 };
        internal readonly Button FitButton = new Button { Text = "Fit", AutoSize = true };
        internal readonly Label StatusLabel = new Label { AutoSize = true };
        internal readonly DataGridView ResultGrid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly ProcessHandler ProcessHandler;

        public PanelAnalyze(ProcessHandler processHandler)
        {
            ProcessHandler = processHandler;
            Text = "Analyze";
            HideOnClose = true;
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(new Control[] { new Label { Text = "View", AutoSize = true }, ViewBox, new Label { Text = "Order", AutoSize = true }, OrderBox, FitButton, StatusLabel });
            ResultGrid.Columns.Add("Line", "Line");
            ResultGrid.Columns.Add("Coefficients", "Coefficients (c0, c1, ...)");
            ResultGrid.Columns.Add("RSquared", "R²");
            FitButton.Click += (s, e) => Fit((int)ViewBox.Value, (int)OrderBox.Value);
            VisibleChanged += (s, e) => ViewBox.Maximum = Math.Max(1, Settings.Default.NrOfViews);
            Controls.Add(ResultGrid);
            Controls.Add(bar);
        }

        /// <summary>
        /// Fits every line of the view; returns the results, or an empty list when the view's data
        /// or a selected measurement's technique cannot be analysed.
        /// </summary>
        public List<(AnalysisData, int, int)> Fit(int view, int order)
        {
            ResultGrid.Rows.Clear();
            var dataType = ProcessHandler.MQPHandler.GetDataTypeFromView(view);
            var techniques = DataHandler.SelectedDBs.Select(db => MethodConfig.TechniqueNames.FirstOrDefault(t => t.Value == db.Technique)).ToList();
            if (techniques.Count == 0 || techniques.Any(t => t.Value == null || !AnalyzeConfig.AnalyzeProcessValidation(t.Key, dataType)))
            {
                StatusLabel.Text = "This data can not be analysed";
                return new List<(AnalysisData, int, int)>();
            }
            var results = ProcessHandler.PlotWindowHandler.ApplyPolynomial(view, order);
            foreach (var (analysis, plot, line) in results)
            {
                ResultGrid.Rows.Add($"{plot}.{line + 1}", string.Join(", ", analysis.fittingParametersXY.Select(c => c.ToString("G6"))), analysis.fitQualityY.RSquared.ToString("G6"));
            }
            StatusLabel.Text = $"{results.Count} line(s) fitted";
            return results;
        }
    }
}
