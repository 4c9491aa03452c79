using System.Linq;
namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// Captures transferring elements from one container to another.
/// </summary>
public class TransferInfo
{
    /// <summary>
    /// Gets or sets the source container
    /// </summary>
    public ITransferContainer Source               { get; set; }

    /// <summary>
    /// Gets or sets the enum target containers
    /// </summary>
    /// <remarks>
    /// Could be WPF Layer, Zone, Zone Layout, Where Condition etc target containers
    /// </remarks>
    public IEnumerable<ITransferContainer> Containers { get; set; }

    /// <summary>
    /// The elements that can be snapped to; CanAutoSnap is false when this is null or empty.
    /// </summary>
    public IEnumerable<IDragElement> Peers { get; set; }

    public double                          SnapTolerance { get; set; }

    /// <summary>
    /// Both checks handle null before calling Any(), so an unset container list means no transfer
    /// rather than an exception.
    /// </summary>
    public bool CanTransfer
    {
        get => Source != null && Containers != null && Containers.Any();
    }

    public bool CanAutoSnap
    {
        get => Source != null && Peers != null && Peers.Any();
    }
}
