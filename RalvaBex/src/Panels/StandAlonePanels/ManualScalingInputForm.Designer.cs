namespace RalvaBex.Panels.StandAlonePanels
{
    partial class ManualScalingInputForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManualScalingInputForm));
            this.XAxisManualScalingGroupBox = new System.Windows.Forms.GroupBox();
            this.ManualXCheckBox = new System.Windows.Forms.CheckBox();
            this.AutomaticXCheckBox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.MaxXInput = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.MinXInput = new System.Windows.Forms.NumericUpDown();
            this.YAxisLeftManualScalingGroupBox = new System.Windows.Forms.GroupBox();
            this.ManualYLeftCheckBox = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.AutomaticYLeftCheckBox = new System.Windows.Forms.CheckBox();
            this.MaxYLeftInput = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.MinYLeftInput = new System.Windows.Forms.NumericUpDown();
            this.DiscardButton = new System.Windows.Forms.Button();
            this.SaveButton = new System.Windows.Forms.Button();
            this.YAxisRightManualScalingGroupBox = new System.Windows.Forms.GroupBox();
            this.ManualYRightCheckBox = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.AutomaticYRightCheckBox = new System.Windows.Forms.CheckBox();
            this.MaxYRightInput = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.MinYRightInput = new System.Windows.Forms.NumericUpDown();
            this.XAxisManualScalingGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MaxXInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MinXInput)).BeginInit();
            this.YAxisLeftManualScalingGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MaxYLeftInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MinYLeftInput)).BeginInit();
            this.YAxisRightManualScalingGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MaxYRightInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MinYRightInput)).BeginInit();
            this.SuspendLayout();
            // 
            // XAxisManualScalingGroupBox
            // 
            this.XAxisManualScalingGroupBox.Controls.Add(this.ManualXCheckBox);
            this.XAxisManualScalingGroupBox.Controls.Add(this.AutomaticXCheckBox);
            this.XAxisManualScalingGroupBox.Controls.Add(this.label2);
            this.XAxisManualScalingGroupBox.Controls.Add(this.MaxXInput);
            this.XAxisManualScalingGroupBox.Controls.Add(this.label1);
            this.XAxisManualScalingGroupBox.Controls.Add(this.MinXInput);
            this.XAxisManualScalingGroupBox.Location = new System.Drawing.Point(13, 13);
            this.XAxisManualScalingGroupBox.Name = "XAxisManualScalingGroupBox";
            this.XAxisManualScalingGroupBox.Size = new System.Drawing.Size(156, 111);
            this.XAxisManualScalingGroupBox.TabIndex = 0;
            this.XAxisManualScalingGroupBox.TabStop = false;
            this.XAxisManualScalingGroupBox.Text = "X-Axis";
            // 
            // ManualXCheckBox
            // 
            this.ManualXCheckBox.AutoSize = true;
            this.ManualXCheckBox.Location = new System.Drawing.Point(10, 40);
            this.ManualXCheckBox.Name = "ManualXCheckBox";
            this.ManualXCheckBox.Size = new System.Drawing.Size(61, 17);
            this.ManualXCheckBox.TabIndex = 6;
            this.ManualXCheckBox.Text = "Manual";
            this.ManualXCheckBox.UseVisualStyleBackColor = true;
            this.ManualXCheckBox.CheckedChanged += new System.EventHandler(this.ManualXCheckBox_CheckedChanged);
            // 
            // AutomaticXCheckBox
            // 
            this.AutomaticXCheckBox.AutoSize = true;
            this.AutomaticXCheckBox.Location = new System.Drawing.Point(10, 18);
            this.AutomaticXCheckBox.Name = "AutomaticXCheckBox";
            this.AutomaticXCheckBox.Size = new System.Drawing.Size(73, 17);
            this.AutomaticXCheckBox.TabIndex = 5;
            this.AutomaticXCheckBox.Text = "Automatic";
            this.AutomaticXCheckBox.UseVisualStyleBackColor = true;
            this.AutomaticXCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticXCheckBox_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 87);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Xmax:";
            // 
            // MaxXInput
            // 
            this.MaxXInput.DecimalPlaces = 5;
            this.MaxXInput.Location = new System.Drawing.Point(43, 85);
            this.MaxXInput.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
            this.MaxXInput.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this.MaxXInput.Name = "MaxXInput";
            this.MaxXInput.Size = new System.Drawing.Size(107, 20);
            this.MaxXInput.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(33, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Xmin:";
            // 
            // MinXInput
            // 
            this.MinXInput.DecimalPlaces = 5;
            this.MinXInput.Location = new System.Drawing.Point(43, 60);
            this.MinXInput.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
            this.MinXInput.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this.MinXInput.Name = "MinXInput";
            this.MinXInput.Size = new System.Drawing.Size(107, 20);
            this.MinXInput.TabIndex = 1;
            // 
            // YAxisLeftManualScalingGroupBox
            // 
            this.YAxisLeftManualScalingGroupBox.Controls.Add(this.ManualYLeftCheckBox);
            this.YAxisLeftManualScalingGroupBox.Controls.Add(this.label3);
            this.YAxisLeftManualScalingGroupBox.Controls.Add(this.AutomaticYLeftCheckBox);
            this.YAxisLeftManualScalingGroupBox.Controls.Add(this.MaxYLeftInput);
            this.YAxisLeftManualScalingGroupBox.Controls.Add(this.label4);
            this.YAxisLeftManualScalingGroupBox.Controls.Add(this.MinYLeftInput);
            this.YAxisLeftManualScalingGroupBox.Location = new System.Drawing.Point(13, 130);
            this.YAxisLeftManualScalingGroupBox.Name = "YAxisLeftManualScalingGroupBox";
            this.YAxisLeftManualScalingGroupBox.Size = new System.Drawing.Size(156, 111);
            this.YAxisLeftManualScalingGroupBox.TabIndex = 5;
            this.YAxisLeftManualScalingGroupBox.TabStop = false;
            this.YAxisLeftManualScalingGroupBox.Text = "Y-Axis Left";
            // 
            // ManualYLeftCheckBox
            // 
            this.ManualYLeftCheckBox.AutoSize = true;
            this.ManualYLeftCheckBox.Location = new System.Drawing.Point(10, 41);
            this.ManualYLeftCheckBox.Name = "ManualYLeftCheckBox";
            this.ManualYLeftCheckBox.Size = new System.Drawing.Size(61, 17);
            this.ManualYLeftCheckBox.TabIndex = 8;
            this.ManualYLeftCheckBox.Text = "Manual";
            this.ManualYLeftCheckBox.UseVisualStyleBackColor = true;
            this.ManualYLeftCheckBox.CheckedChanged += new System.EventHandler(this.ManualYLeftCheckBox_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 87);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Ymax:";
            // 
            // AutomaticYLeftCheckBox
            // 
            this.AutomaticYLeftCheckBox.AutoSize = true;
            this.AutomaticYLeftCheckBox.Location = new System.Drawing.Point(10, 19);
            this.AutomaticYLeftCheckBox.Name = "AutomaticYLeftCheckBox";
            this.AutomaticYLeftCheckBox.Size = new System.Drawing.Size(73, 17);
            this.AutomaticYLeftCheckBox.TabIndex = 7;
            this.AutomaticYLeftCheckBox.Text = "Automatic";
            this.AutomaticYLeftCheckBox.UseVisualStyleBackColor = true;
            this.AutomaticYLeftCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticYLeftCheckBox_CheckedChanged);
            // 
            // MaxYLeftInput
            // 
            this.MaxYLeftInput.DecimalPlaces = 5;
            this.MaxYLeftInput.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.MaxYLeftInput.Location = new System.Drawing.Point(43, 85);
            this.MaxYLeftInput.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.MaxYLeftInput.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.MaxYLeftInput.Name = "MaxYLeftInput";
            this.MaxYLeftInput.Size = new System.Drawing.Size(107, 20);
            this.MaxYLeftInput.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 62);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(33, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Ymin:";
            // 
            // MinYLeftInput
            // 
            this.MinYLeftInput.DecimalPlaces = 5;
            this.MinYLeftInput.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.MinYLeftInput.Location = new System.Drawing.Point(43, 60);
            this.MinYLeftInput.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.MinYLeftInput.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.MinYLeftInput.Name = "MinYLeftInput";
            this.MinYLeftInput.Size = new System.Drawing.Size(107, 20);
            this.MinYLeftInput.TabIndex = 1;
            // 
            // DiscardButton
            // 
            this.DiscardButton.Location = new System.Drawing.Point(94, 364);
            this.DiscardButton.Name = "DiscardButton";
            this.DiscardButton.Size = new System.Drawing.Size(75, 23);
            this.DiscardButton.TabIndex = 6;
            this.DiscardButton.Text = "Cancel";
            this.DiscardButton.UseVisualStyleBackColor = true;
            // 
            // SaveButton
            // 
            this.SaveButton.Location = new System.Drawing.Point(12, 364);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(75, 23);
            this.SaveButton.TabIndex = 7;
            this.SaveButton.Text = "OK";
            this.SaveButton.UseVisualStyleBackColor = true;
            // 
            // YAxisRightManualScalingGroupBox
            // 
            this.YAxisRightManualScalingGroupBox.Controls.Add(this.ManualYRightCheckBox);
            this.YAxisRightManualScalingGroupBox.Controls.Add(this.label5);
            this.YAxisRightManualScalingGroupBox.Controls.Add(this.AutomaticYRightCheckBox);
            this.YAxisRightManualScalingGroupBox.Controls.Add(this.MaxYRightInput);
            this.YAxisRightManualScalingGroupBox.Controls.Add(this.label6);
            this.YAxisRightManualScalingGroupBox.Controls.Add(this.MinYRightInput);
            this.YAxisRightManualScalingGroupBox.Location = new System.Drawing.Point(12, 247);
            this.YAxisRightManualScalingGroupBox.Name = "YAxisRightManualScalingGroupBox";
            this.YAxisRightManualScalingGroupBox.Size = new System.Drawing.Size(156, 111);
            this.YAxisRightManualScalingGroupBox.TabIndex = 9;
            this.YAxisRightManualScalingGroupBox.TabStop = false;
            this.YAxisRightManualScalingGroupBox.Text = "Y-Axis Right";
            // 
            // ManualYRightCheckBox
            // 
            this.ManualYRightCheckBox.AutoSize = true;
            this.ManualYRightCheckBox.Location = new System.Drawing.Point(10, 41);
            this.ManualYRightCheckBox.Name = "ManualYRightCheckBox";
            this.ManualYRightCheckBox.Size = new System.Drawing.Size(61, 17);
            this.ManualYRightCheckBox.TabIndex = 8;
            this.ManualYRightCheckBox.Text = "Manual";
            this.ManualYRightCheckBox.UseVisualStyleBackColor = true;
            this.ManualYRightCheckBox.CheckedChanged += new System.EventHandler(this.ManualYRightCheckBox_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 87);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(36, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Ymax:";
            // 
            // AutomaticYRightCheckBox
            // 
            this.AutomaticYRightCheckBox.AutoSize = true;
            this.AutomaticYRightCheckBox.Location = new System.Drawing.Point(10, 19);
            this.AutomaticYRightCheckBox.Name = "AutomaticYRightCheckBox";
            this.AutomaticYRightCheckBox.Size = new System.Drawing.Size(73, 17);
            this.AutomaticYRightCheckBox.TabIndex = 7;
            this.AutomaticYRightCheckBox.Text = "Automatic";
            this.AutomaticYRightCheckBox.UseVisualStyleBackColor = true;
            this.AutomaticYRightCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticYRightCheckBox_CheckedChanged);
            // 
            // MaxYRightInput
            // 
            this.MaxYRightInput.DecimalPlaces = 5;
            this.MaxYRightInput.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.MaxYRightInput.Location = new System.Drawing.Point(43, 85);
            this.MaxYRightInput.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.MaxYRightInput.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.MaxYRightInput.Name = "MaxYRightInput";
            this.MaxYRightInput.Size = new System.Drawing.Size(107, 20);
            this.MaxYRightInput.TabIndex = 3;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(7, 62);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(33, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Ymin:";
            // 
            // MinYRightInput
            // 
            this.MinYRightInput.DecimalPlaces = 5;
            this.MinYRightInput.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.MinYRightInput.Location = new System.Drawing.Point(43, 60);
            this.MinYRightInput.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.MinYRightInput.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.MinYRightInput.Name = "MinYRightInput";
            this.MinYRightInput.Size = new System.Drawing.Size(107, 20);
            this.MinYRightInput.TabIndex = 1;
            // 
            // ManualScalingInputForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(187, 394);
            this.Controls.Add(this.YAxisRightManualScalingGroupBox);
            this.Controls.Add(this.SaveButton);
            this.Controls.Add(this.DiscardButton);
            this.Controls.Add(this.YAxisLeftManualScalingGroupBox);
            this.Controls.Add(this.XAxisManualScalingGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ManualScalingInputForm";
            this.Text = " ";
            this.XAxisManualScalingGroupBox.ResumeLayout(false);
            this.XAxisManualScalingGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MaxXInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MinXInput)).EndInit();
            this.YAxisLeftManualScalingGroupBox.ResumeLayout(false);
            this.YAxisLeftManualScalingGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MaxYLeftInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MinYLeftInput)).EndInit();
            this.YAxisRightManualScalingGroupBox.ResumeLayout(false);
            this.YAxisRightManualScalingGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MaxYRightInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MinYRightInput)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox XAxisManualScalingGroupBox;
        private System.Windows.Forms.NumericUpDown MinXInput;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown MaxXInput;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox YAxisLeftManualScalingGroupBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown MaxYLeftInput;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown MinYLeftInput;
        private System.Windows.Forms.Button DiscardButton;
        private System.Windows.Forms.Button SaveButton;
        private System.Windows.Forms.CheckBox ManualXCheckBox;
        private System.Windows.Forms.CheckBox AutomaticXCheckBox;
        private System.Windows.Forms.CheckBox ManualYLeftCheckBox;
        private System.Windows.Forms.CheckBox AutomaticYLeftCheckBox;
        private System.Windows.Forms.GroupBox YAxisRightManualScalingGroupBox;
        private System.Windows.Forms.CheckBox ManualYRightCheckBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox AutomaticYRightCheckBox;
        private System.Windows.Forms.NumericUpDown MaxYRightInput;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown MinYRightInput;
    }
}
