namespace RalvaBex.DeviceState
{
    partial class DeviceStateLegendGrid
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.datagridLegend = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.datagridLegend)).BeginInit();
            this.SuspendLayout();
            // 
            // datagridLegend
            // 
            this.datagridLegend.AllowUserToAddRows = false;
            this.datagridLegend.AllowUserToDeleteRows = false;
            this.datagridLegend.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.datagridLegend.ColumnHeadersVisible = false;
            this.datagridLegend.Dock = System.Windows.Forms.DockStyle.Fill;
            this.datagridLegend.Location = new System.Drawing.Point(0, 0);
            this.datagridLegend.Name = "datagridLegend";
            this.datagridLegend.ReadOnly = true;
            this.datagridLegend.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.datagridLegend.Size = new System.Drawing.Size(150, 150);
            this.datagridLegend.TabIndex = 0;
            this.datagridLegend.Resize += new System.EventHandler(this.GridLegend_Resize);
            // 
            // DeviceStateLegendGrid
            // 
            this.Controls.Add(this.datagridLegend);
            this.Name = "DeviceStateLegendGrid";
            ((System.ComponentModel.ISupportInitialize)(this.datagridLegend)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView datagridLegend;
    }
}
