/*
 * Contract for checking whether invoking is possible or required, and for queuing delegates with
 * optional arguments.
 */
using System;

namespace ZalvaTro.Contracts.PlayerViews
{
    public interface IPlayerSynchronizer
    {
        bool CanInvoke { get; }
        bool InvokeRequired { get; }
        void BeginInvoke(Delegate method);
        void BeginInvoke(Delegate method, params object[] args);
    }
}
