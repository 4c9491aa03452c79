/*
 * Saved layout editor state: panel visibility, detachment and bounds, rulers, guide lines,
 * snapping and line colors. Each defaulted property is initialized from its matching constant, so
 * a newly constructed instance already holds the defaults.
 */
using ZalvaTro.Base;
using System;

namespace ContentManager.UI.Shared.Settings;

[Serializable]
public class LayoutUserSettings
{
    public const bool DefaultShowAllPanels = true;

    public const bool DefaultDetachLeftPanel = false;

    public const bool DefaultDetachRightPanel = false;

    public const bool DefaultShowRulers = true;

    public const bool DefaultShowGuideLines = true;

    public const bool DefaultAutoSnap = true;

    public const bool DefaultLockGuideLines = false;

    /// <summary>
    /// Snap distance, in the same units as guide line positions.
    /// </summary>
    public const double DefaultSnapTolerance = 10;

    /// <summary>
    /// Colors are stored as color names, not color values.
    /// </summary>
    public const string DefaultGuideLineColor = "Cyan";

    public const string DefaultBandLineColor = "Magenta";

    /// <summary>
    /// Lower bounds for field size, exposed as constants only; nothing in this class enforces them.
    /// </summary>
    public const double MinimumFieldHeight = 1;

    public const double MinimumFieldWidth = 1;

    public RectangleD DialogBounds { get; set; }

    public bool ShowAllPanels { get; set; } = DefaultShowAllPanels;

    public bool DetachLeftPanel { get; set; } = DefaultDetachLeftPanel;

    public RectangleD LeftPanelBounds { get; set; }

    public bool DetachRightPanel { get; set; } = DefaultDetachRightPanel;

    public RectangleD RightPanelBounds { get; set; }

    public bool ShowRulers { get; set; } = DefaultShowRulers;

    public bool ShowGuideLines { get; set; } = DefaultShowGuideLines;

    public bool AutoSnap { get; set; } = DefaultAutoSnap;

    public bool LockGuideLines { get; set; } = DefaultLockGuideLines;

    public string GuideLineColor { get; set; } = DefaultGuideLineColor;

    public string BandLineColor { get; set; } = DefaultBandLineColor;

    /// <summary>
    /// Null when no guide lines were saved.
    /// </summary>
    public GuideLineSetting[]? GuideLines { get; set; }

    public SwitchSettings? Expanders { get; set; }
}
