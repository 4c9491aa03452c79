/*
 * Describes a gesture start: handlers register responders with accepted gesture flags, read
 * positions relative to elements, create input providers, and mark completion or handling.
 */
using System.Collections.Generic;

namespace ZalvaTro.Contracts.Gestures
{
    public interface IGestureStartInfo
    {
        void Complete();
        bool Handled { get; set; }
        void RegisterResponse(object element, HitTestGestureTypes gestures);
        IEnumerable<GestureResponder> Responders { get; }
        long Timestamp { get; }
        bool CanRaiseTouchImmediately { get; }
        void GetPosition(object element, out double x, out double y);
        IInputProvider CreateInputProvider(object element);
        bool IsHitTest { get; }
    }
}
