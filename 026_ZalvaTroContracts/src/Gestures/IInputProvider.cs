/*
 * Disposable source of input events that reports drag steps, completion with velocities, or
 * cancellation.
 */
using System;

namespace ZalvaTro.Contracts.Gestures
{
    public interface IInputProvider : IDisposable
    {
        event EventHandler InputCancel;
        event EventHandler<InputCompleteEventArgs> InputComplete;
        event EventHandler<InputDragEventArgs> InputDrag;
    }
}
