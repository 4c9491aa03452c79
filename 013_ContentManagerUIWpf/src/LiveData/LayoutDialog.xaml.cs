using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.Messages;
using ContentManager.UI.ViewModels.Preview;
using PreviewUtil = ContentManager.UI.ViewModels.Preview.PreviewUtil;
using ContentManager.UI.Wpf.Preview;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentManager.UI.Wpf.LiveData;

/// <summary>
/// Interaction logic for LayoutDialog.xaml
/// </summary>
public partial class LayoutDialog : LayoutDialogWindow
{
    private readonly FieldEditorDialogHandler _fieldHandler;
    private readonly LayoutDialogDockingHandler _dockingHandler;
    private readonly PropertyPanel.PropertyPanel _propertyPanel;
    private readonly IDialogParent _sizingParent;

    /// <summary>
    /// Constructor required by XAML Designer
    /// </summary>
    public LayoutDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Creates the dialog for the given view model and layout descriptor.
    /// </summary>
    public LayoutDialog(
        ILayoutEditorDialogViewModel viewModel,
        Descriptors.LayoutDescriptor descriptor, IDialogParent sizingParent,
        List<FontFamilyExtended> customFonts)
        : base(viewModel)
    {
        InitializeComponent();

        if (descriptor == null)
        {
            throw new ArgumentNullException(nameof(descriptor));
        }

        _sizingParent = sizingParent ?? throw new ArgumentNullException(nameof(sizingParent));

        _propertyPanel = new PropertyPanel.PropertyPanel();
        Grid.SetColumn(_propertyPanel, 2);
        Grid.SetRow(_propertyPanel, 1);
        MainGrid.Children.Add(_propertyPanel);

        // The property panel must be created and added before this call because the view model is
        // given that instance.
        viewModel.SetMediators(descriptor, _propertyPanel);

        _fieldHandler = new(this, viewModel.Settings);
        // The field and docking handlers are built after SetMediators, so the view model is fully
        // set up when they start.
        _dockingHandler = new(this, MainGrid, Editor, _propertyPanel, Sidebar, viewModel.Settings, viewModel.ToolbarViewModel.ViewMenuViewModel);

        Messenger.Register<LayoutDialog, DownloadImageMessage, Guid>(this, viewModel.Settings.MessengerId,
            static (r, m) => r.HandleDownloadImageMessage(m));

        Editor.SetCustomFonts(customFonts);
    }

    private static StrongReferenceMessenger Messenger => StrongReferenceMessenger.Default;

    /// <summary>
    /// Resources cleanup
    /// </summary>
    protected override void Cleanup()
    {
        // The strong-reference messenger holds this window until it is unregistered, so this must
        // run on close or the window stays alive.
        Messenger.UnregisterAll(this);

        _dockingHandler.Cleanup();
        _fieldHandler.Cleanup();
        Editor.Cleanup();

        // Derived cleanup runs first and the base call comes last, because the base also
        // unregisters and cleans up the view model.
        base.Cleanup();
    }

    /// <summary>
    /// Set dialog properties from user settings.
    /// </summary>
    protected override void ReadSettings(LayoutUserSettings settings)
    {
        base.ReadSettings(settings);
        // Bounds are applied even when settings is null, so the window is still placed relative to
        // the sizing parent.
        UiUtil.SetBounds(this, settings?.DialogBounds, _sizingParent);
        if (settings == null)
        {
            return;
        }

        // Docking settings are read before the panels and written after them, the reverse order of
        // WriteSettings.
        _dockingHandler.ReadSettings(settings);
        Sidebar.ReadSettings(settings);
        _propertyPanel.ReadSettings(settings);
        Editor.ReadSettings(settings);
        ViewModel.ToolbarViewModel.ViewMenuViewModel.ReadSettings(settings);
    }

    /// <summary>
    /// Set user settings from dialog properties.
    /// </summary>
    protected override void WriteSettings(LayoutUserSettings settings)
    {
        // The base writes DialogBounds and throws if settings is null.
        base.WriteSettings(settings);

        ViewModel.ToolbarViewModel.ViewMenuViewModel.WriteSettings(settings);
        Editor.WriteSettings(settings);
        _propertyPanel.WriteSettings(settings);
        Sidebar.WriteSettings(settings);

        _dockingHandler.WriteSettings(settings);
    }

    /// <summary>
    /// Set dialog window size and position.
    /// </summary>
    protected override void SetDefaultBounds()
    {
        base.SetDefaultBounds();
        UiUtil.SetDefaultBounds(this, _sizingParent);
    }

    private void HandleDownloadImageMessage(DownloadImageMessage message)
    {
        new DynamicUrlImageDownloader(message, Dispatcher, ViewModel.Settings.MessengerId).Execute();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        switch (e.OriginalSource)
        {
            // Keys typed into a text box are not used as field shortcuts, so arrows, Tab and
            // Delete keep working on the text.
            case System.Windows.Controls.Primitives.TextBoxBase:
                //user is editing text in a field - let event pass through
                break;

            default:
                switch (e.Key)
                {
                    case Key.Up:
                    case Key.Down:
                    case Key.Left:
                    case Key.Right:
                        //arrow key was pressed - check if we should move the selected field(s)
                        e.Handled = ViewModel.MoveSelectedFields(GetDirection(e.Key), Keyboard.Modifiers == ModifierKeys.Shift);
                        break;

                    case Key.Tab:
                        //tab key was pressed - check if we should select the next field
                        e.Handled = ViewModel.SelectField(Keyboard.Modifiers == ModifierKeys.Shift);
                        break;

                    case Key.Delete:
                        //delete key was pressed - check if we should delete the selected field(s)
                        e.Handled = ViewModel.DeleteSelectedFields();
                        break;

                    case Key.Escape:
                        //escape key was pressed - check if we should clear the selection
                        e.Handled = ViewModel.ClearSelectedFields();
                        break;
                }
                break;
        }

        // The base handler is always called, even when the key was handled here.
        base.OnPreviewKeyDown(e);
    }
    private static GestureDirection GetDirection(Key key)
    {
        return key switch
        {
            Key.Up => GestureDirection.Up,
            Key.Right => GestureDirection.Right,
            Key.Left => GestureDirection.Left,
            Key.Down => GestureDirection.Down,
            _ => throw new ArgumentException($"Invalid key: {key}"),
        };
    }
}

/// <summary>
/// Base dialog window for editing a <see cref="LayoutDialogViewModel"/> instance.
/// </summary>
public class LayoutDialogWindow : LayoutDialogBase<ILayoutEditorDialogViewModel>
{
    /// <summary>
    /// Constructor required by XAML Designer
    /// </summary>
    protected LayoutDialogWindow()
    {
    }

    /// <summary>
    /// Creates the dialog window for the given view model.
    /// </summary>
    protected LayoutDialogWindow(ILayoutEditorDialogViewModel viewModel) : base(viewModel)
    {
    }
}

/// <summary>
/// Base dialog window for editing a <see cref="LayoutDialogViewModel"/> instance.
/// </summary>
public abstract class LayoutDialogBase<TViewModel> : DockingWindow where TViewModel : class, ILayoutDialogViewModel
{
    /// <summary>
    /// Gets the dialog view model.
    /// </summary>
    protected TViewModel ViewModel { get; }

    /// <summary>
    /// Gets the message box title.
    /// </summary>
    protected virtual string MessageTitle => "Layout";

    /// <summary>
    /// Constructor required by XAML Designer
    /// </summary>
    protected LayoutDialogBase()
    {
    }

    /// <summary>
    /// Creates the dialog window for the given view model.
    /// </summary>
    protected LayoutDialogBase(TViewModel viewModel)
    {
        ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        DataContext = ViewModel;

        //player synchronizer
        viewModel.Settings.Synchronizer = new WpfPlayerSynchronizer(this);

        //notification and preview messages
        var id = viewModel.Settings.MessengerId;
        // Both registrations share the settings MessengerId, so only messages for this dialog's
        // settings reach it.
        Messenger.Register<LayoutDialogBase<TViewModel>, NotificationMessage<bool>, Guid>(this, id,
            static (r, m) => r.HandleNotificationMessage(m));

        Messenger.Register<LayoutDialogBase<TViewModel>, PreviewMessage, Guid>(this, id,
            static (r, m) => r.HandlePreviewMessage(m));

        //CloseDialogMessage is sent on the view model's own Guid if the view model is a MvvmViewModelBase.
        //Register on that Guid in this case, and in all other cases on the settings Guid.
        var newGuid = viewModel is MvvmViewModelBase mvv ? mvv.MessengerId : id;
        Messenger.Register<LayoutDialogBase<TViewModel>, CloseDialogMessage, Guid>(this, newGuid,
            static (r, m) => r.HandleCloseDialogMessage(m));

        Loaded += This_Loaded;
        Closing += This_Closing;
        Closed += This_Closed;
    }

    private static StrongReferenceMessenger Messenger => StrongReferenceMessenger.Default;

    /// <summary>
    /// Resources cleanup
    /// </summary>
    protected virtual void Cleanup()
    {
        Messenger.UnregisterAll(this);
        ViewModel.Cleanup();

        Loaded -= This_Loaded;
        Closing -= This_Closing;
        Closed -= This_Closed;
    }
    private void This_Loaded(object sender, RoutedEventArgs e)
    {
        //set default window position/size
        if (ViewModel.Settings.UserSettings.LiveDataLayout != null &&
            ViewModel.Settings.ContentId.HasValue &&
            ViewModel.Settings.UserSettings.LiveDataLayout.TryGetValue((Guid)ViewModel.Settings.ContentId, out var settings))
        {
            ReadSettings(settings);
        }
        else
        {
            SetDefaultBounds();
        }

        // Init runs after the bounds are set, so the view model starts with the window already
        // sized.
        ViewModel.Init();
    }

    /// <summary>
    /// Set dialog properties from user settings.
    /// </summary>
    protected virtual void ReadSettings(LayoutUserSettings settings)
    {
    }

    /// <summary>
    /// Set user settings from dialog properties.
    /// </summary>
    protected virtual void WriteSettings(LayoutUserSettings settings)
    {
        if (settings == null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        settings.DialogBounds = UiUtil.GetBounds(this);
    }

    /// <summary>
    /// Set dialog window size and position.
    /// </summary>
    protected virtual void SetDefaultBounds()
    { }

    private void HandleNotificationMessage(NotificationMessage<bool> message)
    {
        MessageBox.Show(message.Notification, MessageTitle, MessageBoxButton.OK, message.Content ? MessageBoxImage.Error : MessageBoxImage.Information);
    }

    private void HandlePreviewMessage(PreviewMessage message)
    {
        if (ViewModel.Settings.PreviewContent == null)
        {
            // A preview message with no preview content set is treated as an invalid state.
            throw new InvalidOperationException("Preview content is null.");
        }

        // Text editing is ended before the preview so the preview layout uses committed values.
        ViewModel.IsEditingText = false;
        ViewModel.SetPreviewLayout();

        //size of the preview area
        var previewSize = PreviewUtil.ContentPreviewSize(RenderSize);

        //size of the underlying content. if there is a parent region, the layout size is the underlying content size, and the preview size is the scheduled region size
        var contentSize = ViewModel.Settings.ScheduledContent?.Parent is ScheduledFormatTemplateRegion region ? ZalvaTro.UtilWpf.Presentation.GdiSizeToWpfSize(region.Region.Size) : previewSize;

        //size of the layout inside the underlying content. for format regions, show the internal layout size when previewing and allow shrink to fit to scale it properly.
        var previewContentSize = ViewModel.Settings.ScheduledContent?.Parent is ScheduledFormatTemplateRegion ? previewSize : (Size?)null;

        new PreviewDialog(ViewModel.Settings.PreviewInitData) { Owner = this }.ShowContentDialog(
            ViewModel.Settings.PreviewContent,
            contentSize,
            ViewModel.Settings.Context.DataHelper,
            ViewModel.Settings.ScheduledContent,
            previewContentSize);
    }
    private void This_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        IsClosing = true;

        //if this is a scheduled content, this.DialogResult could already be set if this.CloseDialogResult is true.
        if (CloseDialogResult is not true && ViewModel.IsDirty)
        {
            switch (MessageBox.Show(
                "This " + MessageTitle.ToLower() + " has been edited. Save changes?",
                MessageTitle,
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question,
                MessageBoxResult.Yes
            ))
            {
                case MessageBoxResult.Yes:
                    // Setting DialogResult here makes the saving step in This_Closed run.
                    DialogResult = true;
                    e.Cancel = false;
                    break;

                case MessageBoxResult.No:
                    DialogResult = false;
                    e.Cancel = false;
                    break;

                case MessageBoxResult.Cancel:
                    // Cancel keeps the window open and leaves DialogResult null.
                    DialogResult = null;
                    e.Cancel = true;
                    break;
            }

            return;
        }

        // Without a close message CloseDialogResult is unset, so a clean dialog closes with that
        // value rather than true and no settings are stored.
        DialogResult = CloseDialogResult;
    }

    private void This_Closed(object sender, EventArgs e)
    {
        // Settings are saved only when the dialog ends with a true result; closing with No or
        // Cancel keeps the previously stored bounds and panel layout for this content item.
        if (DialogResult is true)
        {
            //store user settings
            if (ViewModel.Settings.ContentId.HasValue)
            {
                var userSettings = ViewModel.Settings.UserSettings;
                // The per-content dictionary may not exist yet on first save; it is created here
                // so the indexer below can add the entry.
                userSettings.LiveDataLayout ??= new();

                var settings = new LayoutUserSettings();
                WriteSettings(settings);
                // Indexer assignment replaces any earlier entry for the same content id instead of
                // throwing on a duplicate key as Add would.
                ViewModel.Settings.UserSettings.LiveDataLayout[(Guid)ViewModel.Settings.ContentId] = settings;
            }
        }

        // Cleanup runs on every close, whatever the result, so messenger registrations and event
        // handlers are always released.
        Cleanup();
    }

    private void HandleCloseDialogMessage(CloseDialogMessage message)
    {
        // IsClosing is set before Close so the closing state is already visible while the Closing
        // handler runs.
        IsClosing = true;
        CloseDialogResult = message.Result;
        Close();
    }
}
