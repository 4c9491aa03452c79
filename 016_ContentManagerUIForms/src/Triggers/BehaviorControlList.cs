/*
 * Keeps a combo box of behavior editors in a fixed display order and shows only the editor that is
 * selected. Initialize reads Context, SourceScheduledItem, Factory and IsTemplateOrPlaylist, so
 * they should be set before it runs. It builds one cached editor per caption, fills the list and
 * then locks Context and SourceScheduledItem. CheckEventBehaviors rebuilds the list when the
 * trigger event changes, reusing the cached editors and reselecting by caption. While the list is
 * rebuilt, a Bufferer swallows the combo box's selection events so handlers only react to the
 * final selection. The Behavior property maps a click behavior to its editor, selects that editor
 * and hands the behavior over, and ControlChanged forwards edits from any listed editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Triggers;
using ContentManager.Util;
using System.Windows.Forms;
using static Logging;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Forms.Triggers;

/// <summary>
/// Wrapper around the <see cref="System.Windows.Forms.ComboBox"/> for its <see cref="ComboBox.Items"/>
/// (<see cref="IBehaviorControl"/>)
/// </summary>
class BehaviorControlList
{
    /// <summary>
    /// Becomes true at the end of Initialize; after that Context and SourceScheduledItem refuse
    /// changes and CheckEventBehaviors starts acting.
    /// </summary>
    private bool _isInitialized;
    private readonly ComboBox _comboBox;
    /// <summary>
    /// Non-null only while SetBehaviors rebuilds the list; ComboBox_SelectedIndexChanged records
    /// into it instead of reacting.
    /// </summary>
    private Bufferer _bufferer;
    /// <summary>
    /// One editor per caption, created once in Initialize and reused by every rebuild, so the same
    /// instances return to the list each time.
    /// </summary>
    private IDictionary<string, IBehaviorControl> _cachedControls;
    private IPlayerContext _context;

    /// <summary>
    /// Explicitly specify the order of the items in the combo box.
    /// </summary>
    /// <see cref="AddItem(string,IBehaviorControl)"/>
    private static readonly Dictionary<Type, int> _comboBoxOrder = new Dictionary<Type, int>
    {
        { typeof(PlayContentBehaviorControl), 0 },
        { typeof(RestartBehaviorControl), 1 },
        { typeof(IListBehaviorControl), 2 },
        { typeof(ScriptBehaviorControl), 3 },
        { typeof(KeyboardBehaviorControl), 4 },
        { typeof(CommandBehaviorControl), 5 }
    };

    public IListBehaviorControlFactory Factory { get; set; }

    public BehaviorControlList(ComboBox comboBox)
    {
        _comboBox = comboBox;
        _comboBox.SelectedIndexChanged += ComboBox_SelectedIndexChanged;
    }

    public IPlayerContext Context
    {
        get => _context;
        set
        {
            if (_isInitialized)
            {
                throw new InvalidOperationException(
                    "Cannot set Context after control is loaded.");
            }
            _context = value;
        }
    }

    public IEnumerable<IBehaviorControl> Items
    {
        // Casts every entry to BehaviorControlComboBoxItem, so only AddItem may put items into the
        // combo box.
        get { foreach (BehaviorControlComboBoxItem item in _comboBox.Items) yield return item.Control; }
    }

    /// <summary>
    /// Get or set the ScheduledItem that is the source for the Behavior created by this <see cref="BehaviorControlList"/>.
    /// </summary>
    private ScheduledContent _sourceScheduledItem;
    public ScheduledContent SourceScheduledItem
    {
        get => _sourceScheduledItem;
        set
        {
            if (_isInitialized)
            {
                throw new InvalidOperationException("Cannot set SourceScheduledItem after control is loaded.");
            }
            _sourceScheduledItem = value;
        }
    }

    public bool IsTemplateOrPlaylist { get; set; }

    public ScheduledContent TargetScheduledItem
    {
        // List and Restart editors report their source item as the target; any other editor, or no
        // selection, gives null.
        get => SelectedItem switch
        {
            PlayContentBehaviorControl c => c.TargetScheduledItem,
            IListBehaviorControl c => c.SourceScheduledItem,
            RestartBehaviorControl c => c.SourceScheduledItem,
            _ => null
        };
    }

    private void BeginBuffering()
    {
        if (_bufferer == null)
            _bufferer = new Bufferer();
    }

    private bool EndBuffering()
    {
        var bufferer = _bufferer;
        _bufferer = null;
        return bufferer != null && bufferer.DidSet;
    }

    private bool IsBuffering => _bufferer != null;

    public void Initialize()
    {
        // Script, Keyboard and Command need no scheduled item, so they are always created; the
        // other three exist only when SourceScheduledItem is set.
        _cachedControls = new Dictionary<string, IBehaviorControl>(StringComparer.InvariantCulture)
        {
            {"Script", new ScriptBehaviorControl()},
            {"Keyboard", new KeyboardBehaviorControl()},
            {"Command", new CommandBehaviorControl()},
        };
        if (SourceScheduledItem != null)
        {
            _cachedControls.Add("Play Content",
                new PlayContentBehaviorControl(SourceScheduledItem, Context));
            _cachedControls.Add("Restart", new RestartBehaviorControl(SourceScheduledItem));

            if (Factory != null)
            {
                // Show List is cached here but is only put into the list by the Behavior setter.
                _cachedControls.Add("Show List", Factory.Create(SourceScheduledItem, Context));
            }
            else
            {
                Logger.Error("BehaviorControlList.Factory not set.");
            }
        }

        SetBehaviors(null);

        // Script is always added, so index 0 exists; this selection is made outside buffering, so
        // it reaches the handler.
        _comboBox.SelectedIndex = 0;
        _isInitialized = true;
        // Runs once more after _isInitialized is set, so visibility and SelectedItemChanged
        // reflect the finished state.
        HandleSelectedItemChanged();
    }

    private void SetBehaviors(TriggerEvent triggerEvent)
    {
        // Clearing and inserting items moves the selection; buffering keeps those intermediate
        // changes away from HandleSelectedItemChanged.
        BeginBuffering();

        _comboBox.BeginUpdate();
        _comboBox.Items.Clear();

        AddItem("Script");

        // A template or playlist gets only Script unless the trigger is a variable trigger, which
        // gets the full set.
        if (!IsTemplateOrPlaylist || triggerEvent is VariableTriggerEvent)
        {
            if (SourceScheduledItem != null)
            {
                AddItem("Play Content");
                AddItem("Restart");
            }

            AddItem("Keyboard");
            AddItem("Command");
        }

        _comboBox.EndUpdate();

        EndBuffering();
    }

    public void CheckEventBehaviors(TriggerEvent triggerEvent)
    {
        // Does nothing before Initialize or while a rebuild is already buffering.
        if (_isInitialized && !IsBuffering)
        {
            var selected = _comboBox.SelectedItem as BehaviorControlComboBoxItem;

            // Remove binding.
            foreach (BehaviorControlComboBoxItem item in _comboBox.Items)
            {
                // AddItem subscribes again to the same cached editors, so without this each
                // rebuild would add one more handler and ControlChanged would fire repeatedly.
                item.Control.Changed -= BehaviorControl_Changed;
            }

            SetBehaviors(triggerEvent);

            // Re-select
            var selectedIdx = false;
            // Editors are matched by caption; if the old choice is no longer offered, the first
            // item is taken. Example: Keyboard selected, then a template gets a non-variable
            // event, so only Script remains and index 0 is selected.
            foreach (BehaviorControlComboBoxItem item in _comboBox.Items)
            {
                if (item.Caption.Equals(selected.Caption))
                {
                    selectedIdx = true;
                    _comboBox.SelectedItem = item;
                    break;
                }
            }
            if (!selectedIdx)
            {
                _comboBox.SelectedIndex = 0;
            }
            HandleSelectedItemChanged();
        }
    }

    /// <summary>
    /// Event raised when an item is added to the list.
    /// Gives opportunity for third-party (public) handlers to modify the control.
    /// </summary>
    public event EventHandler<FieldEventArgs<IBehaviorControl>> ListItemAdded;

    protected virtual void OnListItemAdded(FieldEventArgs<IBehaviorControl> e)
    {
        ListItemAdded?.Invoke(this, e);
    }

    /// <summary>
    /// Get the cached instance of the control with key <see param="caption"/> and add it to the list of control instances.
    /// </summary>
    /// <param name="caption"></param>
    private void AddItem(string caption)
    {
        AddItem(caption, _cachedControls[caption]);
    }

    private void AddItem(string caption, IBehaviorControl control)
    {
        var type = control.GetType();
        // At most one editor of each exact runtime type may be listed.
        if (ItemIndexByType(type) >= 0)
        {
            throw new ArgumentException($"Cannot add item of type {type}. A control of this type already exists.");
        }

        // Find order controls should be displayed.
        int i = 0;
        int idx = OrderOf(type);
        // Inserts before the first item with a higher order, so equal orders keep insertion order.
        // Example: with Script (3) and Keyboard (4) listed, Play Content (0) stops at i = 0 and
        // goes first, while Command (5) runs to the end.
        for (; i < _comboBox.Items.Count; i++)
        {
            var item = (BehaviorControlComboBoxItem)_comboBox.Items[i];
            if (idx < OrderOf(item.Control.GetType()))
                break;
        }

        // Subscribed on every insert; CheckEventBehaviors unsubscribes before rebuilding.
        control.Changed += BehaviorControl_Changed;
        _comboBox.Items.Insert(i, new BehaviorControlComboBoxItem(caption, control));
        // Raised after the item is in the combo box, so handlers already see it in Items.
        OnListItemAdded(FieldEventArgs.Create(control));
    }

    private static int OrderOf(Type type)
    {
        // List editors come from the factory with their own concrete type, so every implementation
        // of IListBehaviorControl takes slot 2; any other type missing from _comboBoxOrder throws
        // KeyNotFoundException.
        return typeof(IListBehaviorControl).IsAssignableFrom(type)
            ? _comboBoxOrder[typeof(IListBehaviorControl)]
            : _comboBoxOrder[type];
    }

    /// <summary>
    /// Forwards an editor's Changed event as ControlChanged, with that editor as the field.
    /// </summary>
    private void BehaviorControl_Changed(object sender, EventArgs e)
    {
        OnControlChanged(FieldEventArgs.Create((IBehaviorControl)sender));
    }

    private void ComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        // During a rebuild, only remember that the selection moved.
        if (IsBuffering)
        {
            _bufferer.Set();
            return;
        }

        HandleSelectedItemChanged();
    }

    private void HandleSelectedItemChanged()
    {
        var selected = SelectedItem;
        foreach (var item in Items)
        {
            if (item is Control ctrl)
            {
                // Only editors that are WinForms controls are toggled: the selected one is shown
                // and the rest are hidden.
                ctrl.Visible = ReferenceEquals(item, selected);
            }
        }

        OnSelectedItemChanged(EventArgs.Empty);
    }

    public IBehaviorControl SelectedItem => ((BehaviorControlComboBoxItem)_comboBox.SelectedItem)?.Control;

    public void SelectByType<T>()
    {
        var type = typeof(T);
        var idx = ItemIndexByType(type);
        if (idx >= 0)
        {
            // A changed index raises SelectedIndexChanged, which updates visibility unless a
            // rebuild is buffering.
            _comboBox.SelectedIndex = idx;
        }
        else
        {
            // The current selection stays as it was.
            Logger.Info($"Cannot select behavior control of type {type}. Control of this type is not in items.");
        }
    }

    private int ItemIndexByType(Type type)
    {
        var i = 0;
        foreach (var item in Items)
        {
            // Compares exact runtime types, so a subclass does not match its base type's entry.
            // An interface type matches any item implementing it.
            if (type.IsInterface ? type.IsInstanceOfType(item) : type.Equals(item.GetType()))
            {
                return i;
            }
            i++;
        }
        return -1;
    }

    public event EventHandler SelectedItemChanged;

    protected virtual void OnSelectedItemChanged(EventArgs e)
    {
        SelectedItemChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Event raised when the item of any specific control type that may have multiple <see cref="IBehaviorControl"/> instances is changed.
    /// </summary>
    public event EventHandler<FieldEventArgs<IBehaviorControl>> ControlChanged;

    protected virtual void OnControlChanged(FieldEventArgs<IBehaviorControl> e)
    {
        ControlChanged?.Invoke(this, e);
    }

    public bool IsValid
    {
        get
        {
            // False before Initialize or with nothing selected; otherwise the selected editor
            // decides.
            if (!_isInitialized) return false;
            var selected = SelectedItem;
            return selected != null && selected.IsValid;
        }
    }

    /// <summary>
    /// Uses the first item in display order, the one the list selects first: Play Content when a
    /// source item is set, else Script.
    /// </summary>
    public InteractiveClickBehavior CreateDefaultBehavior()
    {
        if (!_isInitialized)
        {
            throw new InvalidOperationException(
                $"{nameof(BehaviorControlList)}.{nameof(this.CreateDefaultBehavior)}: not initialized.");
        }

        // Items is not empty after Initialize, since Script is always added.
        return Items.First().CreateDefaultBehavior();
    }

    public InteractiveClickBehavior Behavior
    {
        get => SelectedItem?.Behavior;
        set
        {
            switch (value)
            {
                case PlayContentClickBehavior _:
                    SelectByType<PlayContentBehaviorControl>();
                    break;
                case ListClickBehavior _:
                    // SetBehaviors never adds Show List, so a list behavior adds its cached editor
                    // on demand.
                    if (ItemIndexByType(typeof(IListBehaviorControl)) < 0)
                    {
                        AddItem("Show List");
                    }
                    SelectByType<IListBehaviorControl>();
                    break;
                case RestartClickBehavior _:
                    SelectByType<RestartBehaviorControl>();
                    break;
                case KeyboardEventBehavior _:
                    SelectByType<KeyboardBehaviorControl>();
                    break;
                case PlayerCommandBehavior _:
                    SelectByType<CommandBehaviorControl>();
                    break;
                case ExecuteScriptBehavior _:
                    SelectByType<ScriptBehaviorControl>();
                    break;
                // Behavior types without an editor are rejected.
                default:
                    throw new ArgumentException("Unknown ClickBehavior type: " + value.GetType(), nameof(value));
            }

            // The behavior goes to whichever editor is selected once the switch has run.
            SelectedItem.Behavior = value;
        }
    }

    private class BehaviorControlComboBoxItem
    {
        public string Caption
        {
            get;
            private set;
        }

        public IBehaviorControl Control
        {
            get;
            private set;
        }

        public BehaviorControlComboBoxItem(string caption, IBehaviorControl control)
        {
            Caption = caption;
            Control = control;
        }

        /// <summary>
        /// The combo box displays this caption as the item's text.
        /// </summary>
        public override string ToString()
        {
            return Caption;
        }
    }
}

/// <summary>
/// Flag recording that a selection change happened while buffering; each buffering span starts with
/// a fresh instance.
/// </summary>
class Bufferer
{
    public void Set()
    {
        DidSet = true;
    }

    public bool DidSet
    {
        get;
        private set;
    }
}
