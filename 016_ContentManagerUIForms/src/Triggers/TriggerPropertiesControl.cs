using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Triggers;
using ContentManager.Util;
using static Logging;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Forms.Triggers
{
    /// <summary>
    /// A control for creating/editing triggers.
    /// </summary>
    public class TriggerPropertiesControl : UserControl
    {
        #region Private data

        /// <summary>
        /// Flag indicating whether control has been loaded.
        /// </summary>
        bool _isLoaded;

        /// <summary>
        /// List of event controls.
        /// </summary>
        readonly EventControlList _eventControls;

        /// <summary>
        /// List of behavior type controls.
        /// </summary>
        readonly BehaviorControlList _behaviorControls;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        System.ComponentModel.IContainer components;

        /// <summary>
        /// Panel hosting behavior controls.
        /// </summary>
        Panel _behaviorPanel;

        /// <summary>
        /// Combo box for event selection.
        /// </summary>
        ComboBox _eventComboBox;

        /// <summary>
        /// Combo box for behavior type selection.
        /// </summary>
        ComboBox _behaviorTypeComboBox;

        /// <summary>
        /// Panel hosting event controls.
        /// </summary>
        Panel _eventPanel;

        /// <summary>
        /// Label for event panel.
        /// </summary>
        Label _eventLabel;

        private TableLayoutPanel _tableLayoutPanel;
        public Label _behaviorLabel;
        private ConditionControl _conditionControl;
        #endregion // Private data

        #region Public properties
        #region IListBehaviorControlFactory public properties

        /// <summary>
        /// Factory for creating ListBehaviors controls.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IListBehaviorControlFactory ListBehaviorControlFactory
        {
            // The factory is forwarded to the behavior list, so it should be set before OnLoad
            // initializes that list.
            get { return _behaviorControls.Factory;  }
            set { _behaviorControls.Factory = value; }
        }

        #endregion // IListBehaviorControlFactory public properties

        /// <summary>
        /// Constructor
        /// </summary>
        public TriggerPropertiesControl()
        {
            // Required for designer support.
            InitializeComponent();

            // Double buffering reduces flicker when the event and behavior panels are cleared and
            // refilled.
            DoubleBuffered = true;

            // The lists are built after InitializeComponent because they wrap the combo boxes it
            // creates.
            _eventControls = new EventControlList(_eventComboBox);
            _eventControls.ControlChanged += EventControls_ControlChanged;
            _eventControls.SelectedItemChanged += EventControls_SelectedItemChanged;

            _behaviorControls = new BehaviorControlList(_behaviorTypeComboBox);
            _behaviorControls.SelectedItemChanged += BehaviorControls_SelectedItemChanged;
            _behaviorControls.ControlChanged += BehaviorControls_ControlChanged;

            _conditionControl.Changed += ConditionControl_Changed;
        }


        /// <summary>
        /// Context (final behavior target).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IPlayerContext Context
        {
            get { return _behaviorControls.Context;  }
            set { _behaviorControls.Context = value; }
        }

        /// <summary>
        /// Gets/sets source (base) ScheduledItem.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ScheduledContent SourceScheduledItem
        {
            get { return _behaviorControls.SourceScheduledItem;  }
            set { _behaviorControls.SourceScheduledItem = value; }
        }

        /// <summary>
        /// Indicates whether control is used in templates editor/playlist editor or not.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsTemplateOrPlaylist
        {
            get { return _behaviorControls.IsTemplateOrPlaylist; }
            set { _behaviorControls.IsTemplateOrPlaylist = value; }
        }

        /// <summary>
        /// Gets/sets the allowed event types.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<TriggerEventType> AllowedEventTypes
        {
            get { return _eventControls.AllowedEventTypes;  }
            set { _eventControls.AllowedEventTypes = value; }
        }

        /// <summary>
        /// Gets/sets the list of allowed gestures.
        /// </summary>
        /// <remarks>These only apply when the interactivity trigger event is chosen.</remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<GestureType> AllowedEventGestures
        {
            get { return _eventControls.AllowedInteractivityGestures;  }
            set { _eventControls.AllowedInteractivityGestures = value; }
        }

        /// <summary>
        /// Checks whether trigger event is allowed.
        /// </summary>
        /// <param name="triggerEvent">Trigger event to check.</param>
        /// <returns>True if event is allowed, false otherwise.</returns>
        public bool IsTriggerEventAllowed(TriggerEvent triggerEvent)
        {
            return _eventControls.IsTriggerEventAllowed(triggerEvent);
        }
        #endregion // Public properties

        #region Public methods

        /// <summary>
        /// Creates a default trigger.
        /// </summary>
        /// <returns>Default trigger.</returns>
        /// <exception cref="InvalidOperationException">Thrown on failure.</exception>
        public TriggeredBehavior CreateDefaultTrigger()
        {
            // The event and behavior lists are only populated in OnLoad, so a default built before
            // that would have nothing to draw from.
            if (!_isLoaded)
                throw new InvalidOperationException("TriggerPropertiesControl.CreateDefaultTrigger: control not loaded.");

            return new TriggeredBehavior(_eventControls.CreateDefaultEvent(), _behaviorControls.CreateDefaultBehavior());
        }

        /// <summary>
        /// Writes trigger information to targeted trigger.
        /// </summary>
        /// <param name="trigger">Target trigger.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="trigger"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown on failure.</exception>
        public void WriteTrigger(TriggeredBehavior trigger)
        {
            if (trigger == null) throw new ArgumentNullException(nameof(trigger));
            if (!_isLoaded)
                throw new InvalidOperationException("TriggerPropertiesControl.WriteTrigger: control not loaded.");

            // The event is written before the behavior; reading Behavior also stamps the current
            // condition onto it.
            trigger.Event    = _eventControls.Event;
            trigger.Behavior = Behavior;
        }

        /// <summary>
        /// Reads trigger information from triger.
        /// </summary>
        /// <param name="trigger">Source trigger.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="trigger"/> is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown on failure.</exception>
        public void ReadTrigger(TriggeredBehavior trigger)
        {
            if (trigger == null) throw new ArgumentNullException(nameof(trigger));
            if (!_isLoaded)
                throw new InvalidOperationException("TriggerPropertiesControl.ReadTrigger: control not loaded.");

            // The event is set first so the behavior controls are rebuilt for it through the
            // change handlers before the behavior itself is applied.
            _eventControls.Event = trigger.Event;
            Behavior             = trigger.Behavior;
        }
        #endregion // Public methods

        #region Events

        /// <summary>
        /// Control loaded event handler.
        /// </summary>
        /// <param name="e">Provides data that is related to this event.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Don't want to do this in design mode because this control may live inside of another control
            if (!DesignMode)
            {
                // Event controls are created here rather than in the constructor, and only outside
                // design mode, so a designer hosting this control does not build them.
                _eventControls.Initialize();

                foreach (IEventControl evControl in _eventControls.Items)
                {
                    // Only entries that are actual WinForms controls can be hosted; other
                    // IEventControl implementations are kept in the list but not shown.
                    if (evControl is Control c)
                    {
                        c.Dock = DockStyle.Fill;
                        _eventPanel.Controls.Add(c);
                    }
                }

                // The handler is attached before Initialize so that behavior controls added during
                // initialization are already placed in the behavior panel.
                _behaviorControls.ListItemAdded += BehaviorControls_ListItemAdded;
                _behaviorControls.Initialize();
            }

            // The loaded flag is set even in design mode, so the public read, write and create
            // methods pass their guard there although no event or behavior controls were built.
            _isLoaded = true;
        }

        /// <summary>
        /// Behavior type control list item added event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        void BehaviorControls_ListItemAdded(object sender, FieldEventArgs<IBehaviorControl> e)
        {
            if (e.Value is Control c)
            {
                c.Dock = DockStyle.Fill;
                _behaviorPanel.Controls.Add(c);
            }
        }

        /// <summary>
        /// Event controls changed event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        void EventControlsChanged(object sender, EventArgs e)
        {
            // Listeners are notified before the behavior controls are rebuilt for the new event.
            OnChanged(e);

            // Layout is suspended while the behavior panel is emptied and refilled, so it is laid
            // out once rather than after each removal and add.
            _behaviorPanel.SuspendLayout();
            // The panel is cleared before CheckEventBehaviors so that behavior controls added for
            // the new event through ListItemAdded do not stack on the old ones.
            _behaviorPanel.Controls.Clear();
            // The event is taken from the sender only when it is an EventControlList; otherwise
            // null is passed.
            _behaviorControls.CheckEventBehaviors((sender as EventControlList)?.Event);
            _behaviorPanel.ResumeLayout();
        }

        /// <summary>
        /// Event control changed event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        void EventControls_ControlChanged(object sender, FieldEventArgs<IEventControl> e)
        {
            EventControlsChanged(sender, e);
        }

        /// <summary>
        /// Event control selected item changed event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        void EventControls_SelectedItemChanged(object sender, EventArgs e)
        {
            EventControlsChanged(sender, e);
        }

        /// <summary>
        /// Behavior control changed event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        void BehaviorControls_ControlChanged(object sender, FieldEventArgs<IBehaviorControl> e)
        {
            OnChanged(e);
        }

        /// <summary>
        /// Extended trigger condition changed event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        private void ConditionControl_Changed(object sender, EventArgs e)
        {
            OnChanged(e);
        }

        /// <summary>
        /// Behavior type changed event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        void BehaviorControls_SelectedItemChanged(object sender, EventArgs e)
        {
            OnChanged(e);
        }
        #endregion // Events

        /// <summary>
        /// Acquires target scheduled item, set after half-baked behavior is written.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ScheduledContent TargetScheduledItem => _behaviorControls.TargetScheduledItem;

        /// <summary>
        /// Gets trigger behavior.
        /// </summary>
        InteractiveClickBehavior Behavior
        {
            get
            {
                // The condition lives in its own control, so it is copied onto the behavior on
                // every read; a null behavior is returned as is, with no condition attached.
                var behavior = _behaviorControls.Behavior;
                if (behavior is not null)
                    behavior.Condition = _conditionControl.Condition;
                return behavior;
            }
            set
            {
                // A null value is replaced by a new KeyboardEventBehavior, so the behavior list
                // and condition control never receive null from this setter.
                value ??= new KeyboardEventBehavior();

                try
                {
                    _behaviorControls.Behavior = value;
                    // The condition is set after the behavior so that a failure in either step
                    // lands in the same fallback path.
                    _conditionControl.Condition = value.Condition;
                }
                catch
                {
                    Logger.Error("Error setting interactive click behavior " + value.GetType() + ".");
                    value                       = new KeyboardEventBehavior();
                    _behaviorControls.Behavior  = value;
                    _conditionControl.Condition = value.Condition;
                }
            }
        }

        /// <summary>
        /// Recursinvely collects scheduled contents.
        /// </summary>
        /// <param name="schContent">Content to start from.</param>
        /// <param name="schContents">Collected scheduled contents.</param>
        public static void CollectScheduledContents(ScheduledContent schContent, IList<ScheduledContent> schContents)
        {
            // Depth first, each child is added before its own children. A content with children A
            // and B, where A has child A1, yields A, A1, B. The list is appended to, not cleared,
            // and the starting content itself is not added.
            foreach (var childContent in schContent.ScheduledContents)
            {
                schContents.Add(childContent);
                CollectScheduledContents(childContent, schContents);
            }
        }

        /// <summary>
        /// Changed event.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Calls parent chnaged events.
        /// </summary>
        void OnChanged(EventArgs e)
        {
            // Every change source, including events, behaviors, behavior type and condition, is
            // reported through this single event with this control as sender.
            Changed?.Invoke(this, e);
        }

        /// <summary>
        /// Checks whether entire trigger is valid.
        /// </summary>
        public bool IsValid => _eventControls.IsValid && _behaviorControls.IsValid && _conditionControl.IsValid;

        #region Component designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Whether or not to disgard resources.</param>
        protected override void Dispose( bool disposing )
        {
            if(disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _behaviorPanel = new Panel();
            _eventComboBox = new ComboBox();
            _behaviorTypeComboBox = new ComboBox();
            _eventPanel = new Panel();
            _eventLabel = new Label();
            _behaviorLabel = new Label();
            _tableLayoutPanel = new TableLayoutPanel();
            _conditionControl = new ConditionControl();
            _tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _behaviorPanel
            // 
            _behaviorPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom 
            | AnchorStyles.Left 
            | AnchorStyles.Right;
            _behaviorPanel.Location = new System.Drawing.Point(0, 185);
            _behaviorPanel.Margin = new Padding(0, 3, 0, 0);
            _behaviorPanel.Name = "_behaviorPanel";
            _behaviorPanel.Size = new System.Drawing.Size(791, 546);
            _behaviorPanel.TabIndex = 12;
            // 
            // _eventComboBox
            // 
            _eventComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            _tableLayoutPanel.SetColumnSpan(_eventComboBox, 2);
            _eventComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _eventComboBox.FormattingEnabled = true;
            _eventComboBox.Location = new System.Drawing.Point(3, 28);
            _eventComboBox.Name = "_eventComboBox";
            _eventComboBox.Size = new System.Drawing.Size(785, 33);
            _eventComboBox.TabIndex = 1;
            // 
            // _behaviorTypeComboBox
            // 
            _behaviorTypeComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            _behaviorTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _behaviorTypeComboBox.FormattingEnabled = true;
            _behaviorTypeComboBox.Location = new System.Drawing.Point(3, 146);
            _behaviorTypeComboBox.Name = "_behaviorTypeComboBox";
            _behaviorTypeComboBox.Size = new System.Drawing.Size(785, 33);
            _behaviorTypeComboBox.TabIndex = 11;
            // 
            // _eventPanel
            // 
            _eventPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            _tableLayoutPanel.SetColumnSpan(_eventPanel, 2);
            _eventPanel.Location = new System.Drawing.Point(3, 67);
            _eventPanel.Name = "_eventPanel";
            _eventPanel.Size = new System.Drawing.Size(785, 48);
            _eventPanel.TabIndex = 2;
            // 
            // _eventLabel
            // 
            _eventLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            _eventLabel.AutoSize = true;
            _eventLabel.Location = new System.Drawing.Point(0, 0);
            _eventLabel.Margin = new Padding(0);
            _eventLabel.Name = "_eventLabel";
            _eventLabel.Size = new System.Drawing.Size(791, 25);
            _eventLabel.TabIndex = 0;
            _eventLabel.Text = "&Event:";
            // 
            // _behaviorLabel
            // 
            _behaviorLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            _behaviorLabel.AutoSize = true;
            _behaviorLabel.Location = new System.Drawing.Point(0, 118);
            _behaviorLabel.Margin = new Padding(0);
            _behaviorLabel.Name = "_behaviorLabel";
            _behaviorLabel.Size = new System.Drawing.Size(791, 25);
            _behaviorLabel.TabIndex = 10;
            _behaviorLabel.Text = "&Behavior:";
            // 
            // _tableLayoutPanel
            // 
            _tableLayoutPanel.AutoSize = true;
            _tableLayoutPanel.ColumnCount = 1;
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            _tableLayoutPanel.Controls.Add(_behaviorPanel, 0, 5);
            _tableLayoutPanel.Controls.Add(_eventLabel, 0, 0);
            _tableLayoutPanel.Controls.Add(_behaviorTypeComboBox, 0, 4);
            _tableLayoutPanel.Controls.Add(_behaviorLabel, 0, 3);
            _tableLayoutPanel.Controls.Add(_eventComboBox, 0, 1);
            _tableLayoutPanel.Controls.Add(_eventPanel, 0, 2);
            _tableLayoutPanel.Controls.Add(_conditionControl, 0, 6);
            _tableLayoutPanel.Dock = DockStyle.Fill;
            _tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            _tableLayoutPanel.Name = "_tableLayoutPanel";
            _tableLayoutPanel.RowCount = 7;
            _tableLayoutPanel.RowStyles.Add(new RowStyle());
            _tableLayoutPanel.RowStyles.Add(new RowStyle());
            _tableLayoutPanel.RowStyles.Add(new RowStyle());
            _tableLayoutPanel.RowStyles.Add(new RowStyle());
            _tableLayoutPanel.RowStyles.Add(new RowStyle());
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 90F));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 10F));
            _tableLayoutPanel.Size = new System.Drawing.Size(791, 792);
            _tableLayoutPanel.TabIndex = 21;
            // 
            // _conditionControl
            // 
            _conditionControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom 
            | AnchorStyles.Left 
            | AnchorStyles.Right;
            _conditionControl.Condition = null;
            _conditionControl.Location = new System.Drawing.Point(0, 731);
            _conditionControl.Margin = new Padding(0);
            _conditionControl.Name = "_conditionControl";
            _conditionControl.Size = new System.Drawing.Size(791, 61);
            _conditionControl.TabIndex = 22;
            // 
            // TriggerPropertiesControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_tableLayoutPanel);
            Margin = new Padding(0);
            Name = "TriggerPropertiesControl";
            Size = new System.Drawing.Size(791, 792);
            _tableLayoutPanel.ResumeLayout(false);
            _tableLayoutPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
