using System.Diagnostics;
using System.Configuration;

namespace ContentManager.Loader.Properties;

[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.3.0")]
internal sealed partial class Settings : ApplicationSettingsBase
{

    private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

    public static Settings Default
    {
        get
        {
            return defaultInstance;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string CsvPath
    {
        get
        {
            return ((string)(this["CsvPath"]));
        }
        set
        {
            this["CsvPath"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string ApplicationData
    {
        get
        {
            return ((string)(this["ApplicationData"]));
        }
        set
        {
            this["ApplicationData"] = value;
        }
    }
}
