// The migration utility's user settings (the designer file of its Settings.settings is not in the tree): the cloud
// sign-in settings its files read and write, kept per user by ApplicationSettingsBase.
namespace ZALVATRO.CloudDatabaseMigrationUtility.Properties {
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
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
        public string ZalvatroCloudUrl {
            get {
                return ((string)(this["ZalvatroCloudUrl"]));
            }
            set {
                this["ZalvatroCloudUrl"] = value;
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
        public bool DisableADAutoLogon {
            get {
                return ((bool)(this["DisableADAutoLogon"]));
            }
            set {
                this["DisableADAutoLogon"] = value;
            }
        }
    }
}
