/*
 * Holds the advertising options as user-scoped application settings behind one shared,
 * synchronized instance, Default. The options dialog reads from it and writes to it before calling
 * Save. Each property stores its value under a key equal to its own name. When nothing has been
 * saved, it returns the value from its DefaultSettingValue attribute.
 */
namespace ContentManager.UI.Advertising {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class AdvertisingSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance for use from several threads, and every caller shares
        /// this one object.
        /// </summary>
        private static AdvertisingSettings defaultInstance = ((AdvertisingSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AdvertisingSettings())));
        
        public static AdvertisingSettings Default {
            get {
                return defaultInstance;
            }
        }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomXsltFileName {
            get {
                // The key string must match the property name, or the settings lookup will not
                // find this setting.
                return ((string)(this["CustomXsltFileName"]));
            }
            set {
                this["CustomXsltFileName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Calendar")]
        public string PreferredCalendar {
            get {
                return ((string)(this["PreferredCalendar"]));
            }
            set {
                this["PreferredCalendar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ReportsFolder {
            get {
                return ((string)(this["ReportsFolder"]));
            }
            set {
                this["ReportsFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExportsFolder {
            get {
                return ((string)(this["ExportsFolder"]));
            }
            set {
                this["ExportsFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5.0")]
        public decimal AllowableVariance {
            get {
                // The cast requires a decimal in the store. The dialog assigns only values it has
                // already converted with Convert.ToDecimal.
                return ((decimal)(this["AllowableVariance"]));
            }
            set {
                this["AllowableVariance"] = value;
            }
        }
    }
}
