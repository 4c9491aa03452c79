using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
namespace ZalvaTro.PlayerViewWpf.Transitions;

/// <summary>
/// An 'attached property' class used to limit and control the transitions that an element can participate in during a
/// narrative change.
/// </summary>
public class Transitionability
{
    /// <summary>
    /// Gets the transitionability of an element.
    /// </summary>
    /// <param name="obj">The element</param>
    /// <returns>The element's transitionability</returns>
    public static Transitionability GetTransitionability(DependencyObject obj)
    {
        return (Transitionability) obj.GetValue(TransitionabilityProperty);
    }
    
    /// <summary>
    /// Sets the transitionability of an element.
    /// </summary>
    /// <param name="obj">The element</param>
    /// <param name="value">The new transitionability to assign to the element</param>
    public static void SetTransitionability(DependencyObject obj, Transitionability value)
    {
        obj.SetValue(TransitionabilityProperty, value);
    }
    
    /// <summary>
    /// Registered under the name "CanTransition" with a null default, so an element without one
    /// reads back null.
    /// </summary>
    public static readonly DependencyProperty TransitionabilityProperty = DependencyProperty.RegisterAttached(
        "CanTransition", 
        typeof(Transitionability), 
        typeof(DependencyObject),
        new UIPropertyMetadata(null)
    );
    
    /// <summary>
    /// Gets whether or not this element should 'fly' out of view alongside the next narrative.
    /// </summary>
    /// <param name="obj">The element</param>
    /// <returns>Boolean value</returns>
    public static bool GetCanFlyOut(FrameworkElement obj)
    {
        return (bool) obj.GetValue(CanFlyOutProperty);
    }
    
    /// <summary>
    /// Sets whether or not this element should 'fly' out of view alongside the next narrative.
    /// </summary>
    /// <param name="obj">The element</param>
    /// <param name="value">Boolean value</param>
    public static void SetCanFlyOut(FrameworkElement obj, bool value)
    {
        obj.SetValue(CanFlyOutProperty, value);
    }
    
    public static readonly DependencyProperty CanFlyOutProperty = DependencyProperty.RegisterAttached(
        "CanFlyOut", 
        typeof(bool), 
        typeof(FrameworkElement),
        new UIPropertyMetadata(false)
    );


    /// <summary>
    /// The default instance allows every transition until names are added.
    /// </summary>
    public Transitionability() : this(true)
    {
    }


    private bool _allowByDefault = true;
    /// <summary>
    /// The list turns into an exception list: refused names when allowing by default, permitted
    /// names otherwise.
    /// </summary>
    private readonly List<string> _transitionNames = new();


    public Transitionability(bool allowByDefault)
    {
        _allowByDefault = allowByDefault;
    }
    
    public bool AllowByDefault
    {
        get => _allowByDefault;
        set => _allowByDefault = value;
    }

    public void Add(string transitionName)
    {
        // Duplicate check here is case-sensitive, while IsAllowed matches ignoring case.
        if (!_transitionNames.Contains(transitionName))
        {
            _transitionNames.Add(transitionName);
        }
    }

    public void Remove(string transitionName)
    {
        // Removal is case-sensitive; a name added with different casing stays in the list.
        _transitionNames.Remove(transitionName);
    }

    public bool IsAllowed(string transitionName)
    {
        bool contained = _transitionNames.Contains(transitionName, StringComparer.CurrentCultureIgnoreCase);
        // With AllowByDefault true, a listed name is refused; with it false, only listed names are
        // allowed.
        return (AllowByDefault && !contained) || (!AllowByDefault && contained);
    }
}
