/*
 * Base view contract that exposes its player as an IAnyPlayer.
 */
using ZalvaTro.Contracts.Players;

namespace ZalvaTro.Contracts.PlayerViews
{
    public interface IAnyPlayerView
    {
        IAnyPlayer AnyPlayer { get; }
    }
}
