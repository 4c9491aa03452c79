/*
 * Template player contract that exposes the region players it contains.
 */
using System.Collections.Generic;

namespace ZalvaTro.Contracts.Players
{
    public interface ITemplatePlayer : IAnyPlayer
    {
        IEnumerable<IRegionPlayer> RegionPlayers { get; }
    }
}
