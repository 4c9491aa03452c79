namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    /// <summary>
    /// Represents settings to be retrieved and set in the UI
    /// </summary>
    public enum ViewSetting
    {
        /// <summary>
        /// AutoSnap is zero and is the default for an unset setting. ClearGuideLines reads as an
        /// action rather than a stored value.
        /// </summary>
        AutoSnap,
        Rulers,
        GuideLines,
        LockGuideLines,
        ClearGuideLines,
        GuideLineColor,
        BandLineColor
    }
}
