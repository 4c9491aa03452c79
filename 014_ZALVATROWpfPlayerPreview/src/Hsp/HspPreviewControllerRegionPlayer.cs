/*
 * Names one HSP display region for the preview UI. The name is fixed at construction; null or
 * empty names are rejected, while whitespace-only names are accepted.
 */
using System;
using ContentManager.UI.ViewModels.Preview;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

internal class HspPreviewControllerRegionPlayer : IPreviewControllerRegionPlayer
{
    public HspPreviewControllerRegionPlayer(string regionName)
    {
        if (regionName is null)
        {
            throw new ArgumentNullException(nameof(regionName));
        }

        if (regionName.Length == 0)
        {
            throw new ArgumentException("Region name cannot be empty.", nameof(regionName));
        }
        
        Name = regionName;
    }

    public string Name { get; }
}
