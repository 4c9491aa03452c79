/*
 * Extends IAnyPlayer with thread marshalling through CanInvoke, InvokeRequired and BeginInvoke,
 * and adds access to its context, playlist player and disposed state.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Download.Context;
using Signage.Playlists;

namespace Signage {
	public interface IPlayer : IAnyPlayer {
		bool CanInvoke { get; }
		bool InvokeRequired { get; }
		void BeginInvoke(Delegate method);
		void BeginInvoke(Delegate method, params object[] args);

		IPlayerContext Context { get; }
		bool IsDisposed { get; }
		PlaylistPlayer PlaylistPlayer { get; }
	}
}
