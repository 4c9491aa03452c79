/*
 * One guide line, holding its orientation and its position along the perpendicular axis.
 */
using ZalvaTro.Base;
using System;

namespace ContentManager.UI.Shared.Settings;

[Serializable]
public class GuideLineSetting
{
    public Orientation Orientation { get; set; }
    public double Position { get; set; }
}
