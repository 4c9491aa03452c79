/*
 * Hosts the field editors of one band on a MutableCanvas and keeps their stacking order in step
 * with the band view model. When the DataContext becomes a BandEditorViewModel, the editor
 * registers on that model's MessengerId with the shared StrongReferenceMessenger. Messages on that
 * id create, reorder and delete fields, open band dialogs and ask for the context-menu mouse
 * location. A selected field is raised to MaxZIndex while its former index waits in
 * _savedZIndexes, and reorder requests for that field update the saved value instead. As an
 * ITransferContainer it maps rectangles to and from BackgroundContainer coordinates and passes
 * drag-and-drop adds and removes to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Messaging;
using Infragistics.Controls.Menus;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Triggers;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.Messages;
using ContentManager.UI.Wpf.Controls;
using ContentManager.Util;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Controls.Control;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Vector = System.Windows.Vector;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Input;
using System.Windows.Forms;

namespace ContentManager.UI.Wpf.LiveData
{
    /// <summary>
    /// Its content is the canvas of fields; it also carries the band's right-click menu and answers
    /// transfer queries during field drags.
    /// </summary>
    public class BandEditor : LimitedResizeContent, ITransferContainer
    {
        private readonly MutableCanvas _canvas;
        /// <summary>
        /// Keys are the fields that are currently selected; each value is the z-index the field had
        /// before selection and gets back when it is deselected.
        /// </summary>
        private readonly Dictionary<FieldEditor, int> _savedZIndexes = new();
        private readonly BandEditorContextMenu _menu;
        /// <summary>
        /// Mouse position relative to this editor, captured when the context menu opens and later
        /// reported through GetMouseLocationMessage so commands can place a new field there.
        /// </summary>
        private Point _menuOpenLocation;
        /// <summary>
        /// A field at this z-index is treated as selected, so GetMaxZIndex ignores it when
        /// computing the top of a group.
        /// </summary>
        private const int MaxZIndex = Int32.MaxValue;

        /// <summary>
        /// Every canvas and menu handler attached here is detached again in Cleanup.
        /// </summary>
        public BandEditor()
        {
            _canvas = new MutableCanvas();
            _canvas.DeselectAllRequested += Canvas_DeselectAllRequested;
            _canvas.TransferInfoRequested += Canvas_TransferInfoRequested;
            _canvas.ResizeStarting += Canvas_ResizeStarting;
            _canvas.ResizeStopped += Canvas_ResizeStopped;
            Content = _canvas;

            // The menu opens at the click with this editor as target; Menu_Opening reads the mouse
            // position relative to that target.
            _menu = new BandEditorContextMenu
                        {
                            Placement = PlacementMode.MouseClick,
                            PlacementTarget = this
                        };
            _menu.Opening += Menu_Opening;

            // use a context menu manager so that ContextMenu.DataContext is inherited.
            ContextMenuManager manager = new ContextMenuManager
                                             {
                                                 ContextMenu = _menu,
                                                 OpenMode = OpenMode.RightClick
                                             };
            ContextMenuService.SetManager(this, manager);
        }

        /// <summary>
        /// Handed to FieldEditorFactory and SetFieldMediator for each new field; it stays null
        /// until SetCustomFonts is called.
        /// </summary>
        private List<FontFamilyExtended> _customFonts;
        public void SetCustomFonts(List<FontFamilyExtended> customFonts)
        {
            // A null argument becomes an empty list, so field creation never receives null after
            // this call.
            _customFonts = customFonts ?? new List<FontFamilyExtended>();
        }
        private BandEditorViewModel ViewModel { get; set; }

        /// <summary>
        /// Expects ViewModel to be set, because Unregister reads its MessengerId.
        /// </summary>
        public void Cleanup()
        {
            _canvas.DeselectAllRequested -= Canvas_DeselectAllRequested;
            _canvas.TransferInfoRequested -= Canvas_TransferInfoRequested;
            _canvas.ResizeStarting -= Canvas_ResizeStarting;
            _canvas.ResizeStopped -= Canvas_ResizeStopped;

            _menu.Opening -= Menu_Opening;

            Unregister(ViewModel);
            ForEach(field => field.Cleanup());

        }

        /// <summary>
        /// Asks each field editor to refresh its viewbox, for example after the band's layout has
        /// changed.
        /// </summary>
        public void UpdateFieldPositions()
        {
            ForEach(field => field.UpdateViewbox());
        }

        private void Unregister(BandEditorViewModel viewModel)
        {
            // Unregister messages so that the BandEditor can be garbage collected.
            Guid id = viewModel.MessengerId;
            Messenger.Unregister<CreateFieldsMessage, Guid>(this, id);
            Messenger.Unregister<ChangeFieldOrderMessage, Guid>(this, id);
            Messenger.Unregister<ChangeFieldsOrderMessage, Guid>(this, id);
            Messenger.Unregister<DeleteFieldsMessage, Guid>(this, id);
            Messenger.Unregister<OpenBandDialogMessage, Guid>(this, id);
            Messenger.Unregister<GetMouseLocationMessage, Guid>(this, id);
        }

        #region overrides

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == HeightProperty)
            {
                // Passes the change rather than the new size: a height going from 100 to 120
                // reports 20, and a shrink to 90 reports -10.
                ViewModel?.HeightChanged((double)e.NewValue - (double)e.OldValue);
            }
            else if (e.Property == WidthProperty)
            {
                ViewModel?.WidthChanged((double)e.NewValue - (double)e.OldValue);
            }
            else if (e.Property == DataContextProperty)
            {
                // Cleared first so that a DataContext that is not a BandEditorViewModel leaves
                // ViewModel null, and the ViewModel?. calls become no-ops.
                ViewModel = null;

                if (e.OldValue is BandEditorViewModel oldViewModel)
                {
                    // The old id's registrations are dropped before new ones are made, so the
                    // editor stops reacting to messages meant for the previous band model.
                    Unregister(oldViewModel);
                }

                if (e.NewValue is BandEditorViewModel newViewModel)
                {
                    ViewModel = newViewModel;

                    // Setup the context menu.
                    _menu.DataContext = newViewModel;

                    // Register messages.
                    Guid id = newViewModel.MessengerId;
                    // Each handler gets the editor back as r, so the lambdas capture nothing and
                    // the messenger holds only the registered recipient.
                    Messenger.Register<BandEditor, CreateFieldsMessage, Guid>(
                        this, id, (r, m) => r.HandleCreateFieldsMessage(m));
                    Messenger.Register<BandEditor, ChangeFieldOrderMessage, Guid>(
                        this, id, (r, m) => r.HandleChangeFieldOrderMessage(m));
                    Messenger.Register<BandEditor, ChangeFieldsOrderMessage, Guid>(
                        this, id, (r, m) => r.HandleChangeFieldsOrderMessage(m));
                    Messenger.Register<BandEditor, DeleteFieldsMessage, Guid>(
                        this, id, (r, m) => r.HandleDeleteFieldsMessage(m));
                    Messenger.Register<BandEditor, OpenBandDialogMessage, Guid>(
                        this, id, (r, m) => r.HandleOpenBandDialogMessage(m));

                    Messenger.Register<BandEditor, GetMouseLocationMessage, Guid>(
                        this, id, (r, m) => r.HandleGetMouseLocationMessage(m));
                }
            }
            else if (e.Property == BackgroundContentControl.BackgroundContainerProperty)
            {
                // Background settings are pushed to existing fields here; new fields copy them
                // when they are created.
                ForEach(field => field.BackgroundContainer = BackgroundContainer);
            }
            else if (e.Property == BackgroundContentControl.DefaultBackgroundColorProperty)
            {
                ForEach(field => field.DefaultBackgroundColor = DefaultBackgroundColor);
            }
            else if (e.Property == BackgroundContentControl.DefaultBackgroundImageProperty)
            {
                ForEach(field => field.DefaultBackgroundImage = DefaultBackgroundImage);
            }
        }

        #endregion

        #region message handlers

        /// <summary>
        /// Every field in one message gets consecutive z-indexes, starting above the group of the
        /// first field. Example: if that group sits at 0 through 3, three new fields get 4, 5 and
        /// 6.
        /// </summary>
        private void HandleCreateFieldsMessage(CreateFieldsMessage message)
        {
            // The field order is BottomToTop, with the last field in the visual tree being top most.
            if (message.Fields.Any())
            {
                // New fields should be added on top.
                int zIndex = GetMaxZIndex(message.Fields.First().IsHighlighted);

                foreach (FieldEditorViewModel viewModel in message.Fields)
                {
                    FieldEditor field = FieldEditorFactory.Create(viewModel, _customFonts);
                    field.DefaultBackgroundColor = DefaultBackgroundColor;
                    field.BackgroundContainer = BackgroundContainer;
                    field.DefaultBackgroundImage = DefaultBackgroundImage;
                    // Removed again in HandleDeleteFieldsMessage when the field leaves the canvas.
                    field.IsSelectedChanged += Field_IsSelectedChanged;

                    // A mediator is attached only when the view model has none yet.
                    if (viewModel.Mediator == null)
                    {
                        FieldDescriptor.SetFieldMediator(viewModel, message, _customFonts);
                    }

                    _canvas.Children.Add(field);
                    // zIndex++ hands the current value to this field and moves the counter up for
                    // the next one.
                    Panel.SetZIndex(field, zIndex++);
                }
            }
        }

        // The field that is selected should be on top of all other fields.
        // Save the zIndex of the selected field so that it can restored when the field is unselected.
        private void Field_IsSelectedChanged(object sender, EventArgs e)
        {
            FieldEditor field = (FieldEditor)sender;

            if (field.IsSelected)
            {
                _savedZIndexes[field] = Panel.GetZIndex(field);
                Panel.SetZIndex(field, MaxZIndex);
            }
            else
            {
                // The indexer needs an entry written by an earlier selection of this field; a
                // missing key throws KeyNotFoundException.
                Panel.SetZIndex(field, _savedZIndexes[field]);
                _savedZIndexes.Remove(field);
            }
        }

        /// <summary>
        /// For a selected field only the saved index changes, so it stays on top now and takes the
        /// new position once it is deselected.
        /// </summary>
        private void SetZIndex(FieldEditor field, int index)
        {
            if (_savedZIndexes.ContainsKey(field))
            {
                _savedZIndexes[field] = index;
            }
            else
            {
                Panel.SetZIndex(field, index);
            }

        }

        /// <summary>
        /// Bring to front uses one above the highest index in the field's highlight group; send to
        /// back uses one below the lowest.
        /// </summary>
        private void HandleChangeFieldOrderMessage(ChangeFieldOrderMessage message)
        {
            FieldEditor field = Find(message.ViewModel);

            if (field != null)
            {
                SetZIndex(field,
                          message.BringToFront
                              ? GetMaxZIndex(message.ViewModel.IsHighlighted)
                              : GetMinZIndex(message.ViewModel.IsHighlighted));
            }
        }

        /// <summary>
        /// Renumbers from 0 in message order. Fields without an editor are skipped and use no
        /// number: for A, a missing field, then B, A gets 0 and B gets 1.
        /// </summary>
        private void HandleChangeFieldsOrderMessage(ChangeFieldsOrderMessage message)
        {
            int zIndex = 0;

            foreach (FieldEditorViewModel viewModel in message.Fields)
            {
                FieldEditor field = Find(viewModel);

                if (field != null)
                {
                    SetZIndex(field, zIndex++);
                }
            }
        }

        /// <summary>
        /// The selection handler is detached before the field is cleaned up and taken off the
        /// canvas.
        /// </summary>
        private void HandleDeleteFieldsMessage(DeleteFieldsMessage message)
        {
            foreach (FieldEditorViewModel viewModel in message.Fields)
            {
                FieldEditor field = Find(viewModel);

                if (field != null)
                {
                    field.IsSelectedChanged -= Field_IsSelectedChanged;
                    field.Cleanup();
                    _canvas.Children.Remove(field);
                }
            }
        }

        /// <summary>
        /// Opens Highlight Row Interactivity dialog or Copy Default Fields to Highlighted dialog.
        /// </summary>
        /// <param name="message"></param>
        private void HandleOpenBandDialogMessage(OpenBandDialogMessage message)
        {
            string dialogName = message.DialogName;

            // RowInteractivity shows the trigger dialog limited to interactivity events.
            if (dialogName == "RowInteractivity")
            {
                BandEditorViewModel vm = ViewModel;

                // The dialog's ScheduledItem comes from ScheduledContent's parent template, so a
                // missing ScheduledContent stops here.
                if (vm.Settings.ScheduledContent == null)
                {
                    throw new InvalidOperationException("BandEditorViewModel.Settings.ScheduledContent not set for row interactivity.");
                }

                TriggerPropertiesDialog dialog = new TriggerPropertiesDialog(vm.Settings.Context, vm.Settings.ListBehaviorControlFactory)
                                                     {
                                                         AllowedEventTypes = new []{TriggerEventType.Interactivity}, 
                                                         ScheduledItem = vm.Settings.ScheduledContent.FindParentTemplate(),
                                                         Triggers = vm.InteractiveTriggers, 
                                                         Text = "Row Interactivity"
            };

                try
                {
                    // The dialog is a Windows Forms form, so the WPF parent window is wrapped as
                    // an IWin32Window to act as its owner.
                    IWin32Window owner = this.GetParentWindow().GetIWin32Window();

                    if (dialog.ShowDialog(owner) == DialogResult.OK)
                    {
                        // Triggers are written back only when the dialog closes with OK; any other
                        // result leaves InteractiveTriggers as it was.
                        vm.InteractiveTriggers = dialog.Triggers;
                    }
                }
                finally
                {
                    dialog?.Dispose();
                }
            }

            // The answer goes back to the sender through message.Result, which is true only when
            // the user clicks Yes.
            if (dialogName == "HighlightCopy")
            {
                message.Result = MessageBox.Show("Copying default fields to highlighted will replace existing highlighted fields. Changes will be lost.", "Replace Existing Fields?",
                                      MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                      MessageBoxResult.Yes;
            }
        }

        private void Canvas_DeselectAllRequested(object sender, EventArgs e)
        {
            // Sent on the settings messenger id rather than the band's id, so it reaches listeners
            // beyond this band.
            Messenger.Send(new SelectionMessage(), ViewModel.Settings.MessengerId);
        }

        /// <summary>
        /// Recipients fill the message during Send with the source, containers, snap tolerance and
        /// guide lines. The peers used for snapping are the non-selected fields, this band's
        /// bounds, and the guide lines when auto snap is on.
        /// </summary>
        private void Canvas_TransferInfoRequested(object sender, FieldEventArgs<TransferInfo> e)
        {
            // Containers will get band siblings
            TransferInfoRequestedMessage message = new TransferInfoRequestedMessage(this);
            Messenger.Send(message, ViewModel.Settings.MessengerId);

            // Add this band edge to peers for snapping.
            IEnumerable<IDragElement> elements = _canvas.NonSelectedItems;
            // Lets dragged fields snap to this band's edges, using its current size and resize
            // limits.
            elements = elements.Append(new BandRectangle(ActualWidth, ActualHeight, CanResizeHorizontal, CanResizeVertical));

            // Add guidelines if auto snapping.
            if (message.AutoSnap && message.GuideLines != null)
            {
                elements = elements.Concat(message.GuideLines);
            }

            e.Value = new TransferInfo
                          {
                              Source = message.Source,
                              Containers = message.Containers,
                              Peers = elements.ToList(),
                              SnapTolerance = message.SnapTolerance
                          };
        }
        #endregion

        #region resizing

        /// <summary>
        /// Canvas-driven resizes pass true, while the LimitedResizeContent override further down
        /// passes false, so the view model can tell the two sources apart.
        /// </summary>
        private void Canvas_ResizeStarting(object sender, EventArgs e)
        {
            ViewModel?.ResizeStarting(true);
        }

        private void Canvas_ResizeStopped(object sender, EventArgs e)
        {
            ResizeStopped();
        }

        #endregion

        #region ITransferContainer

        /// <summary>
        /// Only the location moves into BackgroundContainer coordinates; the size is kept. Example:
        /// with the band at (0,200) in the container, a rectangle at (10,5) becomes (10,205).
        /// </summary>
        public Rect TranslateToAbsolute(Rect relative)
        {
            return new Rect(TranslatePoint(relative.Location, BackgroundContainer), relative.Size);
        }

        public Rect TranslateToRelative(Rect absolute)
        {
            // The band's own origin in container coordinates is subtracted, which undoes
            // TranslateToAbsolute.
            Point absoluteOrigin = TranslatePoint(new Point(), BackgroundContainer);
            return Rect.Offset(absolute, -absoluteOrigin.X, -absoluteOrigin.Y);
        }

        public bool Contains(Rect absolute)
        {
            // The band's bounds in container coordinates must hold the whole given rectangle, not
            // just part of it.
            Rect actual = new Rect(TranslatePoint(new Point(), BackgroundContainer), new Size(ActualWidth, ActualHeight));
            return actual.Contains(absolute);
        }

        /// <summary>
        /// Add new fields to a live data document.  Views and viewmodels will be created by the document.
        /// ActualWidth, ActualHeight, and ZIndex are also updated by the ancestor document.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="location"></param>
        public void Add(IEnumerable<Tuple<IDragElement, Vector>> elements, Point location)
        {
            // Each element must be a FieldEditor, or the cast throws. Its position is the drop
            // location plus its own offset: location (50,20) with delta (5,10) gives X 55 and Y 30
            // as floats.
            foreach ((IDragElement element, Vector delta) in elements)
            {
                FreeFormItemData data = ((FieldEditor)element).ViewModel.ItemData;
                Point p = location + delta;
                data.X = Convert.ToSingle(p.X);
                data.Y = Convert.ToSingle(p.Y);

                // UI updated by DocumentEditor.Document view model.
                ViewModel.Add(data, true);
            }
        }

        /// <summary>
        /// Remove fields from a live data document.  Views and viewmodels will be removed by the document.
        /// </summary>
        /// <param name="elements"></param>
        public void Remove(IEnumerable<IDragElement> elements)
        {
            // Casts each element to FieldEditor and asks the view model to delete the matching
            // view models.
            ViewModel.Delete(elements.Select(field => ((FieldEditor) field).ViewModel).ToList());
        }

        /// <summary>
        /// Reorder fields.  Reordering is done within this band editor since ZIndex is used to determine
        /// raster or vector layout.
        /// </summary>
        /// <param name="elements"></param>
        public IEnumerable<IDragElement> Reorder(IEnumerable<IDragElement> elements)
        {
            // A null input gives an empty sequence, and fewer than two elements come back
            // unchanged.
            List<IDragElement> list = elements?.ToList();

            if (list == null)
            {
                return Enumerable.Empty<IDragElement>();
            }

            if (list.Count < 2)
            {
                return list;
            }

            List<(FieldEditor editor, int index)> indexes = new List<(FieldEditor editor, int index)>();

            // Elements that are not FieldEditor throw InvalidCastException here.
            foreach (FieldEditor editor in list)
            {
                indexes.Add((editor, ViewModel.VisibleFields.IndexOf(editor.ViewModel)));
            }

            // Sorted from highest to lowest position in VisibleFields. A field missing from that
            // list gets -1 and goes last: positions 2, 0 and -1 come back in that order.
            return indexes.OrderByDescending(e => e.index).Select(e => e.editor).ToList();
        }

        #endregion

        #region context menu

        private void Menu_Opening(object sender, OpeningEventArgs e)
        {
            // Get the mouse position relative to the editor so that
            // commands can determine the new field position.
            _menuOpenLocation = Mouse.GetPosition(_menu.PlacementTarget);

            // The context menu Parent is the canvas so set the offset so that
            // the top left of the context menu is at the mouse position.
            // If the menu is displayed where the mouse is it messes up the OpeningEventArgs.CancelDisplay property.
            // The next time the editor context menu opens it stays open with the old menu at the old location.
            _menu.HorizontalOffset = _menuOpenLocation.X;
            _menu.VerticalOffset = _menuOpenLocation.Y;
        }

        private void HandleGetMouseLocationMessage(GetMouseLocationMessage message)
        {
            // Convert.ToInt32 rounds halves to even, so 10.5 gives 10 and 11.5 gives 12.
            message.Location = new System.Drawing.Point(Convert.ToInt32(_menuOpenLocation.X), Convert.ToInt32(_menuOpenLocation.Y));
        }

        #endregion

        #region private helpers

        /// <summary>
        /// Linear scan of the canvas children comparing view models with ==; returns null when no
        /// editor matches.
        /// </summary>
        private FieldEditor Find(FieldEditorViewModel viewModel)
        {
            foreach (object child in _canvas.Children)
            {
                if (child is FieldEditor field && field.ViewModel == viewModel)
                {
                    return field;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns one above the highest index in the given highlight group, or 0 when the group is
        /// empty. Example: the group at 2 and 5 plus a selected field saved at 7 gives 8.
        /// </summary>
        private int GetMaxZIndex(bool isHighlighted)
        {
            int zIndex =  Int32.MinValue;

            ForEach(field =>
                    {
                        // Fields parked at MaxZIndex are selected and are skipped here; their real
                        // order lives in _savedZIndexes.
                        if (field.ViewModel.IsHighlighted == isHighlighted && Panel.GetZIndex(field) != MaxZIndex)
                        {
                            zIndex = Math.Max(zIndex, Panel.GetZIndex(field));
                        }
                    });

            // Z-index may be MaxZIndex if the last field is selected.
            if(_savedZIndexes.Count > 0)
            {
                // Saved indexes are taken from every selected field, whichever highlight group it
                // belongs to.
                zIndex = Math.Max(zIndex, _savedZIndexes.Values.Max());
            }

            return zIndex == Int32.MinValue ? 0: zIndex + 1;
        }

        /// <summary>
        /// Returns one below the lowest index in the group, so indexes can go negative: 0 and 3
        /// give -1. An empty group gives 0.
        /// </summary>
        private int GetMinZIndex(bool isHighlighted)
        {
            int zIndex = MaxZIndex;

            ForEach(field =>
                    {
                        if (field.ViewModel.IsHighlighted == isHighlighted)
                        {
                            zIndex = Math.Min(zIndex, Panel.GetZIndex(field));
                        }
                    });

            return zIndex == MaxZIndex ? 0 : zIndex - 1;
        }

        /// <summary>
        /// Canvas children that are not FieldEditor are skipped.
        /// </summary>
        private void ForEach(Action<FieldEditor> action)
        {
            foreach (object child in _canvas.Children)
            {
                if (child is FieldEditor field)
                {
                    action.Invoke(field);
                }
            }
        }
        #endregion

        #region messenger

        /// <summary>
        /// A strong-reference messenger keeps each registered recipient alive until it is
        /// unregistered, which is why Unregister exists.
        /// </summary>
        private static StrongReferenceMessenger Messenger
        {
            get { return StrongReferenceMessenger.Default; }
        }

        #endregion

        #region LimitedResizeContent

        /// <summary>
        /// Called through LimitedResizeContent; passes false, unlike the canvas-driven path.
        /// </summary>
        public override void ResizeStarting()
        {
            ViewModel?.ResizeStarting(false);
        }

        public override void ResizeStopped()
        {
            ViewModel?.ResizeStopped();
        }

        #endregion
    }
}
