namespace RalvaBex.Properties
{
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MeasurementPath {
            get {
                return ((string)(this["MeasurementPath"]));
            }
            set {
                this["MeasurementPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int RecentPoints {
            get {
                return ((int)(this["RecentPoints"]));
            }
            set {
                this["RecentPoints"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("File")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnFile {
            get {
                return ((bool)(this["ShowColumnFile"]));
            }
            set {
                this["ShowColumnFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Measurement ID")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnMeasurementId {
            get {
                return ((bool)(this["ShowColumnMeasurementId"]));
            }
            set {
                this["ShowColumnMeasurementId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Serial number")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnSerialNumber {
            get {
                return ((bool)(this["ShowColumnSerialNumber"]));
            }
            set {
                this["ShowColumnSerialNumber"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Start Time")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnStartTime {
            get {
                return ((bool)(this["ShowColumnStartTime"]));
            }
            set {
                this["ShowColumnStartTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("End time")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnEndTime {
            get {
                return ((bool)(this["ShowColumnEndTime"]));
            }
            set {
                this["ShowColumnEndTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Technique")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowColumnTechnique {
            get {
                return ((bool)(this["ShowColumnTechnique"]));
            }
            set {
                this["ShowColumnTechnique"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Method")]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowColumnMethod {
            get {
                return ((bool)(this["ShowColumnMethod"]));
            }
            set {
                this["ShowColumnMethod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Title")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnTitle {
            get {
                return ((bool)(this["ShowColumnTitle"]));
            }
            set {
                this["ShowColumnTitle"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Project")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnProject {
            get {
                return ((bool)(this["ShowColumnProject"]));
            }
            set {
                this["ShowColumnProject"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Operator")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnOperator {
            get {
                return ((bool)(this["ShowColumnOperator"]));
            }
            set {
                this["ShowColumnOperator"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("File size")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnFilesize {
            get {
                return ((bool)(this["ShowColumnFilesize"]));
            }
            set {
                this["ShowColumnFilesize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public uint NrOfDigits {
            get {
                return ((uint)(this["NrOfDigits"]));
            }
            set {
                this["NrOfDigits"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int NrOfViews {
            get {
                return ((int)(this["NrOfViews"]));
            }
            set {
                this["NrOfViews"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Channel Name")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowColumnChannelName {
            get {
                return ((bool)(this["ShowColumnChannelName"]));
            }
            set {
                this["ShowColumnChannelName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#")]
        public string ShowSelectSequence {
            get {
                return ((string)(this["ShowSelectSequence"]));
            }
            set {
                this["ShowSelectSequence"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OptionalCapacitanceCalculation {
            get {
                return ((bool)(this["OptionalCapacitanceCalculation"]));
            }
            set {
                this["OptionalCapacitanceCalculation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseMaxSize {
            get {
                return ((bool)(this["UseMaxSize"]));
            }
            set {
                this["UseMaxSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DontUseReducedSet {
            get {
                return ((bool)(this["DontUseReducedSet"]));
            }
            set {
                this["DontUseReducedSet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DarkMode {
            get {
                return ((bool)(this["DarkMode"]));
            }
            set {
                this["DarkMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point WindowLocation {
            get {
                return ((global::System.Drawing.Point)(this["WindowLocation"]));
            }
            set {
                this["WindowLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800, 500")]
        public global::System.Drawing.Size WindowSize {
            get {
                return ((global::System.Drawing.Size)(this["WindowSize"]));
            }
            set {
                this["WindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool WindowFullScreen {
            get {
                return ((bool)(this["WindowFullScreen"]));
            }
            set {
                this["WindowFullScreen"] = value;
            }
        }
    }
}
