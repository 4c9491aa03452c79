/*
 * Exposes the player context that an object is associated with.
 */
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Shared;

public interface IPlayerContextual
{
    IPlayerContext PlayerContext { get; }
}
