/*
 * Opens the dialogs that edit a field's properties when an OpenFieldDialogMessage arrives on the
 * layout's messenger token, and writes each accepted result back to the message's view model. The
 * constructor registers with the shared strong-reference messenger, and
 * HandleOpenFieldDialogMessage picks a dialog by DialogName. WinForms dialogs get the canvas
 * window as owner through GetIWin32Window, and WPF dialogs get it through Owner. Cancelling a
 * dialog leaves the view model untouched. Cleanup must be called when the window goes away,
 * because the messenger holds on to the handler until it is unregistered.
 */
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.UI.Forms.LiveData;
using ContentManager.UI.Forms.Triggers;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Wpf.DynamicUrls;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.Dialogs;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using WinForms = System.Windows.Forms;

namespace ContentManager.UI.Wpf.LiveData
{
    internal class FieldEditorDialogHandler
    {
        private readonly System.Windows.Window _window;
        private readonly IUserSettings _userSettings;

        /// <summary>
        /// Creates a FieldEditorDialogHandler instance
        /// </summary>
        /// <param name="window">The canvas window that owns the created dialogs</param>
        public FieldEditorDialogHandler(System.Windows.Window window, ContentManager.UI.ViewModels.LiveData.LayoutSettings settings)
        {
            // A null window throws at once; settings is not checked, so a null settings fails with
            // NullReferenceException on the next line.
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _userSettings = settings.UserSettings;

            // Listen for message
            Messenger.Register<FieldEditorDialogHandler, OpenFieldDialogMessage, Guid>(this, settings.MessengerId,
                static (FieldEditorDialogHandler r, OpenFieldDialogMessage m) => r.HandleOpenFieldDialogMessage(m));
        }

        /// <summary>
        /// Removes every registration of this handler from StrongReferenceMessenger.Default. That
        /// messenger keeps strong references, so without this call the handler and its window stay
        /// reachable and keep receiving OpenFieldDialogMessage for the layout's MessengerId token.
        /// </summary>
        public void Cleanup()
        {
            Messenger.UnregisterAll(this);
        }

        private void HandleOpenFieldDialogMessage(OpenFieldDialogMessage message)
        {
            // DialogName selects the dialog, and a name that matches no case is ignored. Each case
            // copies the current value into the dialog and assigns it back only on OK or a true
            // result.
            switch (message.DialogName)
            {
                case "BackgroundImage":
                    // caption is declared here, but switch sections share one scope, so the
                    // HighlightImage case reuses it without declaring it again.
                    string caption = "Select Background Image";
                    // The is-pattern fails on the null returned for a cancelled dialog, so
                    // BackgroundImageUrl keeps its old value.
                    if (ShowUrlBrowseDialog(message.ViewModel.BackgroundImageUrl, caption, message.ViewModel.Settings) is DataModel.DynamicUrl dynamicUrl)
                    {
                        message.ViewModel.BackgroundImageUrl = dynamicUrl;
                    }
                    break;

                case "Builtin":
                    // The cast requires the message to carry a BuiltinFieldEditorViewModel; any
                    // other view model throws InvalidCastException here.
                    BuiltinFieldEditorViewModel builtinViewModel = (BuiltinFieldEditorViewModel)message.ViewModel;
                    using (ContentManager.UI.Forms.LiveData.BuiltinDialog dialog = new() { Builtin = builtinViewModel.Builtin })
                    {
                        DialogResult? result = dialog.ShowDialog(ZalvaTro.UtilWpf.Presentation.GetIWin32Window(_window));
                        if (result == DialogResult.OK)
                        {
                            // The assignment runs inside ExecuteUndoTransaction with the label
                            // "Field Built-in", as the PaginationImage case also does; the
                            // remaining cases assign directly.
                            builtinViewModel.ExecuteUndoTransaction(() => builtinViewModel.Builtin = dialog.Builtin,
                                                                    "Field Built-in");
                        } 
                    }
                    break;

                case "DataType":
                    // On OK the whole TextConverters value is replaced by the dialog's Converters.
                    using (TextConverterDialog dialog = new() { Converters = message.ViewModel.TextConverters }) 
                    {
                        if (dialog.ShowDialog(ZalvaTro.UtilWpf.Presentation.GetIWin32Window(_window)) == DialogResult.OK)
                        {
                            message.ViewModel.TextConverters = dialog.Converters;
                        }
                    }
                    break;

                case "HighlightFilter":
                    if (ShowHighlightedFilterTextDialog("Highlight Filter",
                                                    "Enter highlight filter:",
                                                    message.ViewModel.HighlightedFilter,
                                                    out string outputText))
                    {
                        message.ViewModel.HighlightedFilter = outputText;
                    }
                    break;
                
                case "HighlightImage":
                    caption = "Select Highlighted Image";
                    if (ShowUrlBrowseDialog(message.ViewModel.HighlightedImageUrl, caption, message.ViewModel.Settings) is DataModel.DynamicUrl dynUrl)
                    {
                        message.ViewModel.HighlightedImageUrl = dynUrl;
                    }
                    break;

                case "Interactivity":
                    using (TriggerPropertiesDialog dialog = new(message.ViewModel.Settings.Context,
                                                                message.ViewModel.Settings.ListBehaviorControlFactory))
                    {
                        // Limits the trigger dialog to interactivity events only.
                        dialog.AllowedEventTypes = new[] { TriggerEventType.Interactivity };
                        dialog.Triggers = message.ViewModel.InteractiveTriggers;
                        dialog.Text = "Interactivity";

                        // If ScheduledContent is null, the ?. yields null and ScheduledItem is
                        // left unset; otherwise the nearest ScheduledFormatTemplate ancestor, when
                        // one exists, is passed to the dialog.
                        ScheduledContent? schItem = message.ViewModel.Settings.ScheduledContent?.FindFirstAncestor<ScheduledFormatTemplate>();
                        if (schItem is not null)
                        {
                            dialog.ScheduledItem = schItem;
                        }

                        if (dialog.ShowDialog(ZalvaTro.UtilWpf.Presentation.GetIWin32Window(_window)) == DialogResult.OK)
                        {
                            message.ViewModel.InteractiveTriggers = dialog.Triggers;
                        }
                    }
                    break;

                case "Pagination":
                    using (PaginationPropertiesDialog dialog = new() { Pagination = message.ViewModel.Pagination })
                    {
                        if (dialog.ShowDialog(ZalvaTro.UtilWpf.Presentation.GetIWin32Window(_window)) == DialogResult.OK)
                        {
                            message.ViewModel.Pagination = dialog.Pagination;
                        }
                    }
                    break;

                case "PaginationImage":
                    Microsoft.Win32.OpenFileDialog fileDialog = new()
                    {
                        CheckFileExists = true,
                        CheckPathExists = true,
                        Multiselect = false,
                        Title = "Select Pagination Image",
                        Filter = ContentDescriptor.FileDialogFilter(typeof(ImageContent)),
                    };
                    // The current Text is offered as the starting file name only when the field's
                    // converters count as a simple image converter.
                    if (TextConverter.IsSimpleImageConverter(message.ViewModel.TextConverters))
                    {
                        fileDialog.FileName = message.ViewModel.Text;
                    }
                    // The WPF file dialog returns bool?, and comparing with true treats both false
                    // and null as a cancel.
                    if (fileDialog.ShowDialog(_window) == true)
                    {
                        message.ViewModel.ExecuteUndoTransaction(() => message.ViewModel.Text = fileDialog.FileName, "Field Pagination Image");
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a UrlBrowseViewModel limited to ImageContent and its valid file extensions, and
        /// shows UrlBrowseDialog modally over the canvas window. It returns the chosen DynamicUrl,
        /// or null when the dialog is not accepted.
        /// </summary>
        private ContentManager.DataModel.DynamicUrl? ShowUrlBrowseDialog(ContentManager.DataModel.DynamicUrl? dynamicUrl,
                                                                        string caption,
                                                                        ContentManager.UI.ViewModels.LiveData.LayoutSettings settings)
        {
            // Default results, User input may change this.
            ContentManager.DataModel.DynamicUrl? returnValue = null;
            
            List<Type> contents = new(){ typeof(ContentManager.DataModel.ImageContent) };

            ContentManager.UI.ViewModels.DynamicUrls.UrlBrowseViewModel viewModel = new(settings.Context,
                                                                                        contents,
                                                                                        settings.ZalvatroCloudServerUrl,
                                                                                        settings.ContentCreator);
            // Set like this to trigger notifications.
            viewModel.SetDynamicUrl(dynamicUrl);
            viewModel.DialogCaption = caption;
            viewModel.ValidExtensions = ContentManager.DataModel.ContentDescriptor.ValidFileExtensions(typeof(ContentManager.DataModel.ImageContent));

            UrlBrowseDialog urlDialog = new(viewModel, _userSettings) { Owner = _window };
            if (urlDialog.ShowDialog()==true)
            {
                returnValue = viewModel.DynamicUrl;
            }

            return returnValue;
        }

        /// <summary>
        /// Shows a modal InputBox pre-filled with initialInputText. It returns true and the edited
        /// text only when the box closes with a true result; otherwise it returns false and null.
        /// </summary>
        private bool ShowHighlightedFilterTextDialog(string title, string prompt, string initialInputText, out string inputText)
        {
            InputBox inputBox = new() { ShowInTaskbar = false, Owner = _window };
            var viewModel = inputBox.ViewModel; 
            
            viewModel.Title = title;
            viewModel.Prompt = prompt;
            viewModel.InputText = initialInputText;

            bool result = inputBox.ShowDialog() == true;
            inputText = result ? viewModel.InputText : null;

            return result;
        }

        /// <summary>
        /// Register and UnregisterAll both go through this same default instance.
        /// </summary>
        private static StrongReferenceMessenger Messenger => StrongReferenceMessenger.Default;
    }
}
