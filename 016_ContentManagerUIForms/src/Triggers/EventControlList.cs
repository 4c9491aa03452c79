using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.UI.Forms.Triggers;

/// <summary>
/// Wrapper around the event <see cref="ComboBox"/>: one item per allowed trigger event, each with
/// the <see cref="IEventControl"/> that edits it. Interactivity gives one item per allowed gesture
/// (and per direction for swipes); those items need no editor, so their controls are not
/// WinForms controls.
/// </summary>
class EventControlList
{
    private bool _isInitialized;
    private readonly ComboBox _comboBox;
    private IEnumerable<TriggerEventType> _allowedEventTypes = (TriggerEventType[])Enum.GetValues(typeof(TriggerEventType));
    private IEnumerable<GestureType> _allowedInteractivityGestures = (GestureType[])Enum.GetValues(typeof(GestureType));

    public EventControlList(ComboBox comboBox)
    {
        _comboBox = comboBox;
        _comboBox.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
    }

    /// <summary>
    /// The event types offered; all by default. Fixed once the items are built.
    /// </summary>
    public IEnumerable<TriggerEventType> AllowedEventTypes
    {
        get => _allowedEventTypes;
        set
        {
            if (_isInitialized)
            {
                throw new InvalidOperationException("Cannot set AllowedEventTypes after control is loaded.");
            }
            _allowedEventTypes = value?.ToArray() ?? (TriggerEventType[])Enum.GetValues(typeof(TriggerEventType));
        }
    }

    /// <summary>
    /// The gestures offered for interactivity; all by default. Fixed once the items are built.
    /// </summary>
    public IEnumerable<GestureType> AllowedInteractivityGestures
    {
        get => _allowedInteractivityGestures;
        set
        {
            if (_isInitialized)
            {
                throw new InvalidOperationException("Cannot set AllowedInteractivityGestures after control is loaded.");
            }
            _allowedInteractivityGestures = value?.ToArray() ?? (GestureType[])Enum.GetValues(typeof(GestureType));
        }
    }

    public IEnumerable<IEventControl> Items
    {
        get { foreach (EventControlComboBoxItem item in _comboBox.Items) yield return item.Control; }
    }

    public IEventControl SelectedItem => ((EventControlComboBoxItem)_comboBox.SelectedItem)?.Control;

    /// <summary>
    /// Maps an event to its type; null for null or an unknown event.
    /// </summary>
    private static TriggerEventType? EventTypeOf(TriggerEvent triggerEvent) => triggerEvent switch
    {
        InteractiveTriggerEvent _ => TriggerEventType.Interactivity,
        PlayTriggerEvent _ => TriggerEventType.Play,
        StopTriggerEvent _ => TriggerEventType.Stop,
        VariableTriggerEvent _ => TriggerEventType.Variable,
        RouteTriggerEvent _ => TriggerEventType.Route,
        _ => null
    };

    /// <summary>
    /// An event is allowed when its type is, and for interactivity when its gesture is.
    /// </summary>
    public bool IsTriggerEventAllowed(TriggerEvent triggerEvent)
    {
        var type = EventTypeOf(triggerEvent);
        if (type == null || !_allowedEventTypes.Contains(type.Value))
        {
            return false;
        }
        return triggerEvent is not InteractiveTriggerEvent ite || _allowedInteractivityGestures.Contains(ite.Gesture);
    }

    /// <summary>
    /// Builds the items in <see cref="TriggerEventType"/> order and selects the first.
    /// </summary>
    public void Initialize()
    {
        _comboBox.BeginUpdate();
        _comboBox.Items.Clear();
        foreach (var type in (TriggerEventType[])Enum.GetValues(typeof(TriggerEventType)))
        {
            if (!_allowedEventTypes.Contains(type))
            {
                continue;
            }
            switch (type)
            {
                case TriggerEventType.Interactivity:
                    foreach (var gesture in (GestureType[])Enum.GetValues(typeof(GestureType)))
                    {
                        if (!_allowedInteractivityGestures.Contains(gesture))
                        {
                            continue;
                        }
                        if (gesture == GestureType.Swipe)
                        {
                            foreach (var direction in (GestureDirection[])Enum.GetValues(typeof(GestureDirection)))
                            {
                                AddGestureItem(gesture, direction);
                            }
                        }
                        else
                        {
                            AddGestureItem(gesture, GestureDirection.Any);
                        }
                    }
                    break;
                case TriggerEventType.Play:
                    AddItem("Play", new PlayEventControl());
                    break;
                case TriggerEventType.Stop:
                    AddItem("Stop", new StopEventControl());
                    break;
                case TriggerEventType.Variable:
                    AddItem("Variable", new VariableEventControl());
                    break;
                case TriggerEventType.Route:
                    AddItem("Route", new RouteEventControl());
                    break;
            }
        }
        _comboBox.EndUpdate();

        // Selected before the initialized flag is set, so the selection handling runs once, below.
        if (_comboBox.Items.Count > 0)
        {
            _comboBox.SelectedIndex = 0;
        }
        _isInitialized = true;
        HandleSelectedItemChanged();
    }

    private void AddGestureItem(GestureType gesture, GestureDirection direction)
    {
        var control = new GestureEventControl(gesture, direction);
        AddItem(control.CreateDefaultEvent().ToString(), control);
    }

    private void AddItem(string caption, IEventControl control)
    {
        control.Changed += EventControl_Changed;
        _comboBox.Items.Add(new EventControlComboBoxItem(caption, control));
    }

    private void EventControl_Changed(object sender, EventArgs e)
    {
        OnControlChanged(FieldEventArgs.Create((IEventControl)sender));
    }

    private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (_isInitialized)
        {
            HandleSelectedItemChanged();
        }
    }

    private void HandleSelectedItemChanged()
    {
        var selected = SelectedItem;
        foreach (var item in Items)
        {
            // Only the selected event's editor is visible.
            if (item is Control ctrl)
            {
                ctrl.Visible = ReferenceEquals(item, selected);
            }
        }

        OnSelectedItemChanged(EventArgs.Empty);
    }

    public event EventHandler SelectedItemChanged;

    protected virtual void OnSelectedItemChanged(EventArgs e)
    {
        SelectedItemChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Raised when the event edited by one of the controls changes.
    /// </summary>
    public event EventHandler<FieldEventArgs<IEventControl>> ControlChanged;

    protected virtual void OnControlChanged(FieldEventArgs<IEventControl> e)
    {
        ControlChanged?.Invoke(this, e);
    }

    public bool IsValid
    {
        get
        {
            if (!_isInitialized) return false;
            var selected = SelectedItem;
            return selected != null && selected.IsValid;
        }
    }

    /// <summary>
    /// Uses the first item in display order.
    /// </summary>
    public TriggerEvent CreateDefaultEvent()
    {
        if (!_isInitialized)
        {
            throw new InvalidOperationException(
                $"{nameof(EventControlList)}.{nameof(this.CreateDefaultEvent)}: not initialized.");
        }

        return Items.First().CreateDefaultEvent();
    }

    /// <summary>
    /// The selected control's event. Setting selects the item for the event's type (for
    /// interactivity, its gesture and swipe direction) and loads the event into its control; an
    /// event with no item throws.
    /// </summary>
    public TriggerEvent Event
    {
        get => SelectedItem?.Event;
        set
        {
            var type = EventTypeOf(value);
            for (int i = 0; i < _comboBox.Items.Count; i++)
            {
                var control = ((EventControlComboBoxItem)_comboBox.Items[i]).Control;
                var matches = control is GestureEventControl gestureControl
                    ? gestureControl.CreateDefaultEvent().Equals(value)
                    : type != null && EventTypeOf(control.CreateDefaultEvent()) == type;
                if (matches)
                {
                    _comboBox.SelectedIndex = i;
                    control.Event = value;
                    return;
                }
            }

            throw new ArgumentException("No event control for trigger event: " + (value?.GetType().ToString() ?? "null"), nameof(value));
        }
    }

    private class EventControlComboBoxItem
    {
        public string Caption { get; }

        public IEventControl Control { get; }

        public EventControlComboBoxItem(string caption, IEventControl control)
        {
            Caption = caption;
            Control = control;
        }

        public override string ToString()
        {
            return Caption;
        }
    }

    /// <summary>
    /// The event for one gesture (and swipe direction). It has nothing to edit, so it is always
    /// valid and never raises Changed.
    /// </summary>
    private class GestureEventControl : IEventControl
    {
        private readonly GestureType _gesture;
        private readonly GestureDirection _direction;

        public GestureEventControl(GestureType gesture, GestureDirection direction)
        {
            _gesture = gesture;
            _direction = direction;
        }

        public bool IsValid => true;

        public event EventHandler Changed;

        public TriggerEvent Event
        {
            get => CreateDefaultEvent();
            set
            {
                if (!CreateDefaultEvent().Equals(value))
                {
                    throw new ArgumentException($"value must be an InteractiveTriggerEvent for {_gesture}");
                }
            }
        }

        public TriggerEvent CreateDefaultEvent()
        {
            return new InteractiveTriggerEvent(_gesture, _direction);
        }
    }
}
