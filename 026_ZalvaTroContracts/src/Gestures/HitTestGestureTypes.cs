/*
 * Combinable gesture flags; for example, Touch | Pan gives 9.
 */
using System;

namespace ZalvaTro.Contracts.Gestures
{
    [Flags]
    public enum HitTestGestureTypes
    {
        None = 0,
        Touch = 1,
        Swipe = 2,
        TwoTouch = 4,
        Pan = 8
    }
}
