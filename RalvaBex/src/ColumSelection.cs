/*
 * Shows each bool application setting that has a description attribute as a checkbox, labelled and
 * sorted by that description, leaving out descriptions listed in ToolHandler.hacks. Each check
 * change is written straight to the in-memory setting and announced through OnSelectionChanged.
 * The settings store is persisted only when the form closes. List items are matched back to
 * settings purely by their description text.
 */
using System;
using System.Configuration;
using System.Linq;
using RalvaBex.Properties;
using RalvaBex.ToolHandling;

namespace RalvaBex
{
    public class ColumSelection : System.Windows.Forms.Form
    {
        /// <summary>
        /// Raised after a setting value has changed, with this form as sender and empty event args.
        /// </summary>
        public event EventHandler OnSelectionChanged;

        public ColumSelection()
        {
            InitializeComponent();
            LoadBoolSettings();
        }

        private void LoadBoolSettings()
        {
            // Clear the list
            lstBoolSettings.Items.Clear();

            // Get all settings that are of type bool
            var boolSettings = Settings.Default.PropertyValues.OfType<SettingsPropertyValue>()
                .Where(p => p.Property.PropertyType == typeof(bool) && p.HasAttributeDescription<Settings>())
                .OrderBy(p => p.AttributeDescription<Settings>());

            // Add the settings to the list
            foreach (var boolSetting in boolSettings)
            {
                if (!ToolHandler.hacks.Contains(boolSetting.AttributeDescription<Settings>()))
                {
                    lstBoolSettings.Items.Add(boolSetting.AttributeDescription<Settings>(),
                        Convert.ToBoolean(boolSetting.PropertyValue));
                }
            }

            // Add an event handler for when the selection changes
            lstBoolSettings.CheckOnClick = true;
            // Subscribing only after the list is filled means the initial checked states are
            // neither written back nor announced.
            lstBoolSettings.ItemCheck += ItemCheck;
        }

        private void ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            // ItemCheck fires before the checked state changes, so NewValue is the state being
            // applied; when it equals CurrentValue nothing is saved or raised.
            if (e.NewValue != e.CurrentValue)
            {
                SaveBoolSettings(e.Index, e.NewValue == System.Windows.Forms.CheckState.Checked);
                OnSelectionChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Takes the first setting whose description equals the item text at Index; if none
        /// matches, nothing changes. The value is stored in memory only.
        /// </summary>
        private void SaveBoolSettings(int Index, bool Value)
        {
            // Get the setting that was clicked and store the new value.
            var selectedSetting = Settings.Default.PropertyValues.OfType<SettingsPropertyValue>()
                .FirstOrDefault(p =>
                p.AttributeDescription<Settings>() == lstBoolSettings.Items[Index].ToString());
            if (selectedSetting != null)
                selectedSetting.PropertyValue = Value;
        }

        /// <summary>
        /// Writes every current setting value, including those changed in this form, to the
        /// settings store.
        /// </summary>
        private void ColumSelection_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            Settings.Default.Save();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(ColumSelection));
            PanelTop = new System.Windows.Forms.Panel();
            lstBoolSettings = new System.Windows.Forms.CheckedListBox();
            PanelBottom = new System.Windows.Forms.Panel();
            ButtonClose = new System.Windows.Forms.Button();
            PanelTop.SuspendLayout();
            PanelBottom.SuspendLayout();
            SuspendLayout();
            // 
            // PanelTop
            // 
            PanelTop.Controls.Add(lstBoolSettings);
            PanelTop.Dock = System.Windows.Forms.DockStyle.Fill;
            PanelTop.Location = new System.Drawing.Point(0, 0);
            PanelTop.Name = "PanelTop";
            PanelTop.Size = new System.Drawing.Size(196, 361);
            PanelTop.TabIndex = 1;
            // 
            // lstBoolSettings
            // 
            lstBoolSettings.FormattingEnabled = true;
            lstBoolSettings.Location = new System.Drawing.Point(3, 3);
            lstBoolSettings.Name = "lstBoolSettings";
            lstBoolSettings.Size = new System.Drawing.Size(190, 319);
            lstBoolSettings.TabIndex = 1;
            // 
            // PanelBottom
            // 
            PanelBottom.Controls.Add(ButtonClose);
            PanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            PanelBottom.Location = new System.Drawing.Point(0, 326);
            PanelBottom.Name = "PanelBottom";
            PanelBottom.Size = new System.Drawing.Size(196, 35);
            PanelBottom.TabIndex = 2;
            // 
            // ButtonClose
            // 
            ButtonClose.Location = new System.Drawing.Point(103, 5);
            ButtonClose.Name = "ButtonClose";
            ButtonClose.Size = new System.Drawing.Size(90, 25);
            ButtonClose.TabIndex = 0;
            ButtonClose.Text = "Close";
            ButtonClose.UseVisualStyleBackColor = true;
            // 
            // ColumSelection
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = ButtonClose;
            ClientSize = new System.Drawing.Size(196, 361);
            Controls.Add(PanelBottom);
            Controls.Add(PanelTop);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ColumSelection";
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            Text = "Column Selection";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(ColumSelection_FormClosing);
            PanelTop.ResumeLayout(false);
            PanelBottom.ResumeLayout(false);
            ResumeLayout(false);
        }

        private System.Windows.Forms.Panel PanelTop;
        private System.Windows.Forms.CheckedListBox lstBoolSettings;
        private System.Windows.Forms.Panel PanelBottom;
        private System.Windows.Forms.Button ButtonClose;
    }
}
