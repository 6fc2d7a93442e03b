namespace RalvaBex.DeviceState
{
    partial class DeviceStateMonitor
    {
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.PanelStatusGrid = new System.Windows.Forms.Panel();
            this.PanelBottom = new System.Windows.Forms.Panel();
            this.lblDoubleClickNote = new System.Windows.Forms.Label();
            this.deviceStateLegendGrid1 = new RalvaBex.DeviceState.DeviceStateLegendGrid();
            this.DataGrid = new RalvaBex.DeviceState.DeviceStateMonitor.CustomDataGridView();
            this.PanelStatusGrid.SuspendLayout();
            this.PanelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelStatusGrid
            // 
            this.PanelStatusGrid.Controls.Add(this.PanelBottom);
            this.PanelStatusGrid.Controls.Add(this.DataGrid);
            this.PanelStatusGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelStatusGrid.Location = new System.Drawing.Point(0, 0);
            this.PanelStatusGrid.Name = "PanelStatusGrid";
            this.PanelStatusGrid.Size = new System.Drawing.Size(800, 450);
            this.PanelStatusGrid.TabIndex = 0;
            // 
            // PanelBottom
            // 
            this.PanelBottom.Controls.Add(this.lblDoubleClickNote);
            this.PanelBottom.Controls.Add(this.deviceStateLegendGrid1);
            this.PanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelBottom.Location = new System.Drawing.Point(0, 377);
            this.PanelBottom.Name = "PanelBottom";
            this.PanelBottom.Size = new System.Drawing.Size(800, 73);
            this.PanelBottom.TabIndex = 1;
            // 
            // lblDoubleClickNote
            // 
            this.lblDoubleClickNote.AutoSize = true;
            this.lblDoubleClickNote.Location = new System.Drawing.Point(228, 11);
            this.lblDoubleClickNote.Name = "lblDoubleClickNote";
            this.lblDoubleClickNote.Size = new System.Drawing.Size(276, 13);
            this.lblDoubleClickNote.TabIndex = 1;
            this.lblDoubleClickNote.Text = "Double clicking on a channel will select it in the left panel";
            // 
            // deviceStateLegendGrid1
            // 
            this.deviceStateLegendGrid1.Location = new System.Drawing.Point(12, 11);
            this.deviceStateLegendGrid1.Name = "deviceStateLegendGrid1";
            this.deviceStateLegendGrid1.Size = new System.Drawing.Size(210, 50);
            this.deviceStateLegendGrid1.TabIndex = 0;
            // 
            // DataGrid
            // 
            this.DataGrid.AllowUserToAddRows = false;
            this.DataGrid.AllowUserToDeleteRows = false;
            this.DataGrid.AllowUserToResizeColumns = false;
            this.DataGrid.AllowUserToResizeRows = false;
            this.DataGrid.CausesValidation = false;
            this.DataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGrid.ColumnHeadersVisible = false;
            this.DataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGrid.Location = new System.Drawing.Point(0, 0);
            this.DataGrid.MultiSelect = false;
            this.DataGrid.Name = "DataGrid";
            this.DataGrid.ReadOnly = true;
            this.DataGrid.RowHeadersVisible = false;
            this.DataGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.DataGrid.Size = new System.Drawing.Size(800, 450);
            this.DataGrid.TabIndex = 0;
            this.DataGrid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGrid_CellDoubleClick);
            // 
            // DeviceStateMonitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.PanelStatusGrid);
            this.Name = "DeviceStateMonitor";
            this.Text = "Channel Overview";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DeviceStateMonitor_FormClosing);
            this.PanelStatusGrid.ResumeLayout(false);
            this.PanelBottom.ResumeLayout(false);
            this.PanelBottom.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGrid)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel PanelStatusGrid;
        private CustomDataGridView DataGrid;
        private System.Windows.Forms.Panel PanelBottom;
        private DeviceStateLegendGrid deviceStateLegendGrid1;
        private System.Windows.Forms.Label lblDoubleClickNote;
    }
}
