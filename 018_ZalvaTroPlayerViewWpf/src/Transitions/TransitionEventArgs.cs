/*
 * Event data that pairs a brush for the outgoing content with the incoming element, both set once
 * at construction.
 */
using System;
using System.Windows;
using System.Windows.Media;
namespace ZalvaTro.PlayerViewWpf.Transitions;

public class TransitionEventArgs : EventArgs
{
    public readonly Brush OldBrush;
    public readonly FrameworkElement NewElement;


    public TransitionEventArgs(Brush oldBrush, FrameworkElement newElement)
    {
        OldBrush = oldBrush;
        NewElement = newElement;
    }
}
