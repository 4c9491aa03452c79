// The authoring program's user settings (the designer file of its Settings.settings is not in the tree): the
// properties the program's files read and write, kept per user (roaming) by ApplicationSettingsBase.
namespace ContentManager.UI.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Configuration.SettingsManageabilityAttribute(global::System.Configuration.SettingsManageability.Roaming)]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        
        /// <summary>Set until the settings of an earlier version have been upgraded into this one.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CallUpgrade {
            get {
                return ((bool)(this["CallUpgrade"]));
            }
            set {
                this["CallUpgrade"] = value;
            }
        }
        
        /// <summary>Set until the user settings of the old x86 folders have been copied once.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MigrateSettings {
            get {
                return ((bool)(this["MigrateSettings"]));
            }
            set {
                this["MigrateSettings"] = value;
            }
        }
        
        /// <summary>Set until the installer's default connection has been applied.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ApplyDefaultConnection {
            get {
                return ((bool)(this["ApplyDefaultConnection"]));
            }
            set {
                this["ApplyDefaultConnection"] = value;
            }
        }
        
        /// <summary>Set until CustomColors has been moved to CustomColors46.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MigrateCustomColors {
            get {
                return ((bool)(this["MigrateCustomColors"]));
            }
            set {
                this["MigrateCustomColors"] = value;
            }
        }
        
        /// <summary>The colour dialog's custom colours of earlier versions (RGB without alpha).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int[] CustomColors {
            get {
                return ((int[])(this["CustomColors"]));
            }
            set {
                this["CustomColors"] = value;
            }
        }
        
        /// <summary>The colour dialog's custom colours (ARGB).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public uint[] CustomColors46 {
            get {
                return ((uint[])(this["CustomColors46"]));
            }
            set {
                this["CustomColors46"] = value;
            }
        }
        
        /// <summary>Set once ShowNetworkMonitor and ShowAllConnectionOptions have their first values.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowFeaturesInitialized {
            get {
                return ((bool)(this["ShowFeaturesInitialized"]));
            }
            set {
                this["ShowFeaturesInitialized"] = value;
            }
        }
        
        /// <summary>The Base64 entropy the protected settings are encrypted with.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Entropy {
            get {
                return ((string)(this["Entropy"]));
            }
            set {
                this["Entropy"] = value;
            }
        }
        
        /// <summary>The connections the user has opened.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::ContentManager.UI.Settings.CmConnectionInfo> Connections {
            get {
                return ((global::System.Collections.Generic.List<global::ContentManager.UI.Settings.CmConnectionInfo>)(this["Connections"]));
            }
            set {
                this["Connections"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowAllConnectionOptions {
            get {
                return ((bool)(this["ShowAllConnectionOptions"]));
            }
            set {
                this["ShowAllConnectionOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowAllContentStorageOptions {
            get {
                return ((bool)(this["ShowAllContentStorageOptions"]));
            }
            set {
                this["ShowAllContentStorageOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowAllDeploymentOptions {
            get {
                return ((bool)(this["ShowAllDeploymentOptions"]));
            }
            set {
                this["ShowAllDeploymentOptions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowNetworkMonitor {
            get {
                return ((bool)(this["ShowNetworkMonitor"]));
            }
            set {
                this["ShowNetworkMonitor"] = value;
            }
        }
        
        /// <summary>Whether signing on with the Windows account is left out.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableADAutoLogon {
            get {
                return ((bool)(this["DisableADAutoLogon"]));
            }
            set {
                this["DisableADAutoLogon"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Default")]
        public global::ContentManager.UI.Settings.FailedAuthBehavior FailedAuthenticationBehavior {
            get {
                return ((global::ContentManager.UI.Settings.FailedAuthBehavior)(this["FailedAuthenticationBehavior"]));
            }
            set {
                this["FailedAuthenticationBehavior"] = value;
            }
        }
        
        /// <summary>Minutes between autosaves; zero or less: no autosave.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AutosaveInterval {
            get {
                return ((int)(this["AutosaveInterval"]));
            }
            set {
                this["AutosaveInterval"] = value;
            }
        }
        
        /// <summary>The version of the launch information the user has seen.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LaunchInfoDialogVersion {
            get {
                return ((int)(this["LaunchInfoDialogVersion"]));
            }
            set {
                this["LaunchInfoDialogVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0, 0")]
        public global::System.Drawing.Rectangle MainFormBounds {
            get {
                return ((global::System.Drawing.Rectangle)(this["MainFormBounds"]));
            }
            set {
                this["MainFormBounds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.Forms.FormWindowState MainFormWindowState {
            get {
                return ((global::System.Windows.Forms.FormWindowState)(this["MainFormWindowState"]));
            }
            set {
                this["MainFormWindowState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int NetworkGridWidth {
            get {
                return ((int)(this["NetworkGridWidth"]));
            }
            set {
                this["NetworkGridWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::ContentManager.UI.TreeGrid.FlyGridState NetworkGridState {
            get {
                return ((global::ContentManager.UI.TreeGrid.FlyGridState)(this["NetworkGridState"]));
            }
            set {
                this["NetworkGridState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::ContentManager.UI.TreeGrid.FlyGridState ContentGridState {
            get {
                return ((global::ContentManager.UI.TreeGrid.FlyGridState)(this["ContentGridState"]));
            }
            set {
                this["ContentGridState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::ContentManager.UI.TreeGrid.FlyGridState TemplateGridState {
            get {
                return ((global::ContentManager.UI.TreeGrid.FlyGridState)(this["TemplateGridState"]));
            }
            set {
                this["TemplateGridState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::ContentManager.UI.TreeGrid.FlyGridState AppGridState {
            get {
                return ((global::ContentManager.UI.TreeGrid.FlyGridState)(this["AppGridState"]));
            }
            set {
                this["AppGridState"] = value;
            }
        }
        
        /// <summary>The network monitor's refresh interval (0: no refresh on an interval).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StatusRefreshInterval {
            get {
                return ((int)(this["StatusRefreshInterval"]));
            }
            set {
                this["StatusRefreshInterval"] = value;
            }
        }
        
        /// <summary>The network monitor's columns as the user left them.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::ContentManager.UI.ViewModels.PlayerStatus.StatusColumnViewModel> StatusColumnSettings {
            get {
                return ((global::System.Collections.Generic.List<global::ContentManager.UI.ViewModels.PlayerStatus.StatusColumnViewModel>)(this["StatusColumnSettings"]));
            }
            set {
                this["StatusColumnSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings> ContentColumns {
            get {
                return ((global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings>)(this["ContentColumns"]));
            }
            set {
                this["ContentColumns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings> TemplateColumns {
            get {
                return ((global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings>)(this["TemplateColumns"]));
            }
            set {
                this["TemplateColumns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings> AppColumns {
            get {
                return ((global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings>)(this["AppColumns"]));
            }
            set {
                this["AppColumns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings> UserColumns {
            get {
                return ((global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings>)(this["UserColumns"]));
            }
            set {
                this["UserColumns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings> GroupColumns {
            get {
                return ((global::System.Collections.Generic.List<global::ContentManager.UI.Shared.Settings.ColumnSettings>)(this["GroupColumns"]));
            }
            set {
                this["GroupColumns"] = value;
            }
        }
        
        /// <summary>The dock manager's saved layout (Base64).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DockingState {
            get {
                return ((string)(this["DockingState"]));
            }
            set {
                this["DockingState"] = value;
            }
        }
        
        /// <summary>The layout version DockingState was saved with.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DockingStateVersion {
            get {
                return ((int)(this["DockingStateVersion"]));
            }
            set {
                this["DockingStateVersion"] = value;
            }
        }
        
        /// <summary>The service name of the preview controller last chosen.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PreviewController {
            get {
                return ((string)(this["PreviewController"]));
            }
            set {
                this["PreviewController"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableBrowserDebugging {
            get {
                return ((bool)(this["EnableBrowserDebugging"]));
            }
            set {
                this["EnableBrowserDebugging"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableBrowserDebuggingEdge {
            get {
                return ((bool)(this["EnableBrowserDebuggingEdge"]));
            }
            set {
                this["EnableBrowserDebuggingEdge"] = value;
            }
        }
        
        /// <summary>The folder media were last imported from.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MediaPath {
            get {
                return ((string)(this["MediaPath"]));
            }
            set {
                this["MediaPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AppConfigurationDialogWpfWidth {
            get {
                return ((double)(this["AppConfigurationDialogWpfWidth"]));
            }
            set {
                this["AppConfigurationDialogWpfWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AppConfigurationDialogWpfHeight {
            get {
                return ((double)(this["AppConfigurationDialogWpfHeight"]));
            }
            set {
                this["AppConfigurationDialogWpfHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AppConfigurationDialogWpfPropertiesStarWidth {
            get {
                return ((double)(this["AppConfigurationDialogWpfPropertiesStarWidth"]));
            }
            set {
                this["AppConfigurationDialogWpfPropertiesStarWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double AppConfigurationDialogWpfPreviewStarWidth {
            get {
                return ((double)(this["AppConfigurationDialogWpfPreviewStarWidth"]));
            }
            set {
                this["AppConfigurationDialogWpfPreviewStarWidth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Size PublishAppDialogSize {
            get {
                return ((global::System.Drawing.Size)(this["PublishAppDialogSize"]));
            }
            set {
                this["PublishAppDialogSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.Forms.FormWindowState PublishAppDialogWindowState {
            get {
                return ((global::System.Windows.Forms.FormWindowState)(this["PublishAppDialogWindowState"]));
            }
            set {
                this["PublishAppDialogWindowState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Size VariablesDialogSize {
            get {
                return ((global::System.Drawing.Size)(this["VariablesDialogSize"]));
            }
            set {
                this["VariablesDialogSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0, 0")]
        public global::System.Drawing.Rectangle DeploymentDialogBounds {
            get {
                return ((global::System.Drawing.Rectangle)(this["DeploymentDialogBounds"]));
            }
            set {
                this["DeploymentDialogBounds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0, 0")]
        public global::System.Drawing.Rectangle WayfindingDialogBounds {
            get {
                return ((global::System.Drawing.Rectangle)(this["WayfindingDialogBounds"]));
            }
            set {
                this["WayfindingDialogBounds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WayfindingEditorShowExtendedAttributes {
            get {
                return ((bool)(this["WayfindingEditorShowExtendedAttributes"]));
            }
            set {
                this["WayfindingEditorShowExtendedAttributes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public global::System.Drawing.Color WayfindingEditorLocationColor {
            get {
                return ((global::System.Drawing.Color)(this["WayfindingEditorLocationColor"]));
            }
            set {
                this["WayfindingEditorLocationColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color WayfindingEditorSelectedLocationColor {
            get {
                return ((global::System.Drawing.Color)(this["WayfindingEditorSelectedLocationColor"]));
            }
            set {
                this["WayfindingEditorSelectedLocationColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gray")]
        public global::System.Drawing.Color WayfindingEditorInactivePathColor {
            get {
                return ((global::System.Drawing.Color)(this["WayfindingEditorInactivePathColor"]));
            }
            set {
                this["WayfindingEditorInactivePathColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Orange")]
        public global::System.Drawing.Color WayfindingEditorSelectedPathColor {
            get {
                return ((global::System.Drawing.Color)(this["WayfindingEditorSelectedPathColor"]));
            }
            set {
                this["WayfindingEditorSelectedPathColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Drawing.Color WayfindingEditorIntersectionColor {
            get {
                return ((global::System.Drawing.Color)(this["WayfindingEditorIntersectionColor"]));
            }
            set {
                this["WayfindingEditorIntersectionColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LightYellow")]
        public global::System.Drawing.Color WayfindingEditorAreaColor {
            get {
                return ((global::System.Drawing.Color)(this["WayfindingEditorAreaColor"]));
            }
            set {
                this["WayfindingEditorAreaColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color WayfindingEditorWorkspaceColor {
            get {
                return ((global::System.Drawing.Color)(this["WayfindingEditorWorkspaceColor"]));
            }
            set {
                this["WayfindingEditorWorkspaceColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::ContentManager.UI.Shared.Settings.LayoutContentUserSettings LiveDataLayout {
            get {
                return ((global::ContentManager.UI.Shared.Settings.LayoutContentUserSettings)(this["LiveDataLayout"]));
            }
            set {
                this["LiveDataLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::ContentManager.UI.Shared.Settings.CloudAppContentUserSettings CloudAppSettings {
            get {
                return ((global::ContentManager.UI.Shared.Settings.CloudAppContentUserSettings)(this["CloudAppSettings"]));
            }
            set {
                this["CloudAppSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthAudience {
            get {
                return ((string)(this["AuthAudience"]));
            }
            set {
                this["AuthAudience"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthClientId {
            get {
                return ((string)(this["AuthClientId"]));
            }
            set {
                this["AuthClientId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthServer {
            get {
                return ((string)(this["AuthServer"]));
            }
            set {
                this["AuthServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ZalvatroCloudUrl {
            get {
                return ((string)(this["ZalvatroCloudUrl"]));
            }
            set {
                this["ZalvatroCloudUrl"] = value;
            }
        }
        
        /// <summary>Further hosts the cloud services may be reached on.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<string> ZalvatroCloudHosts {
            get {
                return ((global::System.Collections.Generic.List<string>)(this["ZalvatroCloudHosts"]));
            }
            set {
                this["ZalvatroCloudHosts"] = value;
            }
        }
        
        /// <summary>The LoginRegion name last signed in to.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ZalvatroCloudRegion {
            get {
                return ((string)(this["ZalvatroCloudRegion"]));
            }
            set {
                this["ZalvatroCloudRegion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ZalvatroCloudUsername {
            get {
                return ((string)(this["ZalvatroCloudUsername"]));
            }
            set {
                this["ZalvatroCloudUsername"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ContentStoreIntegrationEnabled {
            get {
                return ((bool)(this["ContentStoreIntegrationEnabled"]));
            }
            set {
                this["ContentStoreIntegrationEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ContentStoreServer {
            get {
                return ((string)(this["ContentStoreServer"]));
            }
            set {
                this["ContentStoreServer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ContentStoreUserName {
            get {
                return ((string)(this["ContentStoreUserName"]));
            }
            set {
                this["ContentStoreUserName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ContentStorePassword {
            get {
                return ((string)(this["ContentStorePassword"]));
            }
            set {
                this["ContentStorePassword"] = value;
            }
        }
    }
}
