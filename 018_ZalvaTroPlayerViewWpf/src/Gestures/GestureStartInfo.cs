/*
 * Wraps the mouse, touch or manipulation-start event that begins a gesture, records which elements
 * respond to which gesture kinds, and builds the input provider that follows the gesture. The type
 * of the stored source event decides the provider. Mouse args give a mouse provider, touch args a
 * touch provider, and anything else a manipulation provider. Mouse and touch providers receive a
 * screen-space start sample.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Gestures;

#endregion

namespace ZalvaTro.PlayerViewWpf.Gestures;

public class GestureStartInfo : GestureInputInfo, IGestureStartInfo
{
    #region Public Properties

    public IEnumerable<GestureResponder> Responders => _responders;

    #endregion

    #region Private Fields

    private readonly List<GestureResponder> _responders = new();

    #endregion

    #region Inherited

    public GestureStartInfo(MouseEventArgs e) : base(e)
    {
    }

    public GestureStartInfo(TouchEventArgs e) : base(e)
    {
    }

    public GestureStartInfo(ManipulationStartedEventArgs e) : base(e)
    {
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Completes the WPF manipulation only outside hit testing and only when the source is a
    /// manipulation start. It marks the info handled in every case.
    /// </summary>
    public void Complete()
    {
        if (!IsHitTest && _sourceArgs is ManipulationStartedEventArgs manipulationStartedArgs)
        {
            manipulationStartedArgs.Complete();
        }

        Handled = true;
    }

    /// <summary>
    /// Merges flags per element: registering one element for Touch and then Swipe leaves a single
    /// responder holding Touch|Swipe. None returns early and adds no responder.
    /// </summary>
    public void RegisterResponse(object element, HitTestGestureTypes gestures)
    {
        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        if (gestures == HitTestGestureTypes.None)
        {
            return;
        }

        GestureResponder r = _responders.FirstOrDefault(responder => responder.Element == element);
        if (r is null)
        {
            r = new GestureResponder(element);
            _responders.Add(r);
        }

        r.Gestures |= gestures;
    }

    #endregion

    #region IProvideInputData Implementation

    public bool CanRaiseTouchImmediately => true;

    public IInputProvider CreateInputProvider(object element)
    {
        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        if (element is not UIElement uie)
        {
            throw new ArgumentException(
                "Expected element of type UIElement, but got type of \"" + element.GetType() +
                "\".");
        }

        IInputProvider provider;
        if (_sourceArgs is MouseEventArgs)
        {
            provider = new MouseInputProvider(uie, FirstSample(uie));
        }
        else if (_sourceArgs is TouchEventArgs touchArgs)
        {
            provider = new TouchInputProvider(uie, FirstSample(uie), touchArgs);
        }
        else
        {
            provider = new ManipulationInputProvider(uie);
        }

        return provider;
    }

    /// <summary>
    /// Same screen conversion as GestureProvider.Start, stamped with this event's timestamp.
    /// </summary>
    private Sample FirstSample(UIElement uie)
    {
        GetPosition(uie, out double startX, out double startY);
        Point p = uie.PointToScreen(new Point(startX, startY));
        return new Sample { X = p.X, Y = p.Y, TimeStamp = Timestamp };
    }

    public void GetPosition(object element, out double x, out double y)
    {
        // The cast throws InvalidCastException when element is not an IInputElement.
        Point p = GetPosition((IInputElement)element);
        x = p.X;
        y = p.Y;
    }

    public bool IsHitTest { get; set; }

    #endregion
}
