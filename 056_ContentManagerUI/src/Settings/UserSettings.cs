/*
 * Exposes user-visible settings as properties that read and assign Properties.Settings.Default
 * directly. It also converts between the Windows Forms and ZalvaTro.Base sort-order enums. Setters
 * change only the in-memory settings object; nothing in this class saves it.
 * ShowAllContentStorageOptions is read-only here, while SettingsWriter assigns that same setting.
 */
using System;
using System.Drawing;
using ContentManager.UI.Forms;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Utilities;
using UiUtil = ContentManager.UI.Utilities.UiUtil;

namespace ContentManager.UI.Settings;

/// <summary>
///     A helper layer for settings the user can see.
/// </summary>
public class UserSettings : IUserSettings
{
    /// <summary>
    /// Mirrors the setting of the same name; assigning replaces the stored array.
    /// </summary>
    public uint[] CustomColors46
    {
        get { return Properties.Settings.Default.CustomColors46; }
        set { Properties.Settings.Default.CustomColors46 = value; }
    }

    public LayoutContentUserSettings LiveDataLayout
    {
        get { return Properties.Settings.Default.LiveDataLayout; }
        set { Properties.Settings.Default.LiveDataLayout = value; }
    }

    public CloudAppContentUserSettings CloudAppSettings
    {
        get { return Properties.Settings.Default.CloudAppSettings; }
        set { Properties.Settings.Default.CloudAppSettings = value; }
    }

    /// <summary>
    /// These dialog dimensions are stored as double values, unlike the Size and Rectangle settings
    /// used by the other dialogs.
    /// </summary>
    public double AppConfigurationDialogWpfWidth
    {
        get { return Properties.Settings.Default.AppConfigurationDialogWpfWidth; }
        set { Properties.Settings.Default.AppConfigurationDialogWpfWidth = value; }
    }

    public double AppConfigurationDialogWpfHeight
    {
        get { return Properties.Settings.Default.AppConfigurationDialogWpfHeight; }
        set { Properties.Settings.Default.AppConfigurationDialogWpfHeight = value; }
    }

    public double AppConfigurationDialogWpfPropertiesStarWidth
    {
        get { return Properties.Settings.Default.AppConfigurationDialogWpfPropertiesStarWidth; }
        set { Properties.Settings.Default.AppConfigurationDialogWpfPropertiesStarWidth = value; }
    }

    public double AppConfigurationDialogWpfPreviewStarWidth
    {
        get { return Properties.Settings.Default.AppConfigurationDialogWpfPreviewStarWidth; }
        set { Properties.Settings.Default.AppConfigurationDialogWpfPreviewStarWidth = value; }
    }

    /// <summary>
    ///     Converts the specified sort order to an equivalent non-Windows Forms version of the
    ///     <see cref="ZalvaTro.Base.SortOrder" /> enumeration.
    /// </summary>
    /// <param name="sort">The <see cref="System.Windows.Forms.SortOrder" /> to convert.</param>
    /// <returns>A <see cref="ZalvaTro.Base.SortOrder" /> equivalent to the specified sort order.</returns>
    public static ZalvaTro.Base.SortOrder Convert(System.Windows.Forms.SortOrder sort)
    {
        // Maps None, Ascending and Descending member by member. Any other value, such as an
        // out-of-range integer cast to the enum, throws ArgumentOutOfRangeException naming the
        // parameter.
        switch (sort)
        {
            case System.Windows.Forms.SortOrder.None:
                return ZalvaTro.Base.SortOrder.None;
            case System.Windows.Forms.SortOrder.Ascending:
                return ZalvaTro.Base.SortOrder.Ascending;
            case System.Windows.Forms.SortOrder.Descending:
                return ZalvaTro.Base.SortOrder.Descending;
            default:
                throw new ArgumentOutOfRangeException("sort");
        }
    }

    /// <summary>
    ///     Converts the specified sort order to an equivalent Windows Forms version of the
    ///     <see cref="System.Windows.Forms.SortOrder" /> enumeration.
    /// </summary>
    /// <param name="sort">The <see cref="ZalvaTro.Base.SortOrder" /> to convert.</param>
    /// <returns>A <see cref="System.Windows.Forms.SortOrder" /> equivalent to the specified sort order.</returns>
    public static System.Windows.Forms.SortOrder Convert(ZalvaTro.Base.SortOrder sort)
    {
        // Inverse of the other overload, so converting one of the three named members there and
        // back returns the starting value.
        switch (sort)
        {
            case ZalvaTro.Base.SortOrder.None:
                return System.Windows.Forms.SortOrder.None;
            case ZalvaTro.Base.SortOrder.Ascending:
                return System.Windows.Forms.SortOrder.Ascending;
            case ZalvaTro.Base.SortOrder.Descending:
                return System.Windows.Forms.SortOrder.Descending;
            default:
                throw new ArgumentOutOfRangeException("sort");
        }
    }

    /// <summary>
    /// Size is a struct, so the getter returns a copy. Changing its fields does not alter the
    /// setting until the value is assigned back.
    /// </summary>
    public Size VariablesDialogSize
    {
        get { return Properties.Settings.Default.VariablesDialogSize; }
        set { Properties.Settings.Default.VariablesDialogSize = value; }
    }

    public bool ShowAllContentStorageOptions => Properties.Settings.Default.ShowAllContentStorageOptions;

    /// <summary>
    /// Computed by UiUtil on each read rather than stored here; it has no setter.
    /// </summary>
    public string ZalvatroCloudServerUrl => UiUtil.GetZalvatroCloudUrl();

    /// <summary>
    /// Rectangle is a struct, so edits to the returned value take effect only after it is assigned
    /// back through the setter.
    /// </summary>
    public Rectangle DeploymentDialogBounds
    {
        get { return Properties.Settings.Default.DeploymentDialogBounds; }
        set { Properties.Settings.Default.DeploymentDialogBounds = value; }
    }
}
