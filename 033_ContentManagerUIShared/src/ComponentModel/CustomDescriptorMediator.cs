using ContentManager.UI.Shared.PropertyPanel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace ContentManager.UI.Shared.ComponentModel;

/// <summary>
/// Represents the liaison between an object and a proxy provider.
/// Removes the tedious duplication of code across multiple
/// implementations of the CustomDescriptor pattern.
/// </summary>
public abstract class CustomDescriptorMediator
{
    /// <summary>
    /// Counters tell whether a change is currently being handled from the descriptor side or the
    /// source side, so each side can avoid echoing the other.
    /// </summary>
    private readonly RefCounter _descriptorChangeRefCounter = new();
    /// <summary>
    /// Ordinal so names match PropertyChangedEventArgs names exactly.
    /// </summary>
    private readonly HashSet<string> _ignoreProperties = new(StringComparer.Ordinal);
    private readonly RefCounter _sourceChangeRefCounter = new();

    /// <summary>
    /// Creates an instance of <see cref="CustomDescriptorMediator"/> and raises the
    /// <see cref="CustomDescriptor"/> delegator <see cref="IValueDelegator.ValueRequested"/>
    /// and <see cref="IValueDelegator.ValueChanged"/> events.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="descriptor"/> is null</exception>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null</exception>
    /// <exception cref="ArgumentNullException"><paramref name="panel"/> is null.</exception>
    /// <param name="descriptor">The target <see cref="CustomDescriptor"/>.</param>
    /// <param name="source">The source object containing property data to be used for display.</param>
    /// <param name="panel">The visual display device used for displaying the proxy <see cref="CustomDescriptor"/>.</param>
    protected CustomDescriptorMediator(CustomDescriptor descriptor, INotifyPropertyChanged source, IPropertyPanel panel)
    {
        Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
        Source = source ?? throw new ArgumentNullException(nameof(source));
        Panel = panel ?? throw new ArgumentNullException(nameof(panel));

        // Ignored names are read once here; attributes on properties of a later runtime type are
        // not picked up.
        PopulateIgnoreProperties(Source, _ignoreProperties);

        // Subscriptions are never removed here, so the source keeps this mediator alive while the
        // source lives.
        Descriptor.ValueChanged += Descriptor_ValueChanged;
        Descriptor.ValueRequested += Descriptor_ValueRequested;
        Source.PropertyChanged += Source_PropertyChanged;
    }

    /// <summary>
    /// Tests whether the mediator is handling event-related property changes to
    /// the contained <see cref="CustomDescriptor"/>.
    /// </summary>
    protected bool IsHandlingChangeFromDescriptor
    {
        get { return _descriptorChangeRefCounter.IsRefed; }
    }

    /// <summary>
    /// Tests whether the mediator is handling event-related property changes to
    /// the object the <see cref="CustomDescriptor"/> is acting provisionally for.
    /// </summary>
    protected bool IsHandlingChangeFromSource
    {
        get { return _sourceChangeRefCounter.IsRefed; }
    }

    /// <summary>
    /// Tests whether the panel's grid should reload its <see cref="CustomDescriptor"/>
    /// because of an event-driven property change by the <see cref="Source" />.
    /// </summary>
    protected void InvalidateIfNotHandlingChangeFromDescriptor()
    {
        // When the source change came from the panel editing the descriptor, the panel already
        // shows the value, so no refresh is needed.
        if (!IsHandlingChangeFromDescriptor)
        {
            Invalidate();
        }
    }

    /// <summary>
    /// Gets the target <see cref="CustomDescriptor"/> for this mediator.
    /// </summary>
    public CustomDescriptor Descriptor { get; }

    /// <summary>
    /// Gets a reference to the source object of the property data to be used in display in
    /// the associated containing <see cref="CustomDescriptor"/>.
    /// </summary>
    protected INotifyPropertyChanged Source { get; }

    /// <summary>
    /// Displays a grid containing all <see cref="PropertySpec"/> instances supplied by the mediator.
    /// </summary>
    public IPropertyPanel Panel { get; }

    public bool IsDirty { get; set; }

    /// <summary>
    /// Refreshes the contained <see cref="Panel"/>'s display.
    /// </summary>
    protected void Invalidate()
    {
        Panel?.Refresh();
    }

    /// <summary>
    /// Locally redirects the <see cref="CustomDescriptor.ValueRequested" /> event to
    /// <see cref="HandleDescriptorValueRequested"/>.
    /// </summary>
    private void Descriptor_ValueRequested(object? sender, PropertyValueEventArgs e)
    {
        // The value is routed through a ref parameter so subclasses can either leave the incoming
        // value or replace it.
        var value = e.Value;
        HandleDescriptorValueRequested(e.PropertyName, ref value);
        e.Value = value;
    }

    /// <summary>
    /// Empty virtual stub to be implemented by subclasses unless data is not to
    /// be provided for a given descriptor by the Mediator or such data is to be marked as read only.
    /// </summary>
    /// <param name="propertyName">Target/intended descriptor.</param>
    /// <param name="value">The value of the property.</param>
    protected virtual void HandleDescriptorValueRequested(string propertyName, ref object? value)
    {
    }

    /// <summary>
    /// Locally redirects the <see cref="CustomDescriptor.ValueChanged"/> event to
    /// <see cref="HandleDescriptorValueChanged(string, object?)"/>.
    /// </summary>
    private void Descriptor_ValueChanged(object? sender, PropertyValueEventArgs e)
    {
        // The scope marks the descriptor as the change origin; source notifications raised by the
        // subclass's write then skip the panel refresh.
        using (BeginHandlingFromDescriptor())
        {
            HandleDescriptorValueChanged(e.PropertyName, e.Value);
        }
    }

    /// <summary>
    /// Begins a <see cref="IDisposable"/>-wrapped block wherein event handling code
    /// is pushed to implementing subclasses with the mediator acting as an intermediary.
    /// </summary>
    /// <returns><see cref="IDisposable" /> instance to be used as a <see cref="using" />-wrapped block.</returns>
    protected IDisposable BeginHandlingFromDescriptor()
    {
        return _descriptorChangeRefCounter.CreateScopedRef();
    }

    /// <summary>
    /// Handles the <see cref="CustomDescriptor.ValueChanged"/> event and pushes
    /// the change to the object the <see cref="CustomDescriptor"/> is delegating
    /// for and the provisionally bound <see cref="Source"/> object.
    /// </summary>
    /// <param name="propertyName">Intended target that will receive a change in value.</param>
    /// <param name="value">Value to be assigned to target property.</param>
    protected virtual void HandleDescriptorValueChanged(string? propertyName, object? value)
    {
    }

    /// <summary>
    /// Clears the set first, so it holds only the names marked with MediatorIgnoreProperty on
    /// public instance properties of the runtime type.
    /// </summary>
    public static void PopulateIgnoreProperties(object source, HashSet<string> ignoreProperties)
    {
        ignoreProperties.Clear();
        // SetProperty is not a lookup flag for GetProperties, so in effect all public instance
        // properties are checked.
        var properties = source.GetType().GetProperties(BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public);

        foreach (var p in properties)
        {
            if (p.GetCustomAttribute<MediatorIgnorePropertyAttribute>() != null)
            {
                ignoreProperties.Add(p.Name);
            }
        }
    }

    /// <summary>
    /// Locally handles the <see cref="Source" />'s 
    /// <see cref="INotifyPropertyChanged.PropertyChanged"/> event and pushes
    /// status to subclasses and internal event methods.
    /// </summary>
    private void Source_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Ignored properties neither mark the mediator dirty nor refresh the panel.
        if (_ignoreProperties.Contains(e.PropertyName))
        {
            return;
        }

        // Any other source change marks the state dirty, even one caused by the descriptor itself.
        IsDirty = true;

        // The scope lets subclass handlers see IsHandlingChangeFromSource and skip writing back to
        // the source.
        using (BeginHandlingChangeFromSource())
        {
            HandleSourcePropertyChanged(e.PropertyName);
        }

        InvalidateIfNotHandlingChangeFromDescriptor();
    }

    /// <summary>
    /// Begins a <see cref="IDisposable"/>-wrapped block wherein event handling code
    /// is pushed to subclasses implementing this mediator class not via mutation by
    /// CLR property setters but by event messaging.
    /// </summary>
    /// <returns><see cref="IDisposable" /> instance to be used as a <see cref="using" />-wrapped block.</returns>
    protected IDisposable BeginHandlingChangeFromSource()
    {
        return _sourceChangeRefCounter.CreateScopedRef();
    }

    /// <summary>
    /// Handles the <see cref="INotifyPropertyChanged.PropertyChanged" /> event and pushes
    /// the change to the <see cref="CustomDescriptor"/> binding the object the <see cref="Source"/>
    /// is delegating for and provisionally acts on behalf of.
    /// </summary>
    protected virtual void HandleSourcePropertyChanged(string propertyName)
    {
    }

    /// <summary>
    /// Displays the provisional <see cref="CustomDescriptor"/> held by the mediator
    /// and attaches itself as intermediary between the <see cref="CustomDescriptor"/>
    /// held by the mediator and the object on whose behalf the <see cref="CustomDescriptor"/>
    /// is acting provisionally.
    /// </summary>
    public void Select()
    {
        if (Panel != null)
        {
            Panel.SelectedObject = Descriptor;
        }
    }

    /// <summary>
    /// Hides any bound <see cref="CustomDescriptor"/> object from being
    /// displayed by the instantiated <see cref="Panel"/>.
    /// </summary>
    public void Clear()
    {
        if (Panel != null)
        {
            Panel.SelectedObject = null;
        }
    }

    /// <summary>
    /// Gets a reference to the target descriptor object found on initialization.
    /// </summary>
    /// <returns>The target descriptor object represented by generic type parameter.</returns>
    public CustomDescriptor GetDescriptor()
    {
        return Descriptor;
    }

    protected void CheckDependency<T>(string propertyName, object? value, Action setter)
        where T : class, IPropertyDependentViewModel
    {
        // The setter runs first so the dependent view model sees the updated state.
        setter.Invoke();
        // Nothing happens when the panel has no dependent view model of that type.
        Panel.FindDependentViewModel<T>()?.UpdateFromDependent(propertyName, value);
    }
};
