using ContentManager.UI.ViewModels.Preview;
using Signage.Regions;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// A region of the in-process preview's template, as the preview window lists and advances it.
    /// </summary>
    internal class PreviewControllerRegionPlayer : IPreviewControllerRegionPlayer
    {
        public PreviewControllerRegionPlayer(RegionPlayer regionPlayer)
        {
            RegionPlayer = regionPlayer;
        }

        public RegionPlayer RegionPlayer { get; }

        public string Name => RegionPlayer.ScheduledRegion?.Region?.Name;
    }
}
