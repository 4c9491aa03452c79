// Stand-in for Infragistics' dock manager (namespace Infragistics.Win.UltraWinDock; no registry serves the
// Infragistics WinForms controls): only the members 056's main form uses. The manager holds the dock areas and their
// panes (each control pane wrapping one control); showing, closing and activating a pane shows, hides and focuses
// its control; the layout saved and loaded is each control pane's key and closed state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinDock
{
    public enum DockedLocation
    {
        DockedLeft,
        DockedRight,
        DockedTop,
        DockedBottom,
        Floating,
    }

    public enum ChildPaneStyle
    {
        HorizontalSplit,
        VerticalSplit,
        TabGroup,
    }

    public enum Location
    {
        Top,
        Bottom,
        Left,
        Right,
    }

    public enum DockAreaLayoutStyle
    {
        FillContainer,
        Manual,
    }

    public enum WindowStyle
    {
        Default,
        Office2007Ribbon,
    }

    /// <summary>The settings of a pane (or the defaults of every pane).</summary>
    public class PaneSettings
    {
        public Appearance ActiveCaptionAppearance { get; set; }
        public Appearance ActiveTabAppearance { get; set; }
        public Appearance CaptionAppearance { get; set; }
        public Appearance SelectedTabAppearance { get; set; }
        public Appearance TabAppearance { get; set; }
        public int TabWidth { get; set; }
        public DefaultableBoolean AllowClose { get; set; }
        public DefaultableBoolean AllowDragging { get; set; }
        public DefaultableBoolean AllowFloating { get; set; }
        public DefaultableBoolean AllowMaximize { get; set; }
        public DefaultableBoolean AllowMinimize { get; set; }
        public DefaultableBoolean AllowPin { get; set; }
        public DefaultableBoolean ShowCaption { get; set; }
    }

    /// <summary>The default settings of the tab groups.</summary>
    public class GroupSettings
    {
        public Appearance TabAreaAppearance { get; set; }
        public Location TabLocation { get; set; }
        public UltraWinTabs.TabStyle TabStyle { get; set; }
    }

    /// <summary>A pane of the dock layout.</summary>
    public abstract class DockablePaneBase
    {
        bool _closed;

        protected DockablePaneBase(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public string Key { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        public Size Size { get; set; }

        public PaneSettings Settings { get; } = new PaneSettings();

        public DockablePaneBase Parent { get; internal set; }

        /// <summary>Whether the pane is closed (hidden); its control follows.</summary>
        public bool Closed
        {
            get => _closed;
            set
            {
                _closed = value;
                OnClosedChanged();
            }
        }

        protected virtual void OnClosedChanged()
        {
        }

        public void Show() => Closed = false;

        public void Close() => Closed = true;

        public virtual void Activate() => Closed = false;
    }

    /// <summary>The panes below a dock area or a group.</summary>
    public class DockablePanesCollection : IEnumerable<DockablePaneBase>
    {
        readonly DockablePaneBase _owner;
        readonly List<DockablePaneBase> _panes = new List<DockablePaneBase>();

        public DockablePanesCollection(DockablePaneBase owner)
        {
            _owner = owner;
        }

        public int Count => _panes.Count;

        public DockablePaneBase this[int index] => _panes[index];

        public void Add(DockablePaneBase pane)
        {
            pane.Parent = _owner;
            _panes.Add(pane);
        }

        public void AddRange(DockablePaneBase[] panes)
        {
            foreach (var pane in panes)
                Add(pane);
        }

        public IEnumerator<DockablePaneBase> GetEnumerator() => _panes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A pane holding one control.</summary>
    public class DockableControlPane : DockablePaneBase
    {
        Control _control;

        public DockableControlPane(Guid id, Guid floatingParentId, int floatingIndex, Guid dockedParentId, int dockedIndex)
            : base(id)
        {
        }

        public Control Control
        {
            get => _control;
            set
            {
                _control = value;
                OnClosedChanged();
            }
        }

        public Size FlyoutSize { get; set; }

        public Size MinimumSize { get; set; }

        public Rectangle OriginalControlBounds { get; set; }

        public string TextTab { get; set; } = string.Empty;

        protected override void OnClosedChanged()
        {
            if (_control == null)
                return;
            // The control stands in a DockableWindow (the designer adds it there); that window shows or hides with it.
            var host = _control.Parent is DockableWindow window ? (Control)window : _control;
            host.Visible = !Closed;
        }

        public override void Activate()
        {
            base.Activate();
            if (_control == null)
                return;
            (_control.Parent as DockableWindow ?? _control).BringToFront();
            _control.Focus();
        }
    }

    /// <summary>A group of panes shown side by side or as tabs.</summary>
    public class DockableGroupPane : DockablePaneBase
    {
        public DockableGroupPane(Guid id, Guid floatingParentId, int floatingIndex, Guid dockedParentId, int dockedIndex)
            : base(id)
        {
            Panes = new DockablePanesCollection(this);
        }

        public ChildPaneStyle ChildPaneStyle { get; set; }

        public DockablePanesCollection Panes { get; }

        public int SelectedTabIndex { get; set; }
    }

    /// <summary>An area docked on one side of the host (or floating) holding panes.</summary>
    public class DockAreaPane : DockablePaneBase
    {
        public DockAreaPane(DockedLocation location, Guid id)
            : base(id)
        {
            DockedLocation = location;
            Panes = new DockablePanesCollection(this);
        }

        public DockedLocation DockedLocation { get; }

        public ChildPaneStyle ChildPaneStyle { get; set; }

        public Point FloatingLocation { get; set; }

        /// <summary>The area's size when the layout does not make it fill the host.</summary>
        public Size UnfilledSize { get; set; }

        public DockablePanesCollection Panes { get; }

        public int SelectedTabIndex { get; set; }
    }

    /// <summary>The dock areas of a manager.</summary>
    public class DockAreasCollection : List<DockAreaPane>
    {
    }

    /// <summary>Every control pane of a manager, by index or key.</summary>
    public class ControlPanesCollection : IEnumerable<DockableControlPane>
    {
        readonly UltraDockManager _manager;

        public ControlPanesCollection(UltraDockManager manager)
        {
            _manager = manager;
        }

        IEnumerable<DockableControlPane> All()
        {
            IEnumerable<DockableControlPane> Below(IEnumerable<DockablePaneBase> panes)
            {
                foreach (var pane in panes)
                {
                    if (pane is DockableControlPane controlPane)
                        yield return controlPane;
                    else if (pane is DockableGroupPane group)
                        foreach (var child in Below(group.Panes))
                            yield return child;
                    else if (pane is DockAreaPane area)
                        foreach (var child in Below(area.Panes))
                            yield return child;
                }
            }
            return Below(_manager.DockAreas);
        }

        public int Count => All().Count();

        public DockableControlPane this[int index] => All().ElementAt(index);

        /// <summary>The pane with this key; throws when none has it.</summary>
        public DockableControlPane this[string key] =>
            All().FirstOrDefault(p => p.Key == key) ?? throw new ArgumentException("No pane has the key " + key + ".", nameof(key));

        public bool Exists(string key) => All().Any(p => p.Key == key);

        public IEnumerator<DockableControlPane> GetEnumerator() => All().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Holds the dock layout of a host form and shows its panes.</summary>
    public class UltraDockManager : Component, ISupportInitialize
    {
        const string LayoutHeader = "UltraDockManagerLayout";

        public UltraDockManager()
        {
            ControlPanes = new ControlPanesCollection(this);
        }

        public UltraDockManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public DockAreasCollection DockAreas { get; } = new DockAreasCollection();

        public ControlPanesCollection ControlPanes { get; }

        public PaneSettings DefaultPaneSettings { get; } = new PaneSettings();

        public GroupSettings DefaultGroupSettings { get; } = new GroupSettings();

        public Control HostControl { get; set; }

        public UIElementBorderStyle BorderStyleSplitterBars { get; set; }

        public UIElementButtonStyle CaptionButtonStyle { get; set; }

        public bool CompressUnpinnedTabs { get; set; }

        public Color DragWindowColor { get; set; }

        public Size ImageSizeCaption { get; set; }

        public Size ImageSizeTab { get; set; }

        public DockAreaLayoutStyle LayoutStyle { get; set; }

        public string SettingsKey { get; set; } = string.Empty;

        public Appearance SplitterBarAppearance { get; set; }

        public int SplitterBarWidth { get; set; }

        public Appearance UnpinnedTabAreaAppearance { get; set; }

        public WindowStyle WindowStyle { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            // Panes closed in the designer start hidden.
            foreach (var pane in ControlPanes)
                pane.Closed = pane.Closed;
        }

        /// <summary>Shows every control pane.</summary>
        public void ShowAll()
        {
            foreach (var pane in ControlPanes)
                pane.Show();
        }

        /// <summary>Writes the layout: each control pane's key and closed state.</summary>
        public void SaveAsBinary(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            var panes = ControlPanes.ToList();
            writer.Write(LayoutHeader);
            writer.Write(panes.Count);
            foreach (var pane in panes)
            {
                writer.Write(pane.Key ?? string.Empty);
                writer.Write(pane.Closed);
            }
            writer.Flush();
        }

        public void SaveAsBinary(string fileName)
        {
            using (var stream = File.Create(fileName))
                SaveAsBinary(stream);
        }

        /// <summary>Reads a layout written by SaveAsBinary and applies it to the panes with those keys.</summary>
        public void LoadFromBinary(Stream stream)
        {
            var reader = new BinaryReader(stream);
            if (reader.ReadString() != LayoutHeader)
                throw new InvalidDataException("The stream holds no dock layout.");
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                bool closed = reader.ReadBoolean();
                if (ControlPanes.Exists(key))
                    ControlPanes[key].Closed = closed;
            }
        }

        public void LoadFromBinary(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                LoadFromBinary(stream);
        }
    }

    /// <summary>A control the manager owns (the designer gives each its Owner).</summary>
    public class DockManagerControl : Panel
    {
        public UltraDockManager Owner { get; set; }
    }

    /// <summary>Where unpinned panes show their tabs.</summary>
    public class UnpinnedTabArea : DockManagerControl
    {
    }

    /// <summary>Shows an unpinned pane while it flies out.</summary>
    public class AutoHideControl : DockManagerControl
    {
    }

    /// <summary>The window holding one pane's control.</summary>
    public class DockableWindow : DockManagerControl
    {
        /// <summary>The owner's pane whose control this window holds (null when none).</summary>
        public DockableControlPane Pane =>
            Owner?.ControlPanes.FirstOrDefault(p => p.Control != null && Controls.Contains(p.Control));
    }

    /// <summary>The docked area holding the panes' windows.</summary>
    public class WindowDockingArea : DockManagerControl
    {
    }
}
