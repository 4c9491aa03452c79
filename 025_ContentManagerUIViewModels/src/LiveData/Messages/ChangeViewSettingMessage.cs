/*
 * Requests a view-setting change that carries either a flag or text, depending on the constructor
 * used.
 */
namespace ContentManager.UI.ViewModels.LiveData.Messages;

public class ChangeViewSettingMessage
{
    public ChangeViewSettingMessage(ViewSetting setting, bool flag)
    {
        Setting = setting;
        Flag = flag;
    }

    public ChangeViewSettingMessage(ViewSetting setting, string text)
    {
        Setting = setting;
        Text = text;
    }

    public ViewSetting Setting
    {
        get;
    }

    public bool Flag
    {
        get;
    }

    /// <summary>
    /// Settable so a receiver can hand a different value back to the sender after Send.
    /// </summary>
    public string? Text
    {
        get; set;
    }

    public bool Bypass
    {
        get; set;
    }
}
