namespace RalvaBex
{
    partial class ChannelDataView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            this.PanelTop = new System.Windows.Forms.Panel();
            this.textPageNumber = new System.Windows.Forms.TextBox();
            this.ButtonFirstPage = new System.Windows.Forms.Button();
            this.ButtonLastPage = new System.Windows.Forms.Button();
            this.ButtonNextPage = new System.Windows.Forms.Button();
            this.ButtonPrevPage = new System.Windows.Forms.Button();
            this.TextNumPages = new System.Windows.Forms.Label();
            this.LabelNumPages = new System.Windows.Forms.Label();
            this.LabelEntriesPerPage = new System.Windows.Forms.Label();
            this.LabelPageCalc = new System.Windows.Forms.Label();
            this.ButtonUpdate = new System.Windows.Forms.Button();
            this.SpinEditRowsPerPage = new System.Windows.Forms.NumericUpDown();
            this.TextMeasID = new System.Windows.Forms.Label();
            this.TextFile = new System.Windows.Forms.Label();
            this.LabelMeasID = new System.Windows.Forms.Label();
            this.LabelFile = new System.Windows.Forms.Label();
            this.PanelData = new System.Windows.Forms.Panel();
            this.TabControlData = new System.Windows.Forms.TabControl();
            this.TabPageGrid = new System.Windows.Forms.TabPage();
            this.DataGrid = new CustomDataGridView();
            this.TabPageGraph = new System.Windows.Forms.TabPage();
            this.PanelGraphControls = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ComboBoxY2 = new System.Windows.Forms.ComboBox();
            this.ComboBoxY = new System.Windows.Forms.ComboBox();
            this.ComboBoxX = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ComboBoxChartType = new System.Windows.Forms.ComboBox();
            this.ChartData = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.PanelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpinEditRowsPerPage)).BeginInit();
            this.PanelData.SuspendLayout();
            this.TabControlData.SuspendLayout();
            this.TabPageGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGrid)).BeginInit();
            this.TabPageGraph.SuspendLayout();
            this.PanelGraphControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ChartData)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelTop
            // 
            this.PanelTop.Controls.Add(this.textPageNumber);
            this.PanelTop.Controls.Add(this.ButtonFirstPage);
            this.PanelTop.Controls.Add(this.ButtonLastPage);
            this.PanelTop.Controls.Add(this.ButtonNextPage);
            this.PanelTop.Controls.Add(this.ButtonPrevPage);
            this.PanelTop.Controls.Add(this.TextNumPages);
            this.PanelTop.Controls.Add(this.LabelNumPages);
            this.PanelTop.Controls.Add(this.LabelEntriesPerPage);
            this.PanelTop.Controls.Add(this.LabelPageCalc);
            this.PanelTop.Controls.Add(this.ButtonUpdate);
            this.PanelTop.Controls.Add(this.SpinEditRowsPerPage);
            this.PanelTop.Controls.Add(this.TextMeasID);
            this.PanelTop.Controls.Add(this.TextFile);
            this.PanelTop.Controls.Add(this.LabelMeasID);
            this.PanelTop.Controls.Add(this.LabelFile);
            this.PanelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelTop.Location = new System.Drawing.Point(0, 0);
            this.PanelTop.Name = "PanelTop";
            this.PanelTop.Size = new System.Drawing.Size(800, 121);
            this.PanelTop.TabIndex = 0;
            // 
            // textPageNumber
            // 
            this.textPageNumber.Location = new System.Drawing.Point(169, 92);
            this.textPageNumber.Name = "textPageNumber";
            this.textPageNumber.Size = new System.Drawing.Size(80, 20);
            this.textPageNumber.TabIndex = 14;
            this.textPageNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextPageNumber_KeyPress);
            this.textPageNumber.Leave += new System.EventHandler(this.TextPageNumber_Leave);
            // 
            // ButtonFirstPage
            // 
            this.ButtonFirstPage.Location = new System.Drawing.Point(7, 90);
            this.ButtonFirstPage.Name = "ButtonFirstPage";
            this.ButtonFirstPage.Size = new System.Drawing.Size(75, 23);
            this.ButtonFirstPage.TabIndex = 13;
            this.ButtonFirstPage.Text = "|<<";
            this.ButtonFirstPage.UseVisualStyleBackColor = true;
            this.ButtonFirstPage.Click += new System.EventHandler(this.ButtonFirstPage_Click);
            // 
            // ButtonLastPage
            // 
            this.ButtonLastPage.Location = new System.Drawing.Point(336, 90);
            this.ButtonLastPage.Name = "ButtonLastPage";
            this.ButtonLastPage.Size = new System.Drawing.Size(75, 23);
            this.ButtonLastPage.TabIndex = 12;
            this.ButtonLastPage.Text = ">>|";
            this.ButtonLastPage.UseVisualStyleBackColor = true;
            this.ButtonLastPage.Click += new System.EventHandler(this.ButtonLastPage_Click);
            // 
            // ButtonNextPage
            // 
            this.ButtonNextPage.Location = new System.Drawing.Point(255, 90);
            this.ButtonNextPage.Name = "ButtonNextPage";
            this.ButtonNextPage.Size = new System.Drawing.Size(75, 23);
            this.ButtonNextPage.TabIndex = 11;
            this.ButtonNextPage.Text = ">";
            this.ButtonNextPage.UseVisualStyleBackColor = true;
            this.ButtonNextPage.Click += new System.EventHandler(this.ButtonNextPage_Click);
            // 
            // ButtonPrevPage
            // 
            this.ButtonPrevPage.Location = new System.Drawing.Point(88, 90);
            this.ButtonPrevPage.Name = "ButtonPrevPage";
            this.ButtonPrevPage.Size = new System.Drawing.Size(75, 23);
            this.ButtonPrevPage.TabIndex = 10;
            this.ButtonPrevPage.Text = "<";
            this.ButtonPrevPage.UseVisualStyleBackColor = true;
            this.ButtonPrevPage.Click += new System.EventHandler(this.ButtonPrevPage_Click);
            // 
            // TextNumPages
            // 
            this.TextNumPages.AutoSize = true;
            this.TextNumPages.Location = new System.Drawing.Point(101, 74);
            this.TextNumPages.Name = "TextNumPages";
            this.TextNumPages.Size = new System.Drawing.Size(13, 13);
            this.TextNumPages.TabIndex = 9;
            this.TextNumPages.Text = "0";
            // 
            // LabelNumPages
            // 
            this.LabelNumPages.AutoSize = true;
            this.LabelNumPages.Location = new System.Drawing.Point(4, 74);
            this.LabelNumPages.Name = "LabelNumPages";
            this.LabelNumPages.Size = new System.Drawing.Size(91, 13);
            this.LabelNumPages.TabIndex = 8;
            this.LabelNumPages.Text = "Number of pages:";
            // 
            // LabelEntriesPerPage
            // 
            this.LabelEntriesPerPage.AutoSize = true;
            this.LabelEntriesPerPage.Location = new System.Drawing.Point(4, 51);
            this.LabelEntriesPerPage.Name = "LabelEntriesPerPage";
            this.LabelEntriesPerPage.Size = new System.Drawing.Size(89, 13);
            this.LabelEntriesPerPage.TabIndex = 7;
            this.LabelEntriesPerPage.Text = "Entries Per Page:";
            // 
            // LabelPageCalc
            // 
            this.LabelPageCalc.AutoSize = true;
            this.LabelPageCalc.Location = new System.Drawing.Point(310, 49);
            this.LabelPageCalc.Name = "LabelPageCalc";
            this.LabelPageCalc.Size = new System.Drawing.Size(79, 13);
            this.LabelPageCalc.TabIndex = 6;
            this.LabelPageCalc.Text = "LabelPageCalc";
            // 
            // ButtonUpdate
            // 
            this.ButtonUpdate.Location = new System.Drawing.Point(229, 44);
            this.ButtonUpdate.Name = "ButtonUpdate";
            this.ButtonUpdate.Size = new System.Drawing.Size(75, 23);
            this.ButtonUpdate.TabIndex = 5;
            this.ButtonUpdate.Text = "Update";
            this.ButtonUpdate.UseVisualStyleBackColor = true;
            this.ButtonUpdate.Click += new System.EventHandler(this.ButtonUpdate_Click);
            // 
            // SpinEditRowsPerPage
            // 
            this.SpinEditRowsPerPage.Location = new System.Drawing.Point(103, 47);
            this.SpinEditRowsPerPage.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.SpinEditRowsPerPage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.SpinEditRowsPerPage.Name = "SpinEditRowsPerPage";
            this.SpinEditRowsPerPage.Size = new System.Drawing.Size(120, 20);
            this.SpinEditRowsPerPage.TabIndex = 4;
            this.SpinEditRowsPerPage.ValueChanged += new System.EventHandler(this.SpinEditRowsPerPage_ValueChanged);
            // 
            // TextMeasID
            // 
            this.TextMeasID.AutoSize = true;
            this.TextMeasID.Location = new System.Drawing.Point(100, 31);
            this.TextMeasID.Name = "TextMeasID";
            this.TextMeasID.Size = new System.Drawing.Size(13, 13);
            this.TextMeasID.TabIndex = 3;
            this.TextMeasID.Text = "0";
            // 
            // TextFile
            // 
            this.TextFile.AutoSize = true;
            this.TextFile.Location = new System.Drawing.Point(34, 9);
            this.TextFile.Name = "TextFile";
            this.TextFile.Size = new System.Drawing.Size(255, 13);
            this.TextFile.TabIndex = 2;
            this.TextFile.Text = "Double click an item in Data Overview to load it here";
            // 
            // LabelMeasID
            // 
            this.LabelMeasID.AutoSize = true;
            this.LabelMeasID.Location = new System.Drawing.Point(3, 31);
            this.LabelMeasID.Name = "LabelMeasID";
            this.LabelMeasID.Size = new System.Drawing.Size(91, 13);
            this.LabelMeasID.TabIndex = 1;
            this.LabelMeasID.Text = "Measurement No:";
            // 
            // LabelFile
            // 
            this.LabelFile.AutoSize = true;
            this.LabelFile.Location = new System.Drawing.Point(4, 9);
            this.LabelFile.Name = "LabelFile";
            this.LabelFile.Size = new System.Drawing.Size(26, 13);
            this.LabelFile.TabIndex = 0;
            this.LabelFile.Text = "File:";
            // 
            // PanelData
            // 
            this.PanelData.Controls.Add(this.TabControlData);
            this.PanelData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelData.Location = new System.Drawing.Point(0, 121);
            this.PanelData.Name = "PanelData";
            this.PanelData.Size = new System.Drawing.Size(800, 329);
            this.PanelData.TabIndex = 1;
            // 
            // TabControlData
            // 
            this.TabControlData.Controls.Add(this.TabPageGrid);
            this.TabControlData.Controls.Add(this.TabPageGraph);
            this.TabControlData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabControlData.Location = new System.Drawing.Point(0, 0);
            this.TabControlData.Name = "TabControlData";
            this.TabControlData.SelectedIndex = 0;
            this.TabControlData.Size = new System.Drawing.Size(800, 329);
            this.TabControlData.TabIndex = 1;
            // 
            // TabPageGrid
            // 
            this.TabPageGrid.Controls.Add(this.DataGrid);
            this.TabPageGrid.Location = new System.Drawing.Point(4, 22);
            this.TabPageGrid.Name = "TabPageGrid";
            this.TabPageGrid.Padding = new System.Windows.Forms.Padding(3);
            this.TabPageGrid.Size = new System.Drawing.Size(792, 303);
            this.TabPageGrid.TabIndex = 0;
            this.TabPageGrid.Text = "Data";
            this.TabPageGrid.UseVisualStyleBackColor = true;
            // 
            // DataGrid
            // 
            this.DataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGrid.Location = new System.Drawing.Point(3, 3);
            this.DataGrid.Name = "DataGrid";
            this.DataGrid.Size = new System.Drawing.Size(786, 297);
            this.DataGrid.TabIndex = 1;
            // 
            // TabPageGraph
            // 
            this.TabPageGraph.Controls.Add(this.PanelGraphControls);
            this.TabPageGraph.Controls.Add(this.ChartData);
            this.TabPageGraph.Location = new System.Drawing.Point(4, 22);
            this.TabPageGraph.Name = "TabPageGraph";
            this.TabPageGraph.Padding = new System.Windows.Forms.Padding(3);
            this.TabPageGraph.Size = new System.Drawing.Size(792, 303);
            this.TabPageGraph.TabIndex = 1;
            this.TabPageGraph.Text = "Graph";
            this.TabPageGraph.UseVisualStyleBackColor = true;
            // 
            // PanelGraphControls
            // 
            this.PanelGraphControls.Controls.Add(this.label4);
            this.PanelGraphControls.Controls.Add(this.label3);
            this.PanelGraphControls.Controls.Add(this.label2);
            this.PanelGraphControls.Controls.Add(this.ComboBoxY2);
            this.PanelGraphControls.Controls.Add(this.ComboBoxY);
            this.PanelGraphControls.Controls.Add(this.ComboBoxX);
            this.PanelGraphControls.Controls.Add(this.label1);
            this.PanelGraphControls.Controls.Add(this.ComboBoxChartType);
            this.PanelGraphControls.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelGraphControls.Location = new System.Drawing.Point(3, 3);
            this.PanelGraphControls.Name = "PanelGraphControls";
            this.PanelGraphControls.Size = new System.Drawing.Size(786, 34);
            this.PanelGraphControls.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(494, 7);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(20, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Y2";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(347, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(14, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Y";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(200, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(14, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "X";
            // 
            // ComboBoxY2
            // 
            this.ComboBoxY2.FormattingEnabled = true;
            this.ComboBoxY2.Location = new System.Drawing.Point(514, 4);
            this.ComboBoxY2.Name = "ComboBoxY2";
            this.ComboBoxY2.Size = new System.Drawing.Size(121, 21);
            this.ComboBoxY2.TabIndex = 5;
            // 
            // ComboBoxY
            // 
            this.ComboBoxY.FormattingEnabled = true;
            this.ComboBoxY.Location = new System.Drawing.Point(367, 4);
            this.ComboBoxY.Name = "ComboBoxY";
            this.ComboBoxY.Size = new System.Drawing.Size(121, 21);
            this.ComboBoxY.TabIndex = 4;
            // 
            // ComboBoxX
            // 
            this.ComboBoxX.FormattingEnabled = true;
            this.ComboBoxX.Location = new System.Drawing.Point(220, 4);
            this.ComboBoxX.Name = "ComboBoxX";
            this.ComboBoxX.Size = new System.Drawing.Size(121, 21);
            this.ComboBoxX.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Chart Type";
            // 
            // ComboBoxChartType
            // 
            this.ComboBoxChartType.FormattingEnabled = true;
            this.ComboBoxChartType.Location = new System.Drawing.Point(68, 4);
            this.ComboBoxChartType.Name = "ComboBoxChartType";
            this.ComboBoxChartType.Size = new System.Drawing.Size(121, 21);
            this.ComboBoxChartType.TabIndex = 1;
            // 
            // ChartData
            // 
            chartArea1.AxisX.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisX.IsStartedFromZero = false;
            chartArea1.AxisX2.IsStartedFromZero = false;
            chartArea1.AxisY.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.AxisY2.IntervalAutoMode = System.Windows.Forms.DataVisualization.Charting.IntervalAutoMode.VariableCount;
            chartArea1.AxisY2.IsStartedFromZero = false;
            chartArea1.Name = "ChartArea1";
            this.ChartData.ChartAreas.Add(chartArea1);
            this.ChartData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ChartData.Location = new System.Drawing.Point(3, 3);
            this.ChartData.Name = "ChartData";
            this.ChartData.Size = new System.Drawing.Size(786, 297);
            this.ChartData.TabIndex = 0;
            this.ChartData.Text = "chart1";
            // 
            // ChannelDataView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.PanelData);
            this.Controls.Add(this.PanelTop);
            this.Name = "ChannelDataView";
            this.Text = "ChannelDataView";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChannelDataView_FormClosing);
            this.PanelTop.ResumeLayout(false);
            this.PanelTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpinEditRowsPerPage)).EndInit();
            this.PanelData.ResumeLayout(false);
            this.TabControlData.ResumeLayout(false);
            this.TabPageGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DataGrid)).EndInit();
            this.TabPageGraph.ResumeLayout(false);
            this.PanelGraphControls.ResumeLayout(false);
            this.PanelGraphControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ChartData)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel PanelTop;
        private System.Windows.Forms.Panel PanelData;
        private System.Windows.Forms.TabControl TabControlData;
        private System.Windows.Forms.TabPage TabPageGrid;
        private CustomDataGridView DataGrid;
        private System.Windows.Forms.TabPage TabPageGraph;
        private System.Windows.Forms.DataVisualization.Charting.Chart ChartData;
        private System.Windows.Forms.Panel PanelGraphControls;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox ComboBoxY2;
        private System.Windows.Forms.ComboBox ComboBoxY;
        private System.Windows.Forms.ComboBox ComboBoxX;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox ComboBoxChartType;
        private System.Windows.Forms.Label TextMeasID;
        private System.Windows.Forms.Label TextFile;
        private System.Windows.Forms.Label LabelMeasID;
        private System.Windows.Forms.Label LabelFile;
        private System.Windows.Forms.NumericUpDown SpinEditRowsPerPage;
        private System.Windows.Forms.Button ButtonUpdate;
        private System.Windows.Forms.Label LabelPageCalc;
        private System.Windows.Forms.Label TextNumPages;
        private System.Windows.Forms.Label LabelNumPages;
        private System.Windows.Forms.Label LabelEntriesPerPage;
        private System.Windows.Forms.Button ButtonFirstPage;
        private System.Windows.Forms.Button ButtonLastPage;
        private System.Windows.Forms.Button ButtonNextPage;
        private System.Windows.Forms.Button ButtonPrevPage;
        private System.Windows.Forms.TextBox textPageNumber;
    }
}
