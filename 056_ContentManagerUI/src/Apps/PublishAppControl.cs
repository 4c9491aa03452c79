/*
 * Lets a user edit a PublishAppViewModel through a WinForms control. Text boxes and button enable
 * states are data-bound to view-model properties, the icon and additional-file combo boxes use
 * view-model collections as their DataSource, and parameter rows are edited by the embedded
 * AppParameterControl, which shares the same view model. Button clicks call view-model methods.
 * When the view model needs a file path it sends a message through the default strong-reference
 * messenger, and the handlers registered here show an OpenFileDialog and write the result back
 * into that message. Collection and property change events from the view model drive button
 * enablement and the condition error icon, and Dispose unregisters from the messenger before
 * cleaning up the view model.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.Forms;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.Wpf.Apps;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Apps; 

public partial class PublishAppControl : UserControl {
    /// <summary>
    /// The same instance is assigned to _parameterControl.ViewModel, so parameter rows and the
    /// bound fields on this control read and write one shared state.
    /// </summary>
    private readonly PublishAppViewModel _viewModel;

    public PublishAppControl() {
        InitializeComponent();
                  
        // Not setting this in InitializeComponent()--also initializing ParameterControl property in there--because
        // it causes the values of the Name and Version to be wiped.
        _nameLabel.Font = new Font(_nameLabel.Font, FontStyle.Bold);
        // The font is built from _nameLabel.Font, which was replaced on the previous line, but
        // FontStyle.Bold is passed explicitly, so the result is bold either way.
        _versionLabel.Font = new Font(_nameLabel.Font, FontStyle.Bold);

        // The chained assignment gives the parameter control and this field the same object.
        _viewModel = _parameterControl.ViewModel = new PublishAppViewModel(new WpfImageDimensionsProvider());
        _viewModel.MetaParameters.CollectionChanged += MetaParameters_CollectionChanged;
        _viewModel.PropertyChanged += ViewModel_PropertyChanged;
        
        // Validation events from the inner grid are re-raised as this control's
        // ParameterValidating, so a host can cancel them without reaching into the child control.
        _parameterControl.ParameterValidating += ParameterControl_ParameterValidating;
        _parameterControl.CurrentCellChanged += ParameterControl_CurrentCellChanged;
        
        _viewModel.IconFiles.CollectionChanged += IconFiles_CollectionChanged;
        _viewModel.AdditionalFiles.CollectionChanged += AdditionalFiles_CollectionChanged;

        // Each handler uses the recipient argument r rather than capturing this. Because the
        // messenger holds strong references, these registrations keep the control reachable until
        // UnregisterAll runs in Dispose.
        Messenger.Register<PublishAppControl, PublishAppViewModel.GetDocumentationPathMessage>(this, (r, m) => r.HandleGetDocumentationPathMessage(m));
        Messenger.Register<PublishAppControl, PublishAppViewModel.AddIconFilesMessage>(this, (r, m) => r.HandleAddIconFilesMessage(m));
        Messenger.Register<PublishAppControl, PublishAppViewModel.AddAdditionalFilesMessage>(this, (r, m) => r.HandleAddAdditionalFilesMessage(m));
        // Error messages need no recipient state and are passed straight to
        // MvvmToWpf.HandleErrorMessage.
        Messenger.Register<PublishAppControl, ZalvaTro.UtilWpf.ViewModels.Dialogs.MessageInfo>(this, (r, m) => MvvmToWpf.HandleErrorMessage(m));
        
        // These run before InitializeDataBindings, while neither combo box has a DataSource, so
        // SelectedIndex is -1 and both remove buttons start disabled. Binding a non-empty list
        // later raises SelectedIndexChanged, which re-enables them.
        UpdateCanRemoveIconFile();
        UpdateCanRemoveAdditionalFile();

        // With no parameters the Count is 0, so the down button check becomes index < -1 and the
        // down button is disabled.
        UpdateParameterControls();
        
        InitializeDataBindings();
    }

    public PublishAppViewModel ViewModel => _viewModel;
    public event CancelEventHandler? ParameterValidating;

    /// <summary>
    /// Raised with this control as the sender rather than the inner parameter control.
    /// </summary>
    protected virtual void OnParameterValidating(CancelEventArgs e) {
        ParameterValidating?.Invoke(this, e);
    }

    private void ParameterControl_ParameterValidating(object? sender, CancelEventArgs e) {
        OnParameterValidating(e);
    }

    private void DocumentationBrowseButton_Click(object? sender, EventArgs e) {
        // The path itself comes back through GetDocumentationPathMessage, which is handled below.
        _viewModel.GetDocumentationPath();
    }

    /// <summary>
    /// Runs inside the view model's send. It sets the DocumentationPath on the message to the
    /// chosen file, or to null on cancel, and the view model reads that value after the send
    /// returns. The filter joins the documentation types with the content-descriptor filter for
    /// SignApp, and FileName preselects the current path.
    /// </summary>
    private void HandleGetDocumentationPathMessage(PublishAppViewModel.GetDocumentationPathMessage msg) {
        using var dialog = new OpenFileDialog {
            AddExtension       = true,
            CheckFileExists    = true,
            CheckPathExists    = true,
            DefaultExt         = ".dsapp",
            Filter             = string.Join("|", "Documentation Files (*.pdf, *.docx, *.doc, *.rtf, *.xps, *.txt)|*.pdf;*.docx;*.doc;*.rtf;*.xps;*.txt", ContentDescriptor.FileDialogFilter(typeof(SignApp))),
            FilterIndex        = 0,
            FileName           = _viewModel.DocumentationPath,
            Multiselect        = false,
            Title              = "Select Documentation File"
        };

        msg.DocumentationPath = dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
    }

    private void IconsAddButton_Click(object? sender, EventArgs e) {
        _viewModel.AddIconFiles();
    }

    private void HandleAddIconFilesMessage(PublishAppViewModel.AddIconFilesMessage msg) {
        using var dialog = new OpenFileDialog {
            AddExtension = true,
            CheckFileExists = true,
            CheckPathExists = true,
            DefaultExt = ".dsapp",
            Filter = @"PNG Files (*.png)|*.png",
            FilterIndex = 0,
            Multiselect = true,
            Title = "Select Icon Files"
        };

        // The Select is deferred, so IconFile objects are created only when the receiver
        // enumerates IconFiles, and each enumeration creates new ones.
        msg.IconFiles = dialog.ShowDialog() == DialogResult.OK
            ? dialog.FileNames.Select(f => new IconFile {FileName = f})
            : null;
    }

    /// <summary>
    /// Suspending and then resuming the combo box's CurrencyManager forces it to re-read the
    /// collection. The null check skips this when no binding exists for the DataSource.
    /// </summary>
    private void IconFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
        // This does not seem to be executed when the ViewModel is replaced with a new instance, so the binding control is actually 
        // rebuilt to listen to the new instance. When we add or remove an icon, we need to refresh that control.
        var cm = _iconsComboBox.BindingContext[_iconsComboBox.DataSource];

        if(cm != null) {
            cm.SuspendBinding();
            cm.ResumeBinding();
        }
        
        UpdateCanRemoveIconFile();
    }

    private void IconsRemoveButton_Click(object? sender, EventArgs e) {
        // Nothing happens when no item is selected. The view model removes the icon by its
        // FileName.
        if(_iconsComboBox.SelectedItem is IconFile iconFile) {
            _viewModel.RemoveIconFile(iconFile.FileName);
        }
    }

    private void IconFilesComboBox_SelectedIndexChanged(object? sender, EventArgs e) {
        UpdateCanRemoveIconFile();
    }

    private void UpdateCanRemoveIconFile() {
        // SelectedIndex is -1 both when the list is empty and when nothing is selected.
        _iconsRemoveButton.Enabled = _iconsComboBox.SelectedIndex >= 0;
    }

    private void AdditionalFilesAddButton_Click(object? sender, EventArgs e) {
        _viewModel.AddAdditionalFiles();
    }

    private void HandleAddAdditionalFilesMessage(PublishAppViewModel.AddAdditionalFilesMessage msg) {
        using var dialog = new OpenFileDialog {
            AddExtension = true,
            CheckFileExists = true,
            CheckPathExists = true,
            DefaultExt = ".dsapp",
            Filter = @"All Files (*.*)|*.*",
            FilterIndex = 0,
            Multiselect = true,
            Title = "Select Additional Files"
        };

        // The message gets null on cancel, so the receiver can tell cancellation apart from an
        // empty selection.
        msg.AdditionalFiles = dialog.ShowDialog() == DialogResult.OK
            ? dialog.FileNames
            : null;
    }

    private void AdditionalFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
        // This does not seem to be executed when the ViewModel is replaced with a new instance, so the binding control is actually 
        // rebuilt to listen to the new instance. When we add or remove a file, we need to refresh that control.
        var cm = _additionalFilesComboBox.BindingContext[_additionalFilesComboBox.DataSource];

        if(cm != null) {
            cm.SuspendBinding();
            cm.ResumeBinding();
        }
        
        UpdateCanRemoveAdditionalFile();
    }

    private void AdditionalFilesRemoveButton_Click(object? sender, EventArgs e) {
        // The items are the strings the view model stores as AdditionalFiles, and the same string
        // is passed back for removal.
        if(_additionalFilesComboBox.SelectedItem is string additionalFile) {
            _viewModel.RemoveAdditionalFile(additionalFile);
        }
    }

    private void AdditionalFilesComboBox_SelectedIndexChanged(object? sender, EventArgs e) {
        UpdateCanRemoveAdditionalFile();
    }

    private void UpdateCanRemoveAdditionalFile() {
        _additionalFilesRemoveButton.Enabled = _additionalFilesComboBox.SelectedIndex >= 0;
    }    

    private void ParameterControl_CurrentCellChanged(object? sender, EventArgs e) {
        UpdateParameterControls();
    }

    /// <summary>
    /// For example, with 3 parameters and index 0: remove is enabled, up is disabled, and down is
    /// enabled because 0 &lt; 2. With index 2, down is disabled because 2 &lt; 2 is false.
    /// </summary>
    private void UpdateParameterControls() {
        var index = _parameterControl.CurrentRowIndex;
        
        _removeParameterButton.Enabled   = index >= 0;
        _moveParameterUpButton.Enabled   = index > 0;
        _moveParameterDownButton.Enabled = index < _viewModel.MetaParameters.Count - 1;
    }
    
    /// <summary>
    /// Must run after _viewModel is assigned. Text bindings push edits to the view model using
    /// WinForms' default update mode, and the Enabled bindings follow the view model's Can*
    /// properties.
    /// </summary>
    private void InitializeDataBindings() {
        _nameTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.Name));
        _versionTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.Version));
        _descriptionTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.Description));
        _tagsTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.TagsAsString));
        _conditionTextBox.DataBindings.Add(nameof(TextBox.Text), _viewModel, nameof(PublishAppViewModel.ConditionText));
        _documentationTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.DocumentationPath));
        _documentationBrowseButton.DataBindings.Add("Enabled", _viewModel, nameof(PublishAppViewModel.CanGetDocumentationPath));
        _iconsComboBox.DataSource = _viewModel.IconFiles;
        _iconsAddButton.DataBindings.Add("Enabled", _viewModel, nameof(PublishAppViewModel.CanAddIconFiles));
        _resolutionsTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.SupportedResolutionsAsString));
        _aspectRatiosTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.SupportedAspectRatiosAsString));
        _hardwareTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.SupportedHardwareAsString));
        _platformsTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.SupportedPlatformsAsString));
        _verticalIndustriesTextBox.DataBindings.Add("Text", _viewModel, nameof(PublishAppViewModel.VerticalIndustriesAsString));
        _additionalFilesComboBox.DataSource = _viewModel.AdditionalFiles;
        _additionalFilesAddButton.DataBindings.Add("Enabled", _viewModel, nameof(PublishAppViewModel.CanAddAdditionalFiles));
    }

    /// <summary>
    /// Adding, removing or moving rows changes Count or the current row, so the button states are
    /// recomputed.
    /// </summary>
    private void MetaParameters_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
        UpdateParameterControls();
    }

    /// <summary>
    /// The parameter control edits MetaParameters, and the resulting CollectionChanged event
    /// refreshes the buttons through MetaParameters_CollectionChanged.
    /// </summary>
    private void AddParameterButton_Click(object? sender, EventArgs e) {
        _parameterControl.AddRow();
    }

    private void RemoveParameterButton_Click(object? sender, EventArgs e) {
        _parameterControl.DeleteCurrentRow();
    }

    private void MoveParameterUpButton_Click(object? sender, EventArgs e) {
        _parameterControl.MoveCurrentRowUp();
    }

    private void MoveParameterDownButton_Click(object? sender, EventArgs e) {
        _parameterControl.MoveCurrentRowDown();
    }

    private void DescriptionTextBox_KeyDown(object? sender, KeyEventArgs e) {
        // The sender is passed through an as-cast, so a sender that is not a TextBox arrives as
        // null.
        UiUtil.TextBoxSelectAllText(sender as TextBox, e);
    }

    /// <summary>
    /// Only ConditionText changes are handled. When the text is invalid, it is selected and an
    /// error icon is shown left of the box. The return keeps that error from being cleared by the
    /// line after the if block.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
        if(e.PropertyName == nameof(PublishAppViewModel.ConditionText)) {
            var tb = _conditionTextBox;

            if (!_viewModel.IsConditionTextValid) {
                tb.Select(0, tb.Text.Length);
                _conditionErrorProvider.SetIconAlignment(tb, ErrorIconAlignment.MiddleLeft);
                _conditionErrorProvider.SetError(tb, "Condition JSON is invalid");
                return;
            }
            
            // An empty string removes the ErrorProvider icon for this text box.
            _conditionErrorProvider.SetError(tb, "");
        }
    }

    /// <summary>
    /// A shared static instance, so every registration made through this property lives on the
    /// process-wide default messenger.
    /// </summary>
    private static IMessenger Messenger => StrongReferenceMessenger.Default;
    
    /// <summary>
    /// Disposing components disposes the ErrorProvider created with that container. UnregisterAll
    /// releases the messenger's strong reference to this control, and only then is the view model
    /// cleaned up.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if(disposing) {
            components?.Dispose();
            _viewModel.IconFiles.CollectionChanged -= IconFiles_CollectionChanged;
            Messenger.UnregisterAll(this);
            _viewModel.Cleanup();
        }
        
        base.Dispose(disposing);
    }
}
